/// <summary>
/// Seven values, 0 to 6, with no neutral one; unset reads BossOneSpecial.
/// </summary>
public enum GroupFlavour {
	BossOneSpecial, BossTwoSpecial, BossThreeSpecial, BossFourSpecial, BossFiveSpecial, BossSixSpecial, BossLocoSpecial
}

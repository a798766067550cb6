/// <summary>
/// Values 1 to 8 match ChampionType's names and numbers; ShoulderLackey is 9.
/// </summary>
public enum SpecialEnemyType {
	Standard, Achilles, BadgerMancer, Berserker, Crab, Defender, Fencer, Giant, Mountain, ShoulderLackey
}

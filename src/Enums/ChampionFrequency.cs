/// <summary>
/// None is 1, not 0, so an unset field reads Standard.
/// </summary>
public enum ChampionFrequency {
	Standard, None, Always, BossRushUltra
}

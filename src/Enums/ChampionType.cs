/// <summary>
/// Nine values, 0 to 8; Nothing, at 0, is the default.
/// </summary>
public enum ChampionType {
	Nothing, Achilles, BadgerMancer, Berserker, Crab, Defender, Fencer, Giant, Mountain
}

/// <summary>
/// Four tiers, 0 to 3; an unset field reads Easy.
/// </summary>
public enum LevelTier {
	Easy, Normal, Hard, VeryHard
}

/// <summary>
/// Holds only None, at 0, so every field of this type reads None.
/// </summary>
public enum PlayerRank {
	None
}

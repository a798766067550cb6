/// <summary>
/// Four levels numbered 0 to 3; an unset field reads Easy.
/// </summary>
public enum GameDifficulty {
	Easy, Normal, Hard, Nightmare
}

/// <summary>
/// Five modes numbered 0 to 4, with Standard, 0, as default.
/// </summary>
public enum GameMode {
	Standard, Champion, Endless, Party, Trial
}

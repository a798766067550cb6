/// <summary>
/// Five objective kinds, 0 to 4; an unset field reads WinBattles.
/// </summary>
public enum RankObjectiveType {
	WinBattles, UnlockWeapons, CompleteChallenge, WinMainEvent, WinSpecial
}

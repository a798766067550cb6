/// <summary>
/// Four values numbered 0 to 3; Great is 1 and StandardNight 2.
/// </summary>
public enum Arena {
	Standard, Great, StandardNight, DeathPit
}

/// <summary>
/// Nine kinds, 0 to 8; Blunt is 0, so unset fields read Blunt.
/// </summary>
public enum DamageType {
	Blunt, Cut, Stab, Arrow, Bite, Bleed, Fist, Punch, HeartRip
}

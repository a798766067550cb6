/// <summary>
/// Twenty-five values; 1 to 17 match EnemyWeaponType, and from 18 the two differ.
/// </summary>
public enum WeaponType {
	None, Sword, Axe, Mace, Morningstar, Spear, Warhammer, GreatSword, GreatAxe, Halberd, Glaive, Gladius, Kitana, ArmorBreaker, ChainBlade, GiantFlail, Nunchucks, QuarterStaff, Shield, ThrowingShield, ThrowingKnife, Bow, Arrow, Boulder, SpikedRock
}

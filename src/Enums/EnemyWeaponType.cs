/// <summary>
/// None is an alias of Nothing, both 0, so Sword is 1 and Badger 25.
/// </summary>
public enum EnemyWeaponType {
	Nothing, None = Nothing, Sword, Axe, Mace, Morningstar, Spear, Warhammer, GreatSword, GreatAxe, Halberd, Glaive, Gladius, Kitana, ArmorBreaker, ChainBlade, GiantFlail, Nunchucks, QuarterStaff, BaseballBat, Tomahawk, Shield, TowerShield, ThrowingShield, ThrowingKnife, Bow, Badger
}

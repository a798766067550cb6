/// <summary>
/// Thirty-eight values, 0 to 37, numbered apart from WeaponType: Glaive is 9 here but 10 there.
/// </summary>
public enum PlayerInventoryItem {
	None, Sword, Axe, Mace, MorningStar, Spear, Warhammer, GreatSword, GreatAxe, Glaive, Gladius, Kitana, ArmorBreaker, ChainBlade, GiantFlail, Nunchucks, QuarterStaff, BaseballBat, Shield, TowerShield, ThrowingShield, ThrowingKnife, Bow, Boulder, Eel, CrabMallet, Chair, Stool, Table, PunchCaestus, ClawCaestus, GrappleCaestus, MobilityCaestus, ThrowingKnifeCaestus, CrossbowCaestus, CrabCaestus, Coin, Sticker
}

/*
 * Maps enum values to prefab references assigned in the Inspector. Callers pass an
 * EnemyWeaponType, WeaponType, PlayerInventoryItem, or an armor piece type plus ArmorType, and a
 * switch returns the matching field. The enemy and inventory lookups mostly funnel into the
 * WeaponType switch, so most weapon fields are read in one place, while a few cases read their
 * fields directly. Nothing changes at runtime, and results are the assigned references themselves,
 * not new instances.
 */
using UnityEngine;

public class PrefabHolder : MonoBehaviour
{
	/// <summary>
	/// Each weapon field below is returned by at least one lookup; halbertPrefab serves both the
	/// enemy and the weapon Halberd cases.
	/// </summary>
	[Header("Weapons")]
	public WeaponBase macePrefab;
	public WeaponBase morningstarPrefab;
	public WeaponBase shieldPrefab;
	public WeaponBase swordPrefab;
	public WeaponBase kitanaPrefab;
	public WeaponBase bowPrefab;
	public WeaponBase arrowPrefab;
	public WeaponBase spearPrefab;
	public WeaponBase spikedRockPrefab;
	public WeaponBase warhammerPrefab;
	public WeaponBase gladiusPrefab;
	public WeaponBase giantFlailPrefab;
	public WeaponBase throwingKnifePrefab;
	public WeaponBase nunchuckPrefab;
	public WeaponBase axePrefab;
	public WeaponBase glaivePrefab;
	public WeaponBase armorBreakerPrefab;
	public WeaponBase boulderPrefab;
	public WeaponBase towerShieldPrefab;
	public WeaponBase quarterStaffPrefab;
	public WeaponBase baseballBatPrefab;
	public WeaponBase throwingShieldPrefab;
	public WeaponBase halbertPrefab;
    public WeaponBase greatAxePrefab;
	public WeaponBase chainBladePrefab;
	public WeaponBase greatSwordPrefab;
	public WeaponBase crabMalletPrefab;
	public WeaponBase tomahawkPrefab;
	/// <summary>
	/// One holder per ArmorType; GetArmorPiece picks among these four, with steel as the fallback
	/// for any quality it does not name.
	/// </summary>
	public ArmorPrefabHolder steelArmorHolder;
	public ArmorPrefabHolder woodArmorHolder;
	public ArmorPrefabHolder leatherArmorHolder;
	public ArmorPrefabHolder heavyArmorHolder;

	/// <summary>
	/// Pieces assigned one by one, separate from the ArmorPrefabHolder sets that GetArmorPiece
	/// draws from.
	/// </summary>
	[Header("Champion Armor")]
	public ArmorPiece achillesHelmetPrefab;
	public ArmorPiece fencerHelmetPrefab;
	public ArmorPiece berserkerHelmetPrefab;
	public ArmorPiece mountainHelmetPrefab;
	public ArmorPiece defenderHelmetPrefab;
	public ArmorPiece badgermancerHelmetPrefab;
	public ArmorPiece giantHelmetPrefab;
	public ArmorPiece mitchHelmetPrefab;
	public ArmorPiece shoulderSeatPrefab;
	public ArmorPiece crabHelmetPrefab;
	public ArmorPiece leftUpperBracerGiant;

	/// <summary>
	/// coin backs the Coin inventory item, knifePouchPrefab backs the enemy ThrowingKnife case, and
	/// badgerPrefab is returned by GetBadgerPrefab.
	/// </summary>
	[Header("Misc")]
	public Enemy enemyPrefab;
	public Crab crabPrefab;
	public GameObject knifePouchPrefab;
	public GameObject coin;
	public NaziTalkingHead crowdPerson;
	public BadgerBouncer badgerPrefab;

	/// <summary>
	/// Maps an enemy weapon choice to a prefab. Most cases delegate to the WeaponType overload so
	/// the field lookup lives there; TowerShield, BaseballBat, Halberd, ThrowingShield and Tomahawk
	/// return their fields directly. Any value not listed returns null, so callers must handle a
	/// missing weapon.
	/// </summary>
	public WeaponBase GetWeaponPrefab(EnemyWeaponType weapon)
	{
        switch (weapon)
        {
            case EnemyWeaponType.Sword:
				return GetWeaponPrefab(WeaponType.Sword);
			case EnemyWeaponType.Mace:
				return GetWeaponPrefab(WeaponType.Mace);
			case EnemyWeaponType.Morningstar:
				return GetWeaponPrefab(WeaponType.Morningstar);
			case EnemyWeaponType.Shield:
				return GetWeaponPrefab(WeaponType.Shield);
			case EnemyWeaponType.Nunchucks:
				return GetWeaponPrefab(WeaponType.Nunchucks);
			case EnemyWeaponType.Axe:
				return GetWeaponPrefab(WeaponType.Axe);
			case EnemyWeaponType.ArmorBreaker:
				return GetWeaponPrefab(WeaponType.ArmorBreaker);
			case EnemyWeaponType.Warhammer:
				return GetWeaponPrefab(WeaponType.Warhammer);
			case EnemyWeaponType.Spear:
				return GetWeaponPrefab(WeaponType.Spear);
			case EnemyWeaponType.Gladius:
				return GetWeaponPrefab(WeaponType.Gladius);
			case EnemyWeaponType.GiantFlail:
				return GetWeaponPrefab(WeaponType.GiantFlail);
			case EnemyWeaponType.Bow:
				return GetWeaponPrefab(WeaponType.Bow);
			case EnemyWeaponType.Glaive:
				return GetWeaponPrefab(WeaponType.Glaive);
			// Enemies get the knife pouch rather than throwingKnifePrefab; the pouch prefab needs
			// a WeaponBase component, otherwise GetComponent yields null.
			case EnemyWeaponType.ThrowingKnife:
				return knifePouchPrefab.GetComponent<WeaponBase>();
			// Read directly because the WeaponType switch has no tower shield case.
			case EnemyWeaponType.TowerShield:
				return towerShieldPrefab;
			case EnemyWeaponType.QuarterStaff:
				return GetWeaponPrefab(WeaponType.QuarterStaff);
			// Like the tower shield, the bat and the tomahawk below have no WeaponType case, so
			// their fields are returned as they are.
			case EnemyWeaponType.BaseballBat:
				return baseballBatPrefab;
			case EnemyWeaponType.Halberd:
				return halbertPrefab;
			case EnemyWeaponType.ThrowingShield:
				return throwingShieldPrefab;
			case EnemyWeaponType.GreatAxe:
				return GetWeaponPrefab(WeaponType.GreatAxe);
			case EnemyWeaponType.ChainBlade:
				return GetWeaponPrefab(WeaponType.ChainBlade);
			case EnemyWeaponType.GreatSword:
				return GetWeaponPrefab(WeaponType.GreatSword);
			case EnemyWeaponType.Tomahawk:
				return tomahawkPrefab;
			case EnemyWeaponType.Kitana:
				return GetWeaponPrefab(WeaponType.Kitana);
			// An EnemyWeaponType with no case here yields null silently, unlike GetPrefab, which
			// logs an error.
			default:
				return null;
        }
    }

	public BadgerBouncer GetBadgerPrefab()
    {
		return badgerPrefab;
    }

	/// <summary>
	/// Core weapon lookup that the other two weapon methods mostly funnel into; each case returns
	/// one field unchanged and unlisted values return null. A new WeaponType needs a field and a
	/// case here, and a case in the enemy or inventory switch if those enums gain it too.
	/// </summary>
	public WeaponBase GetWeaponPrefab(WeaponType weapon)
	{
		switch (weapon)
		{
			case WeaponType.Sword:
				return swordPrefab;
			case WeaponType.Mace:
				return macePrefab;
			case WeaponType.Morningstar:
				return morningstarPrefab;
			case WeaponType.Shield:
				return shieldPrefab;
			case WeaponType.Bow:
				return bowPrefab;
			// Arrow and SpikedRock are reached only by calling this overload directly; neither the
			// enemy nor the inventory switch routes to them.
			case WeaponType.Arrow:
				return arrowPrefab;
			case WeaponType.Spear:
				return spearPrefab;
			case WeaponType.SpikedRock:
				return spikedRockPrefab;
			case WeaponType.Warhammer:
				return warhammerPrefab;
			case WeaponType.Gladius:
				return gladiusPrefab;
			case WeaponType.GiantFlail:
				return giantFlailPrefab;
			case WeaponType.ThrowingKnife:
				return throwingKnifePrefab;
			case WeaponType.Nunchucks:
				return nunchuckPrefab;
			case WeaponType.Axe:
				return axePrefab;
			case WeaponType.Glaive:
				return glaivePrefab;
			case WeaponType.ArmorBreaker:
				return armorBreakerPrefab;
			case WeaponType.Boulder:
				return boulderPrefab;
			case WeaponType.QuarterStaff:
				return quarterStaffPrefab;
			case WeaponType.ThrowingShield:
				return throwingShieldPrefab;
			case WeaponType.Halberd:
				return halbertPrefab;
			case WeaponType.GreatAxe:
				return greatAxePrefab;
			case WeaponType.ChainBlade:
				return chainBladePrefab;
			case WeaponType.GreatSword:
				return greatSwordPrefab;
			case WeaponType.Kitana:
				return kitanaPrefab;
			default:
				return null;
		}
	}

	/// <summary>
	/// Maps an inventory item to a GameObject. Every weapon case reads .gameObject from a prefab
	/// reference, so the matching field must be assigned; Coin returns its GameObject field as it
	/// is. None and any unlisted item fall out of the switch, log an error naming the item and
	/// return null.
	/// </summary>
	public GameObject GetPrefab(PlayerInventoryItem item)
	{
		switch (item){
			// None breaks instead of returning, so it also reaches the error log below.
			case PlayerInventoryItem.None:
				break;
			case PlayerInventoryItem.Sword:
				return GetWeaponPrefab(WeaponType.Sword).gameObject;
			case PlayerInventoryItem.Mace:
				return GetWeaponPrefab(WeaponType.Mace).gameObject;
			case PlayerInventoryItem.MorningStar:
				return GetWeaponPrefab(WeaponType.Morningstar).gameObject;
			case PlayerInventoryItem.Shield:
				return GetWeaponPrefab(WeaponType.Shield).gameObject;
			case PlayerInventoryItem.ThrowingShield:
				return GetWeaponPrefab(WeaponType.ThrowingShield).gameObject;
			// Goes through the enemy overload, which returns towerShieldPrefab directly.
			case PlayerInventoryItem.TowerShield:
				return GetWeaponPrefab(EnemyWeaponType.TowerShield).gameObject;
			case PlayerInventoryItem.Bow:
				return GetWeaponPrefab(WeaponType.Bow).gameObject;
			case PlayerInventoryItem.Spear:
				return GetWeaponPrefab(WeaponType.Spear).gameObject;
			case PlayerInventoryItem.Warhammer:
				return GetWeaponPrefab(WeaponType.Warhammer).gameObject;
			case PlayerInventoryItem.Gladius:
				return GetWeaponPrefab(WeaponType.Gladius).gameObject;
			case PlayerInventoryItem.Coin:
				return coin;
			case PlayerInventoryItem.GiantFlail:
				return GetWeaponPrefab(WeaponType.GiantFlail).gameObject;
			case PlayerInventoryItem.ThrowingKnife:
				return GetWeaponPrefab(WeaponType.ThrowingKnife).gameObject;
			case PlayerInventoryItem.Nunchucks:
				return GetWeaponPrefab(WeaponType.Nunchucks).gameObject;
			case PlayerInventoryItem.Axe:
				return GetWeaponPrefab(WeaponType.Axe).gameObject;
			case PlayerInventoryItem.Glaive:
				return GetWeaponPrefab(WeaponType.Glaive).gameObject;
			case PlayerInventoryItem.ArmorBreaker:
				return GetWeaponPrefab(WeaponType.ArmorBreaker).gameObject;
			case PlayerInventoryItem.Boulder:
				return GetWeaponPrefab(WeaponType.Boulder).gameObject;
			case PlayerInventoryItem.QuarterStaff:
				return GetWeaponPrefab(WeaponType.QuarterStaff).gameObject;
			case PlayerInventoryItem.GreatAxe:
				return GetWeaponPrefab(WeaponType.GreatAxe).gameObject;
			case PlayerInventoryItem.ChainBlade:
				return GetWeaponPrefab(WeaponType.ChainBlade).gameObject;
			case PlayerInventoryItem.GreatSword:
				return GetWeaponPrefab(WeaponType.GreatSword).gameObject;
			// These three read their fields directly and skip the WeaponType switch; for Kitana
			// the result is the same field either way.
			case PlayerInventoryItem.CrabMallet:
				return crabMalletPrefab.gameObject;
			case PlayerInventoryItem.Kitana:
				return kitanaPrefab.gameObject;
			case PlayerInventoryItem.BaseballBat:
				return baseballBatPrefab.gameObject;
		}

		// Reached by None or by any item without a case, for example a new PlayerInventoryItem
		// added without a matching case here.
		Debug.LogError("Prefab holder not set up for item " + item.ToString());
		return null;
	}

	/// <summary>
	/// Two-step lookup: quality picks an ArmorPrefabHolder, then type picks one piece field from
	/// it. For example (helmet, Wood) returns woodArmorHolder.helmetPrefab, while a helmet of any
	/// quality other than Leather, Wood or Heavy returns steelArmorHolder.helmetPrefab. The chosen
	/// holder's members are read without a null check, so that holder field must be assigned; an
	/// unlisted piece type returns null.
	/// </summary>
	public ArmorPiece GetArmorPiece(EnemyArmorPieceType type, ArmorType quality)
	{
		ArmorPrefabHolder holder = null;
		switch ( quality )
		{
			case ArmorType.Leather:
				holder = leatherArmorHolder;
				break;
			case ArmorType.Wood:
				holder = woodArmorHolder;
				break;
			case ArmorType.Heavy:
				holder = heavyArmorHolder;
				break;
			// Steel is the fallback, so an unexpected ArmorType still yields a piece instead of
			// null.
			default:
				holder = steelArmorHolder;
				break;
		}
		// Each case reads the same-named slot from whichever holder was chosen, so all four
		// holders supply the same nineteen slots.
		switch ( type ){
			case EnemyArmorPieceType.leftFootArmor:
				return holder.leftFootArmorPrefab;

			case EnemyArmorPieceType.leftShinArmor:
				return holder.leftShinArmorPrefab;

			case EnemyArmorPieceType.leftKneePad:
				return holder.leftKneepadPrefab;

			case EnemyArmorPieceType.leftThighArmor:
				return holder.leftThighArmorPrefab;

			case EnemyArmorPieceType.leftPauldron:
				return holder.leftPauldronPrefab;

			case EnemyArmorPieceType.leftUpperBracer:
				return holder.leftUpperBracerPrefab;

			case EnemyArmorPieceType.leftLowerBracer:
				return holder.leftLowerBracerPrefab;

			case EnemyArmorPieceType.leftHandArmor:
				return holder.leftHandArmorPrefab;

			case EnemyArmorPieceType.rightFootArmor:
				return holder.rightFootArmorPrefab;

			case EnemyArmorPieceType.rightShinArmor:
				return holder.rightShinArmorPrefab;

			case EnemyArmorPieceType.rightKneePad:
				return holder.rightKneepadPrefab;

			case EnemyArmorPieceType.rightThighArmor:
				return holder.rightThighArmorPrefab;

			case EnemyArmorPieceType.rightPauldron:
				return holder.rightPauldronPrefab;

			case EnemyArmorPieceType.rightUpperBracer:
				return holder.rightUpperBracerPrefab;

			case EnemyArmorPieceType.rightLowerBracer:
				return holder.rightLowerBracerPrefab;

			case EnemyArmorPieceType.rightHandArmor:
				return holder.rightHandArmorPrefab;

			case EnemyArmorPieceType.belt:
				return holder.beltPrefab;

			case EnemyArmorPieceType.breastPlate:
				return holder.breastPlatePrefab;

			case EnemyArmorPieceType.helmet:
				return holder.helmetPrefab;
			default:
				return null;
		}
	}
}

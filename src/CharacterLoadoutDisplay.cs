/*
 * Shows a character's armour and weapons on a flat paper-doll of UI images. SetupFor reads one
 * EnemySetupInfo and turns each image on or off to match it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterLoadoutDisplay : MonoBehaviour
{
	public Image belt;
	public Image breastPlate;
	public Image foot_l;
	public Image foot_r;
	public Image lowerBracer_l;
	public Image lowerBracer_r;
	public Image hand_l;
	public Image hand_r;
	public Image helmet;
	public Image knee_l;
	public Image knee_r;
	public Image mace_r;
	public Image mace_l;
	public Image morningstar_r;
	public Image morningstar_l;
	public Image shield_l;
	public Image shield_r;
	public Image shin_l;
	public Image shin_r;
	public Image shoulder_l;
	public Image shoulder_r;
	public Image sword_r;
	public Image sword_l;
	public Image thigh_l;
	public Image thigh_r;

	/// <summary>
	/// Armour images copy their bool flag directly. Weapon images are on only when that hand's
	/// weapon type equals the image's type, so each hand shows at most one of mace, morningstar,
	/// shield or sword. A weapon type outside those four leaves every weapon image for that hand
	/// off. Each call sets every image, so calls can repeat without leftovers.
	/// </summary>
	public void SetupFor( EnemySetupInfo esi )
	{
		belt.enabled = esi.belt;
		breastPlate.enabled = esi.breastPlate;
		foot_l.enabled = esi.leftFootArmor;
		foot_r.enabled = esi.rightFootArmor;
		lowerBracer_l.enabled = esi.leftLowerBracer;
		lowerBracer_r.enabled = esi.rightLowerBracer;
		hand_l.enabled = esi.leftHandArmor;
		hand_r.enabled = esi.rightHandArmor;
		helmet.enabled = esi.helmet;
		knee_l.enabled = esi.leftKneepad;
		knee_r.enabled = esi.rightKneepad;

		mace_r.enabled = esi.rightHandWeapon == EnemyWeaponType.Mace;
		mace_l.enabled = esi.leftHandWeapon == EnemyWeaponType.Mace;

		morningstar_r.enabled = esi.rightHandWeapon == EnemyWeaponType.Morningstar;
		morningstar_l.enabled = esi.leftHandWeapon == EnemyWeaponType.Morningstar;

		shield_l.enabled = esi.leftHandWeapon == EnemyWeaponType.Shield;
		shield_r.enabled = esi.rightHandWeapon == EnemyWeaponType.Shield;

		shin_l.enabled = esi.leftShinArmor;
		shin_r.enabled = esi.rightShinArmor;

		shoulder_l.enabled = esi.leftPauldron;
		shoulder_r.enabled = esi.rightPauldron;

		sword_l.enabled = esi.leftHandWeapon == EnemyWeaponType.Sword;
		sword_r.enabled = esi.rightHandWeapon == EnemyWeaponType.Sword;

		thigh_l.enabled = esi.leftThighArmor;
		thigh_r.enabled = esi.rightThighArmor;
	}
}

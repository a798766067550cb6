/// <summary>
/// Nineteen slots numbered 0 to 18, each left piece directly followed by its right one.
/// </summary>
public enum EnemyArmorPieceType {
	helmet, breastPlate, belt, leftPauldron, rightPauldron, leftUpperBracer, rightUpperBracer, leftLowerBracer, rightLowerBracer, leftHandArmor, rightHandArmor, leftThighArmor, rightThighArmor, leftKneePad, rightKneePad, leftShinArmor, rightShinArmor, leftFootArmor, rightFootArmor
}

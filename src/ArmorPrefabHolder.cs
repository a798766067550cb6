/// <summary>
/// Groups nineteen ArmorPiece references, one per body slot: helmet, breastplate and belt, plus
/// bracers, thigh and shin armor, pauldron, hand armor, kneepad and foot armor for each side. The
/// Serializable attribute lets Unity store and edit an instance as a field of another serialized
/// object.
/// </summary>
[System.Serializable]
public class ArmorPrefabHolder {
        public ArmorPiece helmetPrefab;
        public ArmorPiece rightLowerBracerPrefab;
        public ArmorPiece rightUpperBracerPrefab;
        public ArmorPiece rightThighArmorPrefab;
        public ArmorPiece rightShinArmorPrefab;
        public ArmorPiece rightPauldronPrefab;
        public ArmorPiece rightHandArmorPrefab;
        public ArmorPiece rightKneepadPrefab;
        public ArmorPiece rightFootArmorPrefab;
        public ArmorPiece breastPlatePrefab;
        public ArmorPiece leftLowerBracerPrefab;
        public ArmorPiece leftUpperBracerPrefab;
        public ArmorPiece leftThighArmorPrefab;
        public ArmorPiece leftShinArmorPrefab;
        public ArmorPiece leftPauldronPrefab;
        public ArmorPiece beltPrefab;
        public ArmorPiece leftHandArmorPrefab;
        public ArmorPiece leftKneepadPrefab;
        public ArmorPiece leftFootArmorPrefab;
    }

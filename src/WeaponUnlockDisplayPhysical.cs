/*
 * Holds one material per weapon for an unlock display, along with its button, canvas, text,
 * renderers and UI camera. GetMaterial maps a PlayerInventoryItem to its material, and
 * DisableCamera stops the UI camera from rendering.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponUnlockDisplayPhysical : MonoBehaviour {

    /// <summary>
    /// Looked up by GetMaterial; not every field shares its item's name, such as flailMaterial,
    /// which serves MorningStar.
    /// </summary>
    public Material axeMaterial;
    public Material armorBreakerMaterial;
    public Material bowMaterial;
    public Material flailMaterial;
    public Material glaiveMaterial;
    public Material hammerMaterial;
    public Material maceMaterial;
    public Material nunchucksMaterial;
    public Material shieldMaterial;
    public Material spearMaterial;
    public Material swordMaterial;
    public Material throwingKnivesMaterial;
    public Material gladiusMaterial;
    public Material giantFlailMaterial;
    public Material boulderMaterial;
    public Material quarterStaffMaterial;
    public Material chainbladeMaterial;
    public Material greataxeMaterial;
    public Material greatswordMaterial;

    public DiageticButton startTrialButton;
    public PlayerInventoryItem item;
    public Canvas UICanvas;
    public Text text;
    public Renderer scrollRenderer;
    public Renderer blockFaceRenderer;
    public Camera uicamera;

    private void ButtonWasPressed(Object button)
    {

    }

    /// <summary>
    /// None returns null; every other listed item returns its own field, which is null only if left
    /// unassigned.
    /// </summary>
    private Material GetMaterial(PlayerInventoryItem item)
    {
        switch (item)
        {
            case PlayerInventoryItem.None:
                return null;
            case PlayerInventoryItem.Sword:
                return swordMaterial;
            case PlayerInventoryItem.Mace:
                return maceMaterial;
            case PlayerInventoryItem.MorningStar:
                // MorningStar has no dedicated field and uses the flail material.
                return flailMaterial;
            case PlayerInventoryItem.Shield:
                return shieldMaterial;
            case PlayerInventoryItem.Bow:
                return bowMaterial;
            case PlayerInventoryItem.Spear:
                return spearMaterial;
            case PlayerInventoryItem.Warhammer:
                return hammerMaterial;
            case PlayerInventoryItem.GiantFlail:
                return giantFlailMaterial;
            case PlayerInventoryItem.Gladius:
                return gladiusMaterial;
            case PlayerInventoryItem.ThrowingKnife:
                return throwingKnivesMaterial;
            case PlayerInventoryItem.Nunchucks:
                return nunchucksMaterial;
            case PlayerInventoryItem.Axe:
                return axeMaterial;
            case PlayerInventoryItem.Glaive:
                return glaiveMaterial;
            case PlayerInventoryItem.ArmorBreaker:
                return armorBreakerMaterial;
            case PlayerInventoryItem.Boulder:
                return boulderMaterial;
            case PlayerInventoryItem.QuarterStaff:
                return quarterStaffMaterial;
            case PlayerInventoryItem.GreatSword:
                return greatswordMaterial;
            case PlayerInventoryItem.ChainBlade:
                return chainbladeMaterial;
            case PlayerInventoryItem.GreatAxe:
                return greataxeMaterial;
        }

        // Any value not matched above logs an error and falls back to the mace material instead of
        // null.
        Debug.LogError("No unlock block material for " + item.ToString());
        return maceMaterial;
    }

    void Start () {

    }
	
    private void DisableCamera()
    {
        // Only the Camera component is disabled; its GameObject stays active, and uicamera must be
        // assigned.
        uicamera.enabled = false;
    }

}

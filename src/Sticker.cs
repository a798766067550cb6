/*
 * Dresses a sticker at Start according to its type and lets it be stuck onto a Poster. Enemy
 * stickers switch individual part renderers on from an EnemySetupInfo loadout, challenge stickers
 * show a blurb, and weapon stickers show their background. StickTo freezes the sticker, parents it
 * to a poster and registers it there, Unstick deregisters it, and the collision callbacks record
 * which poster is currently in contact.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Sticker : MonoBehaviour {

    public enum Type
    {
        Enemy,
        Challenge,
        Weapon
    }

    public Type type;

    /// <summary>
    /// Set by StickTo and cleared by Unstick; null means unattached and makes Unstick do nothing.
    /// </summary>
    public Poster ParentedToPoster
    {
        get; set;
    }

    /// <summary>
    /// Poster whose rigidbody is in contact, set on enter and stay and cleared on exit.
    /// </summary>
    private Poster touchingPoster;
    private Collision lastCollision;

    public ObjectiveInfo.Type challengeType;
    public PlayerInventoryItem weaponType;
    /// <summary>
    /// Loadout read by SetupForCharacter; each armor flag enables the matching sprite renderer.
    /// </summary>
    public EnemySetupInfo esi;
    public SpriteRenderer challengeBackground;
    public SpriteRenderer weaponBackground;
    public SpriteRenderer weaponSprite;
    public Text challengeText;
    public SpriteRenderer body;
    public SpriteRenderer belt;
    public SpriteRenderer chestPlate;
    public SpriteRenderer footL;
    public SpriteRenderer footR;
    public SpriteRenderer forearmL;
    public SpriteRenderer forearmR;
    public SpriteRenderer handL;
    public SpriteRenderer handR;
    public SpriteRenderer helmet;
    public SpriteRenderer kneeL;
    public SpriteRenderer kneeR;
    public SpriteRenderer maceR;
    public SpriteRenderer maceL;
    public SpriteRenderer morningstarL;
    public SpriteRenderer morningstarR;
    public SpriteRenderer shieldL;
    public SpriteRenderer shieldR;
    public SpriteRenderer shinL;
    public SpriteRenderer shinR;
    public SpriteRenderer pauldronL;
    public SpriteRenderer pauldronR;
    public SpriteRenderer swordR;
    public SpriteRenderer swordL;
    public SpriteRenderer thighL;
    public SpriteRenderer thighR;

    void Start () {

        if (type == Type.Enemy)
        {
            SetupForCharacter();
        }
        else if (type == Type.Challenge)
        {
            SetupForChallenge();
        }
        else if (type == Type.Weapon)
        {
            SetupForWeapon();
        }

    }

    /// <summary>
    /// Each setup activates exactly one of the weapon background, challenge background or body
    /// objects and deactivates the other two.
    /// </summary>
    private void SetupForWeapon()
    {
        weaponBackground.gameObject.SetActive(true);
        challengeBackground.gameObject.SetActive(false);
        body.gameObject.SetActive(false);
    }

    private void SetupForCharacter()
    {
        body.gameObject.SetActive(true);
        challengeBackground.gameObject.SetActive(false);
        weaponBackground.gameObject.SetActive(false);

        if (esi == null)
        {
            print("esi = null");
        }

        // Parts are toggled through each renderer's enabled flag, leaving their GameObjects
        // active.
        body.enabled = true;
        belt.enabled = esi.belt;
        chestPlate.enabled = esi.breastPlate;
        footL.enabled = esi.leftFootArmor;
        footR.enabled = esi.rightFootArmor;
        forearmL.enabled = esi.leftLowerBracer;
        forearmR.enabled = esi.rightLowerBracer;
        handL.enabled = esi.leftHandArmor;
        handR.enabled = esi.rightHandArmor;
        helmet.enabled = esi.helmet;
        kneeL.enabled = esi.leftKneepad;
        kneeR.enabled = esi.rightKneepad;
        shinL.enabled = esi.leftShinArmor;
        shinR.enabled = esi.rightShinArmor;
        pauldronL.enabled = esi.leftPauldron;
        pauldronR.enabled = esi.rightPauldron;
        thighL.enabled = esi.leftThighArmor;
        thighR.enabled = esi.rightThighArmor;

        // All eight weapon renderers are cleared first so each hand shows at most one weapon; any
        // EnemyWeaponType without a case below leaves that hand empty.
        swordR.enabled = maceL.enabled = maceR.enabled = morningstarL.enabled = morningstarR.enabled = shieldL.enabled = shieldR.enabled = swordL.enabled = false;

        switch (esi.rightHandWeapon)
        {
            case EnemyWeaponType.Sword:
                swordR.enabled = true;
                break;
            case EnemyWeaponType.Mace:
                maceR.enabled = true;
                break;
            case EnemyWeaponType.Morningstar:
                morningstarR.enabled = true;
                break;
            case EnemyWeaponType.Shield:
                shieldR.enabled = true;
                break;
        }

        switch (esi.leftHandWeapon)
        {
            case EnemyWeaponType.Sword:
                swordL.enabled = true;
                break;
            case EnemyWeaponType.Mace:
                maceL.enabled = true;
                break;
            case EnemyWeaponType.Morningstar:
                morningstarL.enabled = true;
                break;
            case EnemyWeaponType.Shield:
                shieldL.enabled = true;
                break;
        }

    }

    private void SetupForChallenge()
    {
        body.gameObject.SetActive(false);
        challengeBackground.gameObject.SetActive(true);
        weaponBackground.gameObject.SetActive(false);
        challengeText.text = ObjectiveInfo.GetPromotionalBlurb(challengeType);
    }

    void Update () {
    }


    public void StickTo(Poster poster)
    {
        // Kinematic so physics no longer moves the sticker once it is a child of the poster.
        GetComponent<Rigidbody>().isKinematic = true;
        transform.parent = poster.transform;
        // Faces world forward while keeping the sticker's own up as the roll reference.
        transform.rotation = Quaternion.LookRotation(Vector3.forward, transform.up);
        Vector3 ls = transform.localPosition;
        // StickerCount is read before poster.Attach(this), so with two stickers already counted
        // this one sits at local z -0.1, each sticker 0.05 apart.
        ls.z  = -poster.StickerCount * 0.05f;
        transform.localPosition = ls;

        ParentedToPoster = poster;

        poster.Attach(this);
    }

    public void Unstick()
    {
        if (ParentedToPoster == null)
        {
            return;
        }

        ParentedToPoster.Detach(this);
        ParentedToPoster = null;
    }

    private void OnCollisionEnter(Collision col)
    {
        // Only counts when the Poster sits on the GameObject of the contact's rigidbody, not
        // merely on the hit collider.
        if (col.rigidbody != null && col.rigidbody.gameObject.GetComponent<Poster>() != null)
        {
            touchingPoster = col.rigidbody.gameObject.GetComponent<Poster>();
        }
    }

    private void OnCollisionStay(Collision col)
    {
        if (col.rigidbody != null && col.rigidbody.gameObject.GetComponent<Poster>() != null)
        {
            touchingPoster = col.rigidbody.gameObject.GetComponent<Poster>();
            lastCollision = col;
        }
    }

    private void OnCollisionExit(Collision col)
    {
        // Leaving any poster clears touchingPoster; OnCollisionStay sets it again on the next
        // physics step for a poster still in contact.
        if (col.rigidbody != null && col.rigidbody.gameObject.GetComponent<Poster>() != null)
        {
            touchingPoster = null;
        }
    }

}

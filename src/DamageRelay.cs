/*
 * Turns physical hits on one body part into damage, blood, sound, chopping and gibbing. Damage
 * converts the hit force into a magnitude, scales it by owner size and a party-mode bonus, and
 * drops weak, self-inflicted or immune hits. It spawns blood, forwards damage to the owning Enemy
 * when the part is an attached limb, and lowers this part's own health through the overridable
 * DamageInternal. At most one of gib, cut chop, blunt chop or bite chop then follows. Damage also
 * arms a timed blood spurt that Update plays out, and its return value reports whether the part
 * was chopped or gibbed.
 */
using System;
using UnityEngine;

public class DamageRelay : MonoBehaviour
{
    public Enemy owner;
    /// <summary>
    /// This part's own health, apart from the owner's. DamageInternal lowers it, and it can go
    /// below zero; the gib and chop checks read it.
    /// </summary>
    public float health = 30f;
    public DamageType[] immuneToDamageTypes;
    public float healthDamageMod;
    public float staminaDamageMod;
    public float cutThreshhold = 15f;
    /// <summary>
    /// Magnitude a blunt hit must exceed to chop a part with no health left. Zero or less turns off
    /// blunt and bite chopping, but the blunt gib check still compares against twice this value.
    /// </summary>
    public float chopThreshhold;
    public bool isHead;
    public bool dontStunOnDamage;
    public bool printDamageDebug;
    public bool pauseOnDamage;
    public bool vomitOnDamage;
    public Vector3 lastPos;
    public bool canGib;
    public GibHolder gibHolderPrefab;
    public GibHolder gibHolderPinata;
    public float gibHealthCutoff;
    private bool gibbed;
    protected Vector3 bloodSpurtDirection;
    protected Vector3 bloodSpurtPoint;
    /// <summary>
    /// Set to 3 s by Damage; Update spends 0.05 per emission, so a full spurt is 60 emissions.
    /// </summary>
    protected float bloodSpurtTimeLeft;
    protected float bloodSpurtCounter;
    
    public virtual bool IsArmorPiece
    {
        get
        {
            return false;
        }
    }

    protected virtual void Start()
    {
        // The limb branches of Damage call into owner, so a part with a SeverableLimb needs an
        // Enemy above it.
        this.owner = base.GetComponentInParent<Enemy>();
    }

    private void FixedUpdate()
    {
        this.lastPos = base.transform.position;
    }

    private void Update()
    {
        if (this.bloodSpurtTimeLeft > 0f)
        {
            this.bloodSpurtCounter += Time.deltaTime;
            // Emits at most one spawn per frame. After a long frame the counter keeps the rest and
            // catches up over the next frames.
            if (this.bloodSpurtCounter > 0.05f)
            {
                this.bloodSpurtCounter -= 0.05f;
                this.bloodSpurtTimeLeft -= 0.05f;
                Vector3 inheritedVelocity = Vector3.zero;
                if (base.GetComponent<Rigidbody>() != null)
                {
                    inheritedVelocity = base.GetComponent<Rigidbody>().velocity;
                }
                // Point and direction are stored in local space, so the spurt follows the part as
                // it moves.
                BloodController.SpawnBlood(base.transform.TransformPoint(this.bloodSpurtPoint), base.transform.TransformDirection(this.bloodSpurtDirection), 15f, 0.1f, 1, 0.75f, inheritedVelocity);
            }
        }
    }

    public virtual bool Damage(DamageType damageType, Vector3 relativeVelocity, Vector3 force, Vector3 pos, GameObject sender, Vector3 hitNormal, Collision collision, AITargetable responsibleEntity, bool isFloor = false)
    {
        if (this.printDamageDebug)
        {
            print(base.name + " took " + damageType + "damage from " + sender);
        }
        if (this.pauseOnDamage)
        {
            Debug.Break();
        }
        bool isHeavyHit = false;
        // sender is read here without a null check, so callers must pass one.
        if (sender.GetComponent<DamagerRigidbody>() != null && sender.GetComponent<DamagerRigidbody>().isHeavy)
        {
            isHeavyHit = true;
        }
        // A hit from an object held by this part's own owner is ignored completely, with no blood,
        // damage or sound.
        if (sender.GetComponent<Grabbable>() != null && sender.GetComponent<Grabbable>().grabbedBy != null && sender.GetComponent<Grabbable>().grabbedBy.owner == this.owner)
        {
            return false;
        }
        float mag = force.magnitude * GameController.ForceToDamageMultiplier;
        if (this.owner != null)
        {
            // A larger owner takes less damage per unit of force; a HalfScale of 2 halves the
            // magnitude.
            mag /= this.owner.HalfScale;
        }
        if (GameController.IsPartyMode && responsibleEntity != null && !responsibleEntity.IsPlayer())
        {
            Enemy enemy = responsibleEntity as Enemy;
            if (enemy != null && enemy.AI.controlledBy != null)
            {
                mag *= 1.5f;
            }
        }
        // Stabs are raised to at least 25, so they always pass the cutoff of 2 and every threshold
        // of 5 below.
        if (damageType == DamageType.Stab && mag < 25f)
        {
            mag = 25f;
        }
        // Hits below 2 stop here, before the immunity check, blood or sound.
        if (mag < 2f)
        {
            return false;
        }
        for (int i = 0; i < this.immuneToDamageTypes.Length; i++)
        {
            if (damageType == this.immuneToDamageTypes[i])
            {
                return false;
            }
        }
        if (base.GetComponent<Head>() != null && mag > 5f)
        {
            base.GetComponent<Head>().DisplayHeadDamage(force, mag, pos);
        }
        // Two sprays: 1.5 particles per point of magnitude against the hit velocity and 0.5 along
        // it, so a magnitude of 10 gives 15 and 5.
        BloodController.SpawnBlood(pos, -relativeVelocity, relativeVelocity.magnitude * 0.66f, 0.2f, (int)(mag * 1.5f), 1f, Vector3.zero);
        BloodController.SpawnBlood(pos, relativeVelocity, relativeVelocity.magnitude * 0.2f, 0.2f, (int)(mag / 2f), 1f, Vector3.zero);
        // A strong hit starts a 3-second spurt; magnitude 12 with healthDamageMod 1 qualifies, 8
        // does not.
        if (mag * this.healthDamageMod > 10f)
        {
            this.bloodSpurtDirection = base.transform.InverseTransformDirection(force);
            this.bloodSpurtPoint = base.transform.InverseTransformPoint(pos);
            this.bloodSpurtTimeLeft = 3f;
        }
        if (mag * this.healthDamageMod > 5f && damageType != DamageType.Cut)
        {
            BloodController.CreateImpact(pos, force, mag * this.healthDamageMod);
        }
        // Only an attached limb forwards damage to the owner. Severed limbs and parts without a
        // limb still run the local health, chop and sound steps.
        if (base.GetComponent<SeverableLimb>() != null && !base.GetComponent<SeverableLimb>().IsSevered)
        {
            if (this.vomitOnDamage && mag >= 5f)
            {
                this.owner.VomitBlood(true);
            }
            // Arrow-type headshots on a living owner use 5 times the modifier for arrows and 8
            // times for throwing knives. Any other sender deals no owner damage on this path.
            if (damageType == DamageType.Arrow && this.isHead && !this.owner.dead)
            {
                if (sender.GetComponent<ArrowDamagePoint>() != null)
                {
                    this.owner.Damage(mag, this.healthDamageMod * 5f, sender, damageType, this.dontStunOnDamage, responsibleEntity);
                    if (!sender.GetComponent<ArrowDamagePoint>().arrow.isCrossbowBolt)
                    {
                        GameController.NotifyStyleAction(StyleAction.ArrowHeadshot, base.transform.position);
                    }
                }
                if (sender.GetComponent<ThrowingKnifeTip>() != null)
                {
                    this.owner.Damage(mag, this.healthDamageMod * 8f, sender, damageType, this.dontStunOnDamage, responsibleEntity);
                    if (!sender.GetComponent<ThrowingKnifeTip>().throwingKnife.grabbable.IsGrabbed)
                    {
                        GameController.NotifyStyleAction(StyleAction.KnifeHeadshot, base.transform.position);
                    }
                }
            }
            else
            {
                // Cuts never stun, while heavy rigidbody hits override dontStunOnDamage so they
                // can stun.
                bool dontStun = this.dontStunOnDamage;
                if (damageType == DamageType.Cut)
                {
                    dontStun = true;
                }
                else if (sender != null && sender.GetComponent<DamagerRigidbody>() != null && sender.GetComponent<DamagerRigidbody>().isHeavy)
                {
                    dontStun = false;
                }
                this.owner.Damage(mag, this.healthDamageMod, sender, damageType, dontStun, responsibleEntity);
            }
        }
        // Local health drops by the raw magnitude, without healthDamageMod, before the gib and
        // chop checks read it.
        this.DamageInternal(mag, sender);
        bool choppedOrGibbed = false;
        // A strong blunt hit has its own gib path. For example, with cutoff -20 and chopThreshhold
        // 15, a blunt hit of 35 gibs at health -12, since -12 is below half the cutoff (-10) even
        // though it is not below -20.
        if (!this.gibbed && this.canGib && damageType != DamageType.Stab && (this.health < this.gibHealthCutoff || (damageType == DamageType.Blunt && mag > this.chopThreshhold * 2f && this.health < this.gibHealthCutoff * 0.5f)))
        {
            choppedOrGibbed = true;
            this.Gib(pos, force, sender);
        }
        else if (damageType == DamageType.Cut)
        {
            // A cut chops only with a contact normal, a magnitude above cutThreshhold and a
            // Choppable that allows it, or that allows heavy chops when the hit is heavy.
            if (hitNormal != Vector3.zero && mag > this.cutThreshhold && base.GetComponent<Choppable>() != null)
            {
                if (base.GetComponent<Choppable>().canBeChopped || (isHeavyHit && base.GetComponent<Choppable>().canBeChoppedByHeavy))
                {
                    LansaTor.SoundController.PlaySoundEffect("CutLimb", 0.75f, base.transform.position, 128);
                    ChopScript.Chop(base.GetComponent<Choppable>(), pos, hitNormal, sender);
                    choppedOrGibbed = true;
                    BloodController.CreateSliceImpact(pos, hitNormal);
                    BloodController.SpawnBlood(pos, force, mag * 2f, 3f, (int)(mag * 1.5f), 1.5f, Vector3.zero);
                }
            }
            // A cut that does not sever still starts the 3-second spurt.
            if (!choppedOrGibbed)
            {
                this.bloodSpurtDirection = base.transform.InverseTransformDirection(force);
                this.bloodSpurtPoint = base.transform.InverseTransformPoint(pos);
                this.bloodSpurtTimeLeft = 3f;
            }
        }
        else if (damageType == DamageType.Blunt && this.chopThreshhold > 0f && mag > this.chopThreshhold && this.health <= 0f)
        {
            if (base.GetComponent<Choppable>() != null && base.GetComponent<Choppable>().canBeChopped)
            {
                ChopScript.Chop(base.GetComponent<Choppable>(), Vector3.zero, Vector3.zero, sender);
                LansaTor.SoundController.PlaySoundEffect("SeverLimb", 0.5f, base.transform.position, 128);
                BloodController.SpawnBlood(pos, force, mag * 2f, 3f, (int)(mag * 2f), 1.5f, Vector3.zero);
                choppedOrGibbed = true;
            }
        }
        else if (damageType == DamageType.Bite && this.chopThreshhold > 0f && this.health <= -5f)
        {
            if (base.GetComponent<Choppable>() != null && base.GetComponent<Choppable>().canBeChopped)
            {
                ChopScript.Chop(base.GetComponent<Choppable>(), Vector3.zero, Vector3.zero, sender);
                LansaTor.SoundController.PlaySoundEffect("SeverLimb", 0.5f, base.transform.position, 128);
                BloodController.SpawnBlood(pos, force, mag * 1.5f, 3f, (int)(mag * 2f), 1.5f, Vector3.zero);
                choppedOrGibbed = true;
            }
        }
        // Surface damage is shown only on parts that stay whole, for hits above 5.
        if (!choppedOrGibbed && base.GetComponent<Choppable>() != null && mag > 5f)
        {
            base.GetComponent<Choppable>().ShowDamage(pos, mag, damageType, 1.5f, isFloor);
        }
        // Volume is one fifteenth of the scaled magnitude, clamped; a scaled 6 gives 0.4, and 12
        // or more gives the 0.8 maximum.
        float hitVolume = Mathf.Clamp(mag * this.healthDamageMod * 0.06666667f, 0.1f, 0.8f);
        if (damageType == DamageType.Blunt)
        {
            LansaTor.SoundController.PlaySoundEffect("BluntBodyHit", hitVolume, base.transform.position, 128);
        }
        else if (damageType == DamageType.Punch)
        {
            LansaTor.SoundController.PlaySoundEffect("PunchHard", hitVolume, base.transform.position, 128);
        }
        else if (damageType == DamageType.Cut || damageType == DamageType.Arrow)
        {
            LansaTor.SoundController.PlaySoundEffect("SwordBodyHit", hitVolume, base.transform.position, 128);
        }
        // True only when this call gibbed or chopped the part.
        return choppedOrGibbed;
    }

    private void Gib(Vector3 pos, Vector3 force, GameObject sender)
    {
        // Marked first so later hits on this part cannot gib it again.
        this.gibbed = true;
        if (base.GetComponent<SeverableLimb>() != null)
        {
            // Child limbs that are not yet chopped are chopped off before this part is gibbed.
            foreach (SeverableLimb childLimb in base.GetComponent<SeverableLimb>().childLimbs)
            {
                if (childLimb != null)
                {
                    Choppable choppable = childLimb.GetComponent<Choppable>();
                    if (choppable != null && !choppable.hasBeenChopped)
                    {
                        ChopScript.Chop(choppable, Vector3.zero, Vector3.zero, sender);
                        LansaTor.SoundController.PlaySoundEffect("SeverLimb", 0.5f, base.transform.position, 128);
                    }
                }
            }
        }
        print("Gib " + base.name);
        ChopScript.Gib(base.GetComponent<Choppable>(), pos, force, sender);
        LansaTor.SoundController.PlaySoundEffect("SeverLimb", 0.5f, base.transform.position, 128);
        // The pinata option picks the other prefab; a null prefab spawns nothing.
        GibHolder prefab = (Options.Instance.pinataMode) ? this.gibHolderPinata : this.gibHolderPrefab;
        if (prefab != null)
        {
            GibHolder gibHolder = UnityEngine.Object.Instantiate<GibHolder>(prefab, base.transform.position, base.transform.rotation);
            gibHolder.hitPoint = pos;
            gibHolder.hitForce = force;
        }
        
        // Unity defers destruction to the end of the frame, so the rest of Damage still runs after
        // Gib returns.
        UnityEngine.Object.Destroy(base.gameObject);
    }

    /// <summary>
    /// Subclasses override this to change how hits reduce this part's own health; by default it
    /// subtracts the full magnitude.
    /// </summary>
    protected virtual void DamageInternal(float damage, GameObject sender)
    {
        this.health -= damage;
    }
}

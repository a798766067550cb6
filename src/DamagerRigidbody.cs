/*
 * Turns physics collisions of a weapon, fist, claw or limb into damage, knockback and physical
 * attachment to the body it hits. FixedUpdate records one velocity estimate per physics step into
 * a rolling window of five, and AverageVelocity of that window gives the hit direction that
 * OnCollisionEnter uses. OnCollisionEnter skips hits on the damager's own wielder and hits inside
 * the canDamageDelay cooldown, which Update counts down in unscaled time. It then applies
 * knockback, calls DamageRelay.Damage, and may impale or stick to the limb. Impale and
 * CreateStuckJoint add ConfigurableJoints that FixedUpdate tunes, wears down or releases on each
 * later step through the shared impaled/impaleJoint/impaledTo/stabbedHeart and stuck/stuckJoint
 * fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamagerRigidbody : MonoBehaviour
{
    /// <summary>
    /// Resolved in Awake from this object or a parent. It is null for bare fists, claws and limbs,
    /// and that changes how the wielder and same-side checks below decide.
    /// </summary>
    public WeaponBase weaponBase { get; private set; }

    /// <summary>
    /// Adds to the knockback force multiplier and to the 0.5 factor on the relative velocity passed
    /// to Damage. For example, 1 sends relativeVel * 1.5.
    /// </summary>
    public float bonusVelocity;
    /// <summary>
    /// Against attached or detached armor, damageDir is multiplied by (1 + armorBonusDamage). It
    /// also raises shield damage, and a value of 1 or more marks a shield hit as heavy.
    /// </summary>
    public float armorBonusDamage;
    public float playerWieldedBonusVelocity;

    /// <summary>
    /// Gates the whole damage path in OnCollisionEnter. Impale clears it, and UnImpale and
    /// EnableDamage set it again.
    /// </summary>
    public bool isDamaging;
    /// <summary>
    /// When set, the velocity field holds the position-derived velocity and is subtracted from
    /// relative velocities. When clear, velocity stays the zero vector, so those subtractions do
    /// nothing.
    /// </summary>
    public bool addKinematicVelocity;
    public bool ignoreOtherWeaponHits;
    public bool useTransformRightForHitNormalCalc;
    /// <summary>
    /// Impale tuning: connected mass scale for the joint, peak damping along the blade axis (scaled
    /// by depth and by limb mass), and the joint force that tears the blade out.
    /// </summary>
    public float impaledConnectedBodyMassScale;
    public float impaledZDamper;
    public float impaledBreakForce;
    /// <summary>
    /// A floor damager skips the cooldown, never counts as its victim's wielder, only hurts owners
    /// who are stunned or have a grabbed limb, and takes its damage vector from relative velocity.
    /// </summary>
    public bool isFloorDamager;

    /// <summary>
    /// Position at the previous physics step, used to derive trackedVelocity.
    /// </summary>
    public Vector3 lastPos;
    Vector3 velocity;
    public DamageType damageType;

    public bool differentDamageDuringSlowmo;
    public DamageType slowmoDamageType;

    public float minimumDamageVelocity;
    public bool isPlayerFist;
    public bool onlyStunPlayer;
    /// <summary>
    /// Rolling window of at most velocitySampleCount entries, oldest first; FixedUpdate adds one
    /// entry per step.
    /// </summary>
    protected List<Vector3> velocitySamples;
    const int velocitySampleCount = 5;
    public bool printCollisionNormal;
    public bool isHeavy;
    /// <summary>
    /// If every contact of a collision comes from this collider, the hit still vibrates the
    /// controller but does no damage or deflection.
    /// </summary>
    public Collider nonDamagingCollider;
    public bool canAlsoCut;

    /// <summary>
    /// Point checked for a nearby heart while impaled; stabbedHeart holds the heart taken and makes
    /// UnImpale kill its owner.
    /// </summary>
    public Transform heartStabPoint;
    Heart stabbedHeart;

    Rigidbody rigidbody;

    public bool stickOnDamage;
    public bool pauseOnDamage;

    /// <summary>
    /// Set to 0.1 s by Impale and counted down in FixedUpdate. Once it is below zero, the blade
    /// releases when pulled back to the near end of its travel.
    /// </summary>
    float unImpaleDelay;

    Vector3 trackedVelocity;

    public bool printAvgVelocity;
    public bool printCollision;

    public float scaleDamage = 1f;

    Dictionary<Rigidbody, float> lastDamageTimes = new Dictionary<Rigidbody, float>();

    /// <summary>
    /// Public switch that turns damage back on after Impale or outside code has cleared it.
    /// </summary>
    public void EnableDamage()
    {
        isDamaging = true;

    }

    /// <summary>
    /// Cooldown in seconds between damaging hits. It starts at 0.15 so a new damager cannot hit at
    /// once, and counts down in unscaled time so slow motion does not stretch it.
    /// </summary>
    float canDamageDelay = .15f;
    public bool CanDamageFromDelay() {
        // Floor damagers ignore the cooldown entirely.
        if (isFloorDamager) return true;
        return canDamageDelay <= 0f;
    }

    /// <summary>
    /// A heavy, non-kinematic damager called with the default gets a shorter 0.05 s cooldown. The
    /// float equality holds because the default and the compared literal are the same constant.
    /// Passing 0 lets the very next contact try again.
    /// </summary>
    public void SetCanDamageDelay(float time = .15f) {
        if (isHeavy && time == .15f && !rigidbody.isKinematic) {
            canDamageDelay = .05f;
        } else {
            canDamageDelay = time;
        }
    }

    /// <summary>
    /// True when the relay belongs to whoever holds or owns this damager, so OnCollisionEnter skips
    /// self-hits. A null relay gives false, and the caller then takes the weapon-versus-weapon
    /// branch.
    /// </summary>
    bool IsThisGameObjectMyWielder(DamageRelay dmg)
    {
        if (dmg == null)
        {
            return false;
        }

        bool result = false;

        if (isFloorDamager)
        {
            return false;
        }

        // An armor piece still worn by someone is replaced by its wearer's relay, so armor counts
        // as part of its owner.
        if (dmg is ArmorPiece)
            if (!dmg.GetComponent<ArmorPiece>().detached && dmg.GetComponent<ArmorPiece>().armoredTo != null)
            {
                dmg = dmg.GetComponent<ArmorPiece>().armoredTo.GetComponent<DamageRelay>();
            }



        // Without a WeaponBase, ownership comes from a fist, claw or limb component, checked in
        // that order.
        if (weaponBase == null)
        {
            // A fist matches its owner only while it is still attached, so a severed fist can hit
            // the body it came from.
            if(GetComponent<FisticuffFist>() != null)
            {
                if (dmg.owner == GetComponent<FisticuffFist>().owner)
                {
                    if(!GetComponent<FisticuffFist>().IsSevered)
                        return true;
                }

                return false;
            }

            // A claw matches relays of the same crab. If there is no match, the check falls
            // through to the limb checks.
            if (GetComponent<CrabClaw>() != null)
            {
                if (dmg.GetComponent<CrabDamageRelay>() != null && GetComponent<CrabClaw>().ownerCrab == dmg.GetComponent<CrabDamageRelay>().ownerCrab)
                {
                    return true;
                }
            }

            // A damager with no limb component, or a severed limb, never counts as its victim's
            // own.
            if (GetComponent<SeverableLimb>() == null) return false;
            if(GetComponent<SeverableLimb>().IsSevered)return false;

            if (GetComponent<SeverableLimb>() != null)
            {
                if (GetComponent<SeverableLimb>().owner == dmg.owner)
                {

                    return true;
                }
            }

            return false;
        }
        // A player-held weapon treats any player relay as its wielder.
        if(weaponBase!=null)
        if (weaponBase.wieldedByPlayer && dmg is PlayerDamageRelay)
        {
            return true;
        }
        // An enemy-held weapon matches its wielder's relays, except when the grabbing hand is
        // severed; a weapon still in a severed hand can hurt its former holder.
        if (weaponBase != null)
            if (weaponBase.wieldedBy != null)
            {
                if (dmg.owner != null)
                {
                    if (dmg.owner == weaponBase.wieldedBy)
                    {
                        if (weaponBase.grabbedByHand != null)
                        {
                            if (weaponBase.grabbedByHand.GetComponent<SeverableLimb>() != null)
                            {
                                if (weaponBase.grabbedByHand.GetComponent<SeverableLimb>().IsSevered)
                                {
                                    return false;
                                }
                            }
                        }
                        return true;
                    }
                }
            }

        // Reached when no ownership rule matched; result is still false here.
        return result;
    }

    bool IsWieldedByPlayer()
    {
        if(weaponBase != null)
        if (weaponBase.wieldedByPlayer)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Hook called once per damaging hit, just before DamageRelay.Damage. The base version only
    /// pauses the editor when pauseOnDamage is set.
    /// </summary>
    protected virtual void DoDamage(DamageRelay dr)
    {

        if (pauseOnDamage)
        {
            Debug.Log(name + " damaging " + dr.name);
            Debug.Break();
        }
    }

    void Awake()
    {
        // Prefers a WeaponBase on this object and falls back to one on a parent.
        weaponBase = GetComponent<WeaponBase>() != null ? GetComponent<WeaponBase>() : GetComponentInParent<WeaponBase>();

        // Seeds lastPos so the first FixedUpdate sees zero displacement instead of a jump from the
        // origin.
        lastPos = transform.position;
        rigidbody = GetComponent<Rigidbody>();

        velocitySamples = new List<Vector3>(velocitySampleCount);
    }

    /// <summary>
    /// Mean of the stored samples; for example, samples (1,0,0) and (3,0,0) give (2,0,0). Before
    /// the first FixedUpdate it falls back to the rigidbody velocity, or to zero when there is no
    /// rigidbody.
    /// </summary>
    public Vector3 AverageVelocity
    {
        get
        {
            if (velocitySamples.Count == 0) {
                if (rigidbody != null) {
                    return rigidbody.velocity;
                }
                return Vector3.zero;
            };

            var total = Vector3.zero;
            for (var i = 0; i < velocitySamples.Count; i++)
            {
                total += velocitySamples[i];
            }
            return total / velocitySamples.Count;
        }
    }

    private void Update()
    {
        // Unscaled time keeps the cooldown in real seconds during slow motion.
        canDamageDelay -= Time.unscaledDeltaTime;
    }

    protected virtual void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so dif / deltaTime is the
        // per-step positional velocity.
        var dif = transform.position - lastPos;
        trackedVelocity =  dif / Time.deltaTime;
        if (addKinematicVelocity)
            velocity = dif / Time.deltaTime;

        lastPos = transform.position;

        // Each sample is half the sum of three estimates. With addKinematicVelocity off, velocity
        // is zero, so rigidbody (2,0,0) and tracked (4,0,0) give (3,0,0). With it on, velocity
        // equals tracked, giving (5,0,0).
        velocitySamples.Add((velocity + rigidbody.velocity + trackedVelocity) * 0.5f);
        // Drops the oldest sample so the window holds velocitySampleCount entries.
        if (velocitySamples.Count > velocitySampleCount)
            velocitySamples.RemoveAt(0);

        if (printAvgVelocity)
            print("Avg: " + AverageVelocity + "Tracked: " + trackedVelocity + " Rigidbody: " + rigidbody.velocity + "\n " + AverageVelocity.magnitude + " , " + (trackedVelocity.magnitude) + ", " + (rigidbody.velocity.magnitude));

        if (impaled) {
            if (impaleJoint != null && impaleJoint.connectedBody != null) {
                // Depth fraction from the z offset within ±limit. With limit 2.5, z = 0 gives 0.5
                // and z = -2.5 gives 0.
                float connectedBodyOffsetFraction = Mathf.InverseLerp(-impaleJoint.linearLimit.limit, impaleJoint.linearLimit.limit, impaleJoint.CurrentLinearOffset(Space.Self).z);
                var zDrive = impaleJoint.zDrive;

                if (impaledTo.IsSevered) {
                    // Damping rises with depth and with the limb's mass; a severed limb gets 35%
                    // of it. The drive is a struct, so it must be assigned back.
                    zDrive.positionDamper = Mathf.Lerp(0f, impaledZDamper, connectedBodyOffsetFraction) * impaleJoint.connectedBody.mass * 0.35f;
                } else {
                    zDrive.positionDamper = Mathf.Lerp(0f, impaledZDamper, connectedBodyOffsetFraction) * impaleJoint.connectedBody.mass;
                }
                impaleJoint.zDrive = zDrive;
                // Release is only considered after the 0.1 s grace period or once the joint force
                // exceeds impaledBreakForce.
                unImpaleDelay -= Time.deltaTime;
                if (unImpaleDelay < 0 || impaleJoint.currentForce.magnitude > impaledBreakForce) {
                    // Releases when the blade has been pulled to the negative end of its allowed
                    // travel.
                    if (impaleJoint.CurrentLinearOffset(Space.Self).z <= -impaleJoint.linearLimit.limit) {
                        UnImpale();
                    }
                    // Releases on excess force regardless of the current offset.
                    if (impaleJoint.currentForce.magnitude > impaledBreakForce) {
                        print("Unimpale due to max force " + impaleJoint.currentForce.magnitude);
                        UnImpale();
                    }

                }
                // Searches for a heart once per impale, and only while none has been taken yet.
                if (impaled && heartStabPoint != null && stabbedHeart == null) {
                    // Sphere of radius 0.15 around the stab point, limited to the single layer
                    // looked up by name.
                    var cols = Physics.OverlapSphere(heartStabPoint.position, .15f, 1 << LayerMask.NameToLayer("DontCollideWithCharacter"));

                    foreach (var col in cols) {
                        if (col.GetComponent<Heart>() != null) {
                            if (!col.GetComponent<Heart>().hasBeenRemoved) {
                                stabbedHeart = col.GetComponent<Heart>();
                                // Parents the heart to this object so it moves with the blade
                                // until UnImpale removes it.
                                col.transform.parent = transform;

                                // The style action fires only when the victim died less than a
                                // second ago.
                                if (impaledTo.owner.TimeSinceDeath < 1f) {
                                    GameController.NotifyStyleAction(StyleAction.HeartRemoval, stabbedHeart.transform.position);
                                }
                            }
                        }
                    }
                }
            } else {
                // The joint or its connected body is gone, so the impale state is torn down.
                UnImpale();
                impaled = false;
                impaledTo = null;
            }
        }

        if (stuck) {

            // Unity removes a joint when it breaks, leaving the reference null.
            if (stuckJoint == null) {
                stuck = false;
                return;
            }
            if (stuckJoint.connectedBody == null) {
                print("stuck connectedbody null");
                stuck = false;
                Destroy(stuckJoint);
                return;
            }

            // Wears the joint down by 20% of force plus torque per second. For example, amount
            // 5000 at a 0.02 s step lowers breakForce by 20, so sustained strain eventually breaks
            // it.
            float amount = stuckJoint.currentForce.magnitude + stuckJoint.currentTorque.magnitude;
            stuckJoint.breakForce -= amount * Time.deltaTime * .2f;
            
                // Passes the same strain on as limb joint fatigue: 5000 / 20000 * 0.02 = 0.005 per
                // step.
                if (stuckJoint.connectedBody.GetComponent<SeverableLimb>() != null) {
                    stuckJoint.connectedBody.GetComponent<SeverableLimb>().AddBonusJointFatigue(amount / 20000f * Time.deltaTime);
                }
            
        }
    }
    bool stuck;
    ConfigurableJoint stuckJoint;

    /// <summary>
    /// Collision entry point: filters the contact, credits an entity, then either damages a
    /// DamageRelay or handles a clash with another weapon.
    /// </summary>
    protected virtual void OnCollisionEnter(Collision collision)
    {
        bool cut = false;

        // Unity still delivers collision messages to disabled behaviours, so this check is
        // explicit.
        if (!enabled)
        {
            return;
        }

        if (printCollision) print(gameObject.name + " oncollisionenter");

        // Zero-impulse contacts are ignored unless this is an arrow or its rigidbody is kinematic.
        if (collision.impulse == Vector3.zero && GetComponent<Arrow>()==null) {
            if (GetComponent<Rigidbody>() == null || !GetComponent<Rigidbody>().isKinematic) {
                return;
            }
        }

        // Credit goes to the last wielder, otherwise to the owner of an attached fist, otherwise
        // to the player.
        AITargetable entityResponsible = null;
        if(weaponBase != null)
            entityResponsible = weaponBase.lastWieldedBy;
        if(entityResponsible == null){
            if(GetComponent<FisticuffFist>() != null && !GetComponent<FisticuffFist>().IsSevered)
                entityResponsible = GetComponent<FisticuffFist>().owner;
            else
                entityResponsible = GameController.Player;
        }

        // The hit direction comes from the averaged motion rather than from the single contact.
        var dir = AverageVelocity;
        if (printCollisionNormal)
        {
            Vector3 dirNorm = dir.normalized;

            var dp = Vector3.Dot(dirNorm, transform.right);

            VRLog.Log("collision with " + collision.collider.name + " " + dp);
        }

        //weapon 
        if (weaponBase != null && weaponBase.grabbedByHand != null)
        {
            // Controller feedback happens before any filtering, so hits that deal no damage still
            // vibrate.
            weaponBase.grabbedByHand.HitSomething(collision.relativeVelocity - velocity, collision.gameObject);
        }
        else if (GetComponentInParent<Fist>() != null) {
            GetComponentInParent<Fist>().VibrateControllerPulse((collision.relativeVelocity - velocity).magnitude * 0.05f, 0.4f);
        }

        // A contact from any collider other than nonDamagingCollider keeps the hit.
        if (nonDamagingCollider != null) {
            var foundGoodCol = false;
            foreach (var contact in collision.contacts) {
                if (contact.thisCollider != nonDamagingCollider) {
                    foundGoodCol = true;
                }
            }
            if (!foundGoodCol) {
                return;
            }
        }

        // Damage and weapon clashes need a rigidbody on the other side and isDamaging set.
        if (collision.rigidbody != null && isDamaging)
        {
            DamageRelay dmgr = collision.rigidbody.GetComponent<DamageRelay>();

            // For kinematic damagers and fists, a hit on an armored limb is redirected to its
            // armor piece.
            if (rigidbody.isKinematic || GetComponent<FisticuffFist>() != null)
                {
                    if (dmgr != null)
                    {
                        if (dmgr.GetComponent<SeverableLimb>() != null)
                        {
                            if (dmgr.GetComponent<SeverableLimb>().armorPiece != null)
                            {
                                dmgr = dmgr.GetComponent<SeverableLimb>().armorPiece;
                            }
                        }
                    }
                }

            var relativeVel = collision.relativeVelocity;
            if (addKinematicVelocity) relativeVel -= velocity;

            // Heavy blunt hits moving upward get 1.5 times their vertical component.
            if (dir.y > 0 && damageType != DamageType.Stab && damageType != DamageType.Cut && isHeavy) {
                dir.y *= 1.5f;
            }
            if (isFloorDamager)
            {
                // A floor damager needs a relay with an owner who is stunned or has a grabbed
                // limb; otherwise nothing happens.
                if(dmgr == null || dmgr.owner==null){ 
                    return;
                }
                if(!dmgr.owner.IsStunned && !dmgr.owner.AreAnyLimbsGrabbed()){
                    return;
                }
            }

            if (!IsThisGameObjectMyWielder(dmgr))
            {
                if (dmgr != null)
                {
                    if (dmgr != null && CanDamageFromDelay())
                    {

                        // The cooldown starts before the stab check; the stab-miss branch below
                        // resets it to zero.
                        SetCanDamageDelay();

                        // Scaled averaged motion, plus kinematic velocity when that flag is set.
                        // With scaleDamage 1 and dir (0,0,4) this is (0,0,4), and its magnitude is
                        // later compared against 10 for sticking.
                        var damageDir = scaleDamage * (dir + (addKinematicVelocity ? velocity : Vector3.zero));

                        if (isFloorDamager)
                        {
                            damageDir = scaleDamage * relativeVel;
                        }


                        if (GameController.AreShittyOptionsActiveAndAllowed)
                        {
                            damageDir *= Options.Instance.ShittyOptions.DamageScaleMult;

                        }
                        // Perpendicular to both the blade axis (right or forward) and the motion;
                        // it is zero when the two are parallel.
                        var hitNormal = Vector3.Cross(useTransformRightForHitNormalCalc?transform.right:transform.forward, dir);

                        //perp force direction hack
                        if (dmgr.GetComponent<PlayerDamageRelay>() == null)
                        {
                            // A stab on a non-armor relay impales only if the contact normal
                            // opposes the blade's forward axis: a dot of -1 impales, while a
                            // side-on dot of 0 either cuts (canAlsoCut) or aborts the hit.
                            if (this.damageType == DamageType.Stab)
                            {
                                if (!dmgr.IsArmorPiece)
                                {
                                    var pt = collision.contacts[0].point;
                                    Debug.DrawLine(pt, pt + transform.forward * 5, Color.white, 0.1f);
                                    Debug.DrawLine(pt, pt + dir.normalized * 5, Color.red, 0.1f);
                                    Debug.DrawLine(pt, pt + collision.relativeVelocity.normalized * 5, Color.green, 0.1f);
                                    Debug.DrawLine(pt, pt + collision.contacts[0].normal * 5, Color.blue, 0.1f);
                                    if (Vector3.Dot(collision.contacts[0].normal, transform.forward) < -0.3f)
                                    {
                                        Impale(dmgr, collision.contacts[0].point, entityResponsible);
                                    }
                                    else if(canAlsoCut){
                                        cut = true;
                                    } else {
                                        // Abandons the hit with no damage and clears the cooldown,
                                        // so the next contact can try again.
                                        SetCanDamageDelay(0);
                                        return;
                                    }
                                }
                            }

                            if (bonusVelocity != 0 || (IsWieldedByPlayer() && playerWieldedBonusVelocity > 0))
                            {
                                // Example: bonusVelocity 0.5 plus playerWieldedBonusVelocity 1
                                // while the player holds the weapon gives force 1.5.
                                float force = bonusVelocity + (IsWieldedByPlayer() ? playerWieldedBonusVelocity : 0);
                                if (printCollision)
                                {
                                    print("Relative vel: " + relativeVel + "(" + relativeVel.magnitude + "), avg: " + dir + "(" + dir.magnitude + "), " + collision.rigidbody.gameObject.name);
                                    Debug.DrawLine(collision.contacts[0].point, collision.contacts[0].point + dir, Color.white);
                                    Debug.DrawLine(collision.contacts[0].point, collision.contacts[0].point - relativeVel, Color.red);
                                    Debug.Break();
                                }
                                // Worn armor pushes its limb by 0.4 and the three torso parts by
                                // 0.2 each of -relativeVel * force. A heavy weapon also deals
                                // damageDir.magnitude / 10 directly to the wearer.
                                if (dmgr.IsArmorPiece) {
                                    if (!dmgr.GetComponent<ArmorPiece>().detached && dmgr.GetComponent<ArmorPiece>().armoredTo != null)
                                    {
                                        dmgr.GetComponent<ArmorPiece>().armoredTo.Knock(-relativeVel * force * 0.4f, collision.contacts[0].point, ForceMode.VelocityChange);

                                        var impactDir = -relativeVel;
                                        if (GameController.AreShittyOptionsActiveAndAllowed)
                                        {
                                            impactDir *= Options.Instance.ShittyOptions.KnockbackMult;
                                        }
                                        // Heavy hits lift the target, with 1.25 times the upward
                                        // component.
                                        if (isHeavy && impactDir.y>0) {
                                            impactDir.y *= 1.25f;
                                        }

                                        dmgr.GetComponent<ArmorPiece>().armoredTo.owner.chest.Knock(impactDir * force * .2f, collision.contacts[0].point, ForceMode.VelocityChange);
                                        dmgr.GetComponent<ArmorPiece>().armoredTo.owner.lowerChest.Knock(impactDir * force * .2f, collision.contacts[0].point, ForceMode.VelocityChange);
                                        dmgr.GetComponent<ArmorPiece>().armoredTo.owner.pelvis.Knock(impactDir * force * .2f, collision.contacts[0].point, ForceMode.VelocityChange);

                                        if (isHeavy)
                                        {
                                            dmgr.GetComponent<ArmorPiece>().armoredTo.owner.Damage(damageDir.magnitude / 10f, 0, gameObject, damageType, dmgr.dontStunOnDamage, entityResponsible);
                                        }
                                    }


                                } else if (dmgr.GetComponent<SeverableLimb>()!=null) {
                                    // A bare limb takes 0.5 of the push. The torso push of 0.35,
                                    // 0.35 and 0.3 applies only to weapons or player fists hitting
                                    // an attached limb.
                                    dmgr.GetComponent<SeverableLimb>().Knock(-relativeVel * force * .5f, collision.contacts[0].point, ForceMode.VelocityChange);

                                    if (weaponBase != null || isPlayerFist) //only player damage causes violent knock
                                    {
                                        if (!dmgr.GetComponent<SeverableLimb>().IsSevered) {
                                            var impactDir = -relativeVel;
                                            if (GameController.AreShittyOptionsActiveAndAllowed)
                                            {
                                                impactDir *= Options.Instance.ShittyOptions.KnockbackMult;
                                            }
                                            if (isHeavy && impactDir.y > 0) {
                                                impactDir.y *= 1.25f;

                                            }

                                            dmgr.GetComponent<SeverableLimb>().owner.chest.Knock(impactDir * force * .35f, collision.contacts[0].point, ForceMode.VelocityChange);

                                            dmgr.GetComponent<SeverableLimb>().owner.lowerChest.GetComponent<SeverableLimb>().Knock(impactDir * force * .35f, collision.contacts[0].point, ForceMode.VelocityChange);
                                            dmgr.GetComponent<SeverableLimb>().owner.pelvis.GetComponent<SeverableLimb>().Knock(impactDir * force * .3f, collision.contacts[0].point, ForceMode.VelocityChange);
                                        }
                                    }
                                }
                            }
                        }

                        DoDamage(dmgr);

                        bool died = false;

                        if (canAlsoCut && cut)
                        {
                            // A stab that failed the impale test but may cut deals Cut damage.
                            // Relative velocity is scaled by 0.5 + bonusVelocity, so half when the
                            // bonus is 0.
                            died = dmgr.Damage(DamageType.Cut, relativeVel * (0.5f + bonusVelocity),
                damageDir,
                collision.contacts[0].point,
                gameObject,
                hitNormal,
                collision,
                entityResponsible,
                isFloorDamager);
                        }
                        else
                        {
                            var dt = damageType;
                            // During slow motion, an alternate damage type can replace the normal
                            // one.
                            if (GameController.TimeBumpActive)
                            {
                                if (differentDamageDuringSlowmo)
                                {
                                    dt = slowmoDamageType;
                                }
                            }
                            if (dmgr.IsArmorPiece)
                            {

                                // Armor takes damageDir * (1 + armorBonusDamage); for example, 0.5
                                // gives 1.5 times.
                                died = dmgr.Damage(dt, relativeVel * (0.5f + bonusVelocity),
                damageDir + damageDir * armorBonusDamage,
                collision.contacts[0].point,
                gameObject,
                hitNormal,
                collision,
                entityResponsible,
                isFloorDamager);
                            } else
                            {
                                died = dmgr.Damage(dt, relativeVel * (0.5f + bonusVelocity),
                damageDir,
                collision.contacts[0].point,
                gameObject,
                hitNormal,
                collision,
                entityResponsible,
                isFloorDamager);
                            }
                        }
                        

                        // Sticks to a limb only when the damage vector's magnitude exceeds 10.
                        if (stickOnDamage && dmgr.GetComponent<SeverableLimb>()!=null && damageDir.magnitude > 10)
                        {
                            CreateStuckJoint(dmgr.GetComponent<SeverableLimb>(), collision);
                        }
                        // Blood splatter on the weapon is skipped for armor and in pinata mode.
                        if (!dmgr.IsArmorPiece) {
                            if (weaponBase != null)
                                if (!Options.Instance.pinataMode)
                                    if (weaponBase.GetComponent<WeaponBlood>() != null) {
                                        weaponBase.GetComponent<WeaponBlood>().SplatterWeapon(collision.contacts[0].point, damageDir.magnitude * GameController.ForceToDamageMultiplier * .175f);
                                    }
                        }
                    }
                } else if (collision.rigidbody.GetComponent<WeaponImpactSound>() != null)
                {
                    // The other body has no DamageRelay. It is handled as a weapon clash when it
                    // is a damager with a different wielder.
                    if (collision.rigidbody.GetComponent<DamagerRigidbody>() != null)
                        if (!HasSameWielder(collision.rigidbody.GetComponent<DamagerRigidbody>()))
                        {
                            if (dmgr == null && CanDamageFromDelay())
                            {
                                SetCanDamageDelay();

                                //bounces
                                if (GetComponent<Rigidbody>() != null)
                                {
                                    // This body bounces by 0.75 of the relative velocity unless it
                                    // ignores weapon hits.
                                    if (!ignoreOtherWeaponHits)
                                    {
                                        GetComponent<Rigidbody>().AddForce(relativeVel * 0.75f, ForceMode.VelocityChange);
                                    }
                                }
                                var collisionForce = relativeVel.magnitude;
                                // Above closing speed 2, a damager that ignores weapon hits pushes
                                // the other weapon back by clamp(-12.9 * speed, -70, 0) along
                                // relativeVel. Speed 4 gives -51.6; speed 6 gives -77.4, clamped
                                // to -70.
                                if (ignoreOtherWeaponHits && collisionForce > 2)
                                {
                                    collision.rigidbody.AddForce(relativeVel / collisionForce * Mathf.Clamp(collisionForce * -12.9f, -70f, 0f), ForceMode.VelocityChange);
                                    if (collision.rigidbody.GetComponent<DamagerRigidbody>().weaponBase != null)
                                        if (collision.rigidbody.GetComponent<DamagerRigidbody>().weaponBase.wieldedBy)
                                        {
                                            // An enemy holding the deflected weapon is shoved
                                            // along dir * 2 and stunned for 0.6 s.
                                            collision.rigidbody.GetComponent<DamagerRigidbody>().weaponBase.wieldedBy.chest.rigidbody.AddForce(dir * 2, ForceMode.VelocityChange);
                                            collision.rigidbody.GetComponent<DamagerRigidbody>().weaponBase.wieldedBy.Stun(0.6f, false);
                                        }

                                }

                                if (collision.rigidbody.GetComponent<DamagerRigidbody>().weaponBase != null)
                                {
                                    bool playerWieldedByThisObject = false;
                                    if (isPlayerFist)
                                        playerWieldedByThisObject = true;
                                    else if (weaponBase != null && weaponBase.wieldedByPlayer)
                                        playerWieldedByThisObject = true;

                                    // The other weapon's arm recoils only when this damager is
                                    // player-held or ignores weapon hits.
                                    if (playerWieldedByThisObject || ignoreOtherWeaponHits)
                                    {
                                        collision.rigidbody.GetComponent<DamagerRigidbody>().weaponBase.RecoilArm(-relativeVel * .75f, collision.contacts[0].point, playerWieldedByThisObject, this);
                                    }
                                        
                                }

                                if (collision.rigidbody.GetComponent<DamagableShield>() != null)
                                {
                                    // Shields take (scaleDamage + armorBonusDamage) * dir and
                                    // count the hit as heavy when armorBonusDamage is at least 1
                                    // or the damager is heavy.
                                    collision.rigidbody.GetComponent<DamagableShield>().Damage(collision, dir, ((scaleDamage + armorBonusDamage) * dir), damageType, armorBonusDamage >= 1 || isHeavy);
                                }

                            }
                        }
                } else if (GetComponent<FisticuffFist>() != null && collision.rigidbody.GetComponent<DamagerRigidbody>()!=null)
                {
                    // When a player fist strikes this enemy fist, the enemy's attack is
                    // interrupted.
                    if (collision.rigidbody.GetComponent<DamagerRigidbody>().isPlayerFist)
                        GetComponent<FisticuffFist>().owner.AI.InterruptAttack();
                }
            }
        }

        if (collision.rigidbody != null && GetComponent<Rigidbody>()!=null && ignoreOtherWeaponHits)
        {
            // After any hit on a rigidbody, a damager that ignores weapon hits has its velocity
            // reset to the average, overriding the physics response.
            GetComponent<Rigidbody>().velocity = AverageVelocity;
        }
    }

    /// <summary>
    /// Lets outside code release an impale; it does nothing when not impaled.
    /// </summary>
    internal void ForceUnimpale() {
        if (impaled)
            UnImpale();
    }

    /// <summary>
    /// Two player-held weapons count as the same side, and one player-held weapon against another
    /// does not. Otherwise the enemy owners, taken from a limb or from wieldedBy, are compared.
    /// Both null gives false.
    /// </summary>
    bool HasSameWielder(DamagerRigidbody damager) {
        if (weaponBase != null)
        {
            if(damager.weaponBase != null)
            {
                if (weaponBase.wieldedByPlayer && damager.weaponBase.wieldedByPlayer) {
                    return true;
                }
                if(weaponBase.wieldedByPlayer || damager.weaponBase.wieldedByPlayer)
                {
                    return false;
                }
            }
        }
        Enemy wielder;
        if (weaponBase == null && GetComponent<SeverableLimb>() != null) {
            wielder = GetComponent<SeverableLimb>().owner;
        } else if (weaponBase != null) {
            wielder = weaponBase.wieldedBy;
        } else {
            wielder = null;
        }
        Enemy otherWielder;
        if (damager.weaponBase == null && damager.GetComponent<SeverableLimb>() != null) {
            otherWielder = damager.GetComponent<SeverableLimb>().owner;
        } else if (damager.weaponBase != null) {
            otherWielder = damager.weaponBase.wieldedBy;
        } else {
            otherWielder = null;
        }
        if (wielder != null || otherWielder != null) {
            return wielder == otherWielder;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Runs at most once until the joint breaks. It adds a joint locked on every axis, anchored
    /// near the contact.
    /// </summary>
    void CreateStuckJoint(SeverableLimb limb, Collision col) {
        if (!stuck) {
            stuck = true;

            stuckJoint = gameObject.AddComponent<ConfigurableJoint>();
            stuckJoint.autoConfigureConnectedAnchor = false;
            stuckJoint.connectedBody = limb.rigidbody;
            stuckJoint.zMotion = ConfigurableJointMotion.Locked;
            stuckJoint.yMotion = ConfigurableJointMotion.Locked;
            stuckJoint.xMotion = ConfigurableJointMotion.Locked;

            stuckJoint.angularZMotion = ConfigurableJointMotion.Locked;
            stuckJoint.angularYMotion = ConfigurableJointMotion.Locked;
            stuckJoint.angularXMotion = ConfigurableJointMotion.Locked;

            // Takes the point on this collider nearest the limb's centre of mass, then the limb
            // collider's point nearest that, so each anchor lies on its own surface.
            var anchorPoint = col.contacts[0].thisCollider.ClosestPoint(limb.rigidbody.worldCenterOfMass);

            Vector3 limbPoint = col.collider.ClosestPoint(anchorPoint);

            stuckJoint.anchor = transform.InverseTransformPoint(anchorPoint);
            stuckJoint.connectedAnchor = limb.transform.InverseTransformPoint(limbPoint);
            // Break force is the impulse times 550, clamped to 10000–80000. Impulse 50 gives
            // 27500; impulse 10 gives 5500, raised to 10000.
            stuckJoint.breakForce = Mathf.Clamp(col.impulse.magnitude * 550, 10000, 80000);
        }
    }

    /// <summary>
    /// Unity message sent when any joint on this object breaks. Only the stuck flag is cleared
    /// here.
    /// </summary>
    void OnJointBreak() {
        if (stuck) {
            print("unstuck");
            stuck = false;
        }
    }

    bool impaled;
    ConfigurableJoint impaleJoint;
    /// <summary>
    /// Travel of the impale joint along the blade axis, in either direction.
    /// </summary>
    public float impaleDepth = 2.5f;
    bool impaledToChoppableLimb;
    SeverableLimb impaledTo;
    /// <summary>
    /// Only limbs are impaled. Damage is turned off and enemy collisions are ignored, or this
    /// object's own colliders are disabled, while the joint holds.
    /// </summary>
    void Impale(DamageRelay db, Vector3 hitPoint, AITargetable responsibleEntity) {
        if (db.GetComponent<SeverableLimb>() != null) {
            impaled = true;
            print("Impale");
            // Gives FixedUpdate 0.1 s before a pulled-out blade can release.
            unImpaleDelay = .1f;
            isDamaging = false;

            impaleJoint = gameObject.AddComponent<ConfigurableJoint>();
            impaleJoint.autoConfigureConnectedAnchor = false;
            impaleJoint.zMotion = ConfigurableJointMotion.Limited;
            impaleJoint.xMotion = ConfigurableJointMotion.Locked;
            impaleJoint.yMotion = ConfigurableJointMotion.Locked;
            impaleJoint.angularXMotion = ConfigurableJointMotion.Locked;
            impaleJoint.angularYMotion = ConfigurableJointMotion.Locked;
            impaleJoint.angularZMotion = ConfigurableJointMotion.Locked;
            var linearLimit = impaleJoint.linearLimit;
            linearLimit.limit = impaleDepth;
            impaleJoint.linearLimit = linearLimit;
            var zDrive = impaleJoint.zDrive;
            // Spring and damper start at zero; FixedUpdate sets the damper each step from the
            // depth.
            zDrive.positionSpring = 0;
            zDrive.positionDamper = 0;
            impaleJoint.zDrive = zDrive;
            impaleJoint.anchor = transform.InverseTransformPoint(hitPoint);
            // The connected anchor lies 1.2 × impaleDepth beyond the hit point along the blade's
            // forward axis, in the limb's local space.
            impaleJoint.connectedAnchor = db.transform.InverseTransformPoint(hitPoint + (transform.forward * (impaleDepth * 1.2f)));
            impaleJoint.connectedMassScale = impaledConnectedBodyMassScale;
            if (weaponBase != null)
            {
                weaponBase.IgnoreEnemyCollisions();
            } else
            {

                foreach(Collider col in GetComponentsInChildren<Collider>())
                {
                    col.enabled = false;
                }
            }
            // The body is connected only after collisions are turned off, and the limb is then
            // told about the joint.
            impaleJoint.connectedBody = db.GetComponent<Rigidbody>();
            db.GetComponent<SeverableLimb>().Impale(hitPoint, transform.forward, impaleJoint, this, responsibleEntity);

            impaledToChoppableLimb = db.GetComponent<Choppable>().canBeChopped;
            impaledTo = db.GetComponent<SeverableLimb>();
        }
    }

    /// <summary>
    /// Reverses Impale. It restores damage with the default cooldown and restores collisions,
    /// releases the limb, and finishes a stabbed heart before the joint is destroyed.
    /// </summary>
    void UnImpale() {
        impaled = false;
        isDamaging = true;
        SetCanDamageDelay();

        if (weaponBase != null)
        {
            weaponBase.EnableEnemyCollision();
        } else
        {

            foreach (Collider col in GetComponentsInChildren<Collider>())
            {
                col.enabled = true;
            }
        }

        // The connected body may already be gone when the joint lost it.
        if (impaleJoint.connectedBody != null)
            if (impaleJoint.connectedBody.GetComponent<SeverableLimb>() != null) {
                impaleJoint.connectedBody.GetComponent<SeverableLimb>().UnImpale();
            }


        // Unity's overloaded bool check also treats a destroyed heart as absent.
        if (stabbedHeart) {
            stabbedHeart.Remove(rigidbody);
            // Damage marks, blood and particles read the joint anchor, so they come before
            // Destroy(impaleJoint).
            impaledTo.GetComponent<Choppable>().ShowDamage(transform.TransformPoint(impaleJoint.anchor), 100, DamageType.Fist, 3, false);
            impaledTo.GetComponent<Choppable>().ShowDamage(transform.TransformPoint(impaleJoint.anchor), 50, DamageType.Fist, 4, false);

            BloodController.SpawnBlood(transform.TransformPoint(impaleJoint.anchor), -transform.forward, 20, 1.5f, 20, 1, AverageVelocity);
            // Spurt particles play only if the victim died within the last second.
            if (impaledTo.owner.TimeSinceDeath < 1) {
                if (Options.Instance.pinataMode) {
                    stabbedHeart.removalCandySpurtParticles.Play();
                } else {
                    stabbedHeart.removalBloodSpurtParticles.Play();
                }
            }
            stabbedHeart = null;
            // The owner dies after the effects, and the heart reference is cleared first.
            impaledTo.owner.Die(gameObject, DamageType.HeartRip);
        }

        impaledTo = null;

        // Destroy is deferred to the end of the frame; impaledTo is already null by this point.
        Destroy(impaleJoint);
      
    }

}

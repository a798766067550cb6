/*
 * Runs one ragdoll fighter. It holds links to the fighter's limbs, muscles and upright helpers,
 * and it tracks health and the stun and daze timers. It turns incoming hits into stuns, deaths,
 * style events and voice lines. Awake sets health, registers the enemy with GameController and
 * randomises the heartbeat. Start then collects child components, applies the special-type and
 * option multipliers and only then ApplyScale, so scaling acts on masses that the type setup has
 * already changed. FixedUpdate counts the timers down and calls UnStun or UnStunArms when they run
 * out. Damage, Stun, Die and the mount methods are driven from outside and share the dead flag,
 * the timers and the lists that Start fills.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The Enemy class.  Where all of the real important stuff happens
/// for combat pugilists like you.
/// </summary>
public class Enemy : MonoBehaviour, AITargetable {
    #region object links
    public SpecialEnemyType type;
    public SkinnedMeshRenderer meshRenderer;
    public CharacterMaintainHeight characterMaintainHeight;

    public Collider chestKeepawayCollider;

    /// <summary>
    /// Set true for only the one FixedUpdate in which heartBeatDelay drops below zero, and forced
    /// false while dead.
    /// </summary>
    public bool heartBeatThisFrame;
    public Transform hammerSpawn;
    /// <summary>
    /// Seconds left until the next beat. Awake starts it at a random point in [0, heartRate), so
    /// enemies spawned together do not beat in step.
    /// </summary>
    private float heartBeatDelay;
    
    /// <summary>
    /// Seconds between beats, picked in Awake from 1.25 to 1.75 and fixed after that.
    /// </summary>
    public float heartRate;
    /// <summary>
    /// Start turns 0 into 1. HalfScale and ScaleSquared are built from it, and CheckBalance
    /// multiplies the topple threshold by it.
    /// </summary>
    public float scale;


    public StunnedIndicator[] stunnedIndicators;
    /// <summary>
    /// Start multiplies it by the enemy speed option when those options are active.
    /// </summary>
    public float speedMod;
    public List<GameObject> skeletonPartsOnlyForPinataMode;

    public SeverableLimb chest, lowerChest, pelvis;
    public Head head;
    public SeverableLimb leftShin, rightShin, leftThigh, rightThigh, leftUpperArm, rightUpperArm, leftLowerArm, rightLowerArm;
    public SeverableFoot leftFoot, rightFoot;
    public FisticuffFist leftFist, rightFist;
    public IKMuscleChain rightArmMuscle, leftArmMuscle, leftLegMuscle, rightLegMuscle;
    public SpineMuscleChain spineMuscle;
    public AnimationRigController animationRigController;
    #endregion

    #region public variables
    public float maxHealth = 75.0f;
    /// <summary>
    /// Starts equal to maxHealth in Awake, and a Giant multiplies it in Start. It can go below zero
    /// without killing, because Damage also checks the hit size before calling Die.
    /// </summary>
    public float health;
    public bool dead = false;
    public bool stunThisFrame;
    /// <summary>
    /// Starts at -10 so that before any hit it reads as long past. Damage updates it on every hit
    /// that is not Bleed.
    /// </summary>
    public float lastNonBleedDamageTime = -10f;
    public PhysicMaterial footHighFriction;
    public PhysicMaterial footNoFriction;
    #endregion



    #region internal stuff
    internal Voice voice;
    /// <summary>
    /// Filled in Start. Stun, UnStun, Die and the upright toggles walk it.
    /// </summary>
    private List<CharacterMaintainHeight> maintainHeights = new List<CharacterMaintainHeight>();
    internal List<CharacterUpright> uprights = new List<CharacterUpright>();
    /// <summary>
    /// Holds only the grabbables flagged isLimb. Start adds them, and SetAllLimbsGrabbable turns
    /// them on or off together.
    /// </summary>
    public List<Grabbable> grabbables = new List<Grabbable>();
    /// <summary>
    /// Seconds of whole-body stun left. IsStunned is true while it is above zero. FixedUpdate
    /// counts it down, and Stun only ever lengthens it.
    /// </summary>
    float stunTime;
    /// <summary>
    /// Seconds of arms-only daze left, set by StunArms and counted down in FixedUpdate until
    /// UnStunArms runs.
    /// </summary>
    float dazedTime;
    float combatDelay;
    /// <summary>
    /// Raw damage above this stuns the whole body and damage above dazeDamageThreshold dazes the
    /// arms. A Giant multiplies both by 2.5, which gives 37.5 and 12.5.
    /// </summary>
    float stunDamageThreshold = 15f;
    float dazeDamageThreshold = 5f;
    #endregion


    /// <summary>
    /// LateUpdate sets this back to null every frame, so anything stored here lasts one frame at
    /// most.
    /// </summary>
    public Mesh bakedMesh;

    /// <summary>
    /// Handed to GameController.RegisterEnemyDeath. Damage overwrites it only with a non-null
    /// entity, so the last real attacker stays on record.
    /// </summary>
    AITargetable lastDamagedBy;

    /// <summary>
    /// The slerp damper that SetAllJointDampers puts back in Start and UnStun. Stun and Die set the
    /// dampers to 0 instead.
    /// </summary>
    public float jointDamper;

    /// <summary>
    /// Set on the rider by MountShoulder, while the mount's ShoulderLackey points back at the
    /// rider. Dismount clears both.
    /// </summary>
    public Enemy MountedTo {
        get;
        set;
    }

    public Enemy ShoulderLackey {
        get;
        set;
    }

    public Renderer Renderer {
        get {
            return meshRenderer;
        }
    }

    /// <summary>
    /// The fist counts as behind the back when its offset from the chest points against the chest's
    /// forward axis. For example, a fist 0.3 behind the chest plane gives a dot product of -0.3, so
    /// the result is true. A severed right fist always gives false.
    /// </summary>
    public bool IsRightArmBehindBack() {
        if (rightFist.IsSevered) {
            return false;
        }
        Vector3 toFist = rightFist.transform.position - chest.transform.position;
        return Vector3.Dot(toFist, chest.transform.forward) < 0f;
    }

    /// <summary>
    /// Changes only limbs that have a ConfigurableJoint in Slerp mode and no custom damper, and
    /// leaves out Head and Shin limbs. JointDrive is a struct, so it has to be copied, changed and
    /// assigned back for the joint to take the new value.
    /// </summary>
    void SetAllJointDampers(float dampValue) {
        foreach (var limb in GetComponentsInChildren<SeverableLimb>()) {
            if (limb.GetComponent<Head>() == null && limb.GetComponent<Shin>() == null && limb.GetComponent<ConfigurableJoint>() != null
                && (!limb.hasCustomDamper)) {
                var joint = limb.GetComponent<ConfigurableJoint>();
                if (joint.rotationDriveMode == RotationDriveMode.Slerp) {
                    JointDrive d = joint.slerpDrive;
                    d.positionDamper = dampValue;
                    joint.slerpDrive = d;
                }
            }
        }
    }

    /// <summary>
    /// LateUpdate is called once per frame, after Update() has finished
    /// We will use it in order to reset cached mesh data.
    /// </summary>
    void LateUpdate() {
        bakedMesh = null;
    }

    /// <summary>
    /// Also true while the enemy is mounted, because MountShoulder and MountCrab mark both feet
    /// severed. UnStun then leaves the upright helpers off.
    /// </summary>
    public bool hasLostLeg {
        get {
            return leftFoot == null || rightFoot == null || leftFoot.IsSevered || rightFoot.IsSevered;
        }
    }

    public EnemyAI AI {
        get;
        private set;
    }

    #region pugilist functions

    /// <summary>
    /// For example, 30 of 75 gives 0.4. The value turns negative once health drops below zero.
    /// </summary>
    public float HealthPct {
        get {
            return health / maxHealth;
        }
    }

    public float CombatDelay {
        get {
            return combatDelay;
        }
        set {
            combatDelay = value;
        }
    }
    #endregion




    public Material berserkerSkinMaterial;
    public Material pinataMaterial;
    public Material pinataSkeletonMaterial;
    public Material skeletonMaterial;
    public Material giantMaterial;
    public Material mitchMaterial;
    public Material pinataMaterialBerserker;
    public Mesh pinataMesh;
    public Mesh giantMesh;
    public Mesh mitchMesh;

    void Awake() {
        // Health is filled here before Start, so a Giant's 7.5x multiplier in Start applies to
        // maxHealth.
        AI = GetComponent<EnemyAI>();
        health = maxHealth;

        voice = head.GetComponent<Voice>();

        GameController.RegisterEnemy(this);

        // In pinata mode the body mesh and material are swapped. Every child renderer whose shared
        // material is skeletonMaterial, compared by reference, gets the pinata skeleton material
        // instead.
        heartRate = UnityEngine.Random.Range(1.25f, 1.75f);
        heartBeatDelay = UnityEngine.Random.Range(0.0f, heartRate);

        if (Options.Instance.pinataMode) {
            meshRenderer.sharedMesh = pinataMesh;
            meshRenderer.sharedMaterial = pinataMaterial;

            foreach (var r in GetComponentsInChildren<Renderer>()) {
                if (r.sharedMaterial == skeletonMaterial) {
                    r.sharedMaterial = pinataSkeletonMaterial;
                }
            }
        } 
    }

    /// <summary>
    /// Kept by Dismount after a shoulder mount is cleared, so NotiftyThrown and NotifyLimbRipped
    /// can still reach the former mount once the two are apart.
    /// </summary>
    Enemy formelyMountedTo;

    /// <summary>
    /// Each branch multiplies values already set on the prefab, so it must run only once. Start
    /// calls it a single time, and a second call would compound every multiplier.
    /// </summary>
    private void SetupSpecialEnemyType() {
        //yea a lot of special cases here, but... i like it :)
        if (type == SpecialEnemyType.Achilles) {
            foreach (var armor in GetComponentsInChildren<ArmorPiece>()) {
                armor.health *= 7.5f;
                armor.SetMaterialGold();
            }

            // For an Achilles enemy, each foot or fist that has no armor piece kills its owner
            // when severed.
            if (leftFoot.armorPiece == null)
                leftFoot.killOwnerOnSever = true;
            if (rightFoot.armorPiece == null)
                rightFoot.killOwnerOnSever = true;
            if (rightFist.armorPiece == null)
                rightFist.killOwnerOnSever = true;
            if (leftFist.armorPiece == null)
                leftFist.killOwnerOnSever = true;

        } else if (type == SpecialEnemyType.Mountain) {
            AI.clipHolder.getUpClip.speed = 1.75f;

            foreach (var armor in GetComponentsInChildren<ArmorPiece>()) {
                armor.health *= 1.35f;
            }
        } else if (type == SpecialEnemyType.Defender) {
            foreach (var armor in GetComponentsInChildren<ArmorPiece>()) {
                armor.health *= 1.25f;
                armor.SetMaterialBronze();
            }

        } else if (type == SpecialEnemyType.BadgerMancer) {
            head.moustache.SetActive(true);
        } else if (type == SpecialEnemyType.Fencer) {
            AI.attackCooldown = 1.0f;
        } else if (type == SpecialEnemyType.Berserker) {
            // Sets a negative attack cooldown for the Berserker and picks the Berserker skin, or
            // the pinata Berserker material when pinata mode is on.
            AI.attackCooldown = -1.0f;

            if (Options.Instance.pinataMode)
                meshRenderer.sharedMaterial = pinataMaterialBerserker;
            else
                meshRenderer.sharedMaterial = berserkerSkinMaterial;            
        } else if (type == SpecialEnemyType.Giant) {
            // With the default maxHealth, 75 becomes 562.5.
            health *= 7.5f;
            foreach (var armor in GetComponentsInChildren<ArmorPiece>()) {
                armor.health *= 2.5f;
            }
            foreach (var dr in GetComponentsInChildren<DamageRelay>()) {
                dr.chopThreshhold *= 2;
                dr.health *= 2.0f;
            }
            // Shifts every choppable part one step harder. Parts that any chop can cut now need a
            // heavy chop, and parts that needed a heavy chop can no longer be chopped.
            foreach (var choppable in GetComponentsInChildren<Choppable>()) {
                if (choppable.canBeChopped) { //spine and head regualr choppbale
                    choppable.canBeChopped = false;
                    choppable.canBeChoppedByHeavy = true;
                } else if (choppable.canBeChoppedByHeavy) { //other limbs are heacy choppable
                    choppable.canBeChoppedByHeavy = false;
                }
            }

            leftFoot.GetComponent<FootStepSound>().VelocityToSizeM *= 3.0f;
            rightFoot.GetComponent<FootStepSound>().VelocityToSizeM *= 3.0f;


            leftArmMuscle.tenseJointDrive.maxForce *= 2;
            rightArmMuscle.tenseJointDrive.maxForce *= 2;


            stunDamageThreshold *= 2.5f;
            dazeDamageThreshold *= 2.5f;

            // In pinata mode the pinata mesh from Awake is kept and the Giant mesh is not applied.
            if (!Options.Instance.pinataMode) {
                    meshRenderer.sharedMesh = giantMesh;
                meshRenderer.sharedMaterial = giantMaterial;
            }
             
        } else if (type == SpecialEnemyType.ShoulderLackey) {

            // Halves every body mass and turns off gravity on the head and torso bodies. Dismount
            // doubles the masses again and turns gravity back on.
            foreach (var rb in GetComponentsInChildren<Rigidbody>()) {
                rb.mass *= 0.5f;
            }

            head.rigidbody.useGravity = false;
            chest.rigidbody.useGravity = false;
            lowerChest.rigidbody.useGravity = false;
            pelvis.rigidbody.useGravity = false;
            if (!Options.Instance.pinataMode) {
                meshRenderer.sharedMesh = mitchMesh;
                meshRenderer.sharedMaterial = mitchMaterial;
            }
        }
    }

    void Start() {

        // A scale left at 0 counts as 1, so HalfScale and ScaleSquared do not shrink masses or
        // divide by zero later.
        if (scale == 0) {
            scale = 1f;
        }

        // Every CharacterMaintainHeight is stored, and the public field is left pointing at the
        // last one found.
        foreach (var mh in GetComponentsInChildren<CharacterMaintainHeight>()) {
            maintainHeights.Add(mh);
            characterMaintainHeight = mh;
        }
        foreach (var upright in GetComponentsInChildren<CharacterUpright>()) {
            uprights.Add(upright);
        }
        // Limb grabbables start out not grabbable. Stun, StunArms and Die are what open them up.
        foreach (var grabbable in GetComponentsInChildren<Grabbable>()) {
            if (grabbable.isLimb) {
                grabbables.Add(grabbable);
                grabbable.isCurrentlyGrabbale = false;
            }
        }

        // Runs after the lists are filled and before the option and scale steps, so ApplyScale
        // acts on masses this step has already changed.
        SetupSpecialEnemyType();
        





        if (GameController.AreShittyOptionsActiveAndAllowed) {
            head.transform.localScale = Vector3.one * Options.Instance.ShittyOptions.HeadSizeMult;
            // Pitch goes down as the head size setting goes up, within 0.5 to 1.5. For example,
            // 0.25 gives 1.25 and 2 clamps to 0.5.
            voice.AudioPitch = Mathf.Clamp(1.5f - Options.Instance.ShittyOptions.headSize, 0.5f, 1.5f);

            head.severJoint.autoConfigureConnectedAnchor = false;
            head.severJoint.autoConfigureConnectedAnchor = true;
            head.leftEye.GetComponent<ConfigurableJoint>().autoConfigureConnectedAnchor = false;
            head.leftEye.GetComponent<ConfigurableJoint>().autoConfigureConnectedAnchor = true;
            head.rightEye.GetComponent<ConfigurableJoint>().autoConfigureConnectedAnchor = false;
            head.rightEye.GetComponent<ConfigurableJoint>().autoConfigureConnectedAnchor = true;



            speedMod *= Options.Instance.ShittyOptions.EnemySpeedMult;
            if (Options.Instance.ShittyOptions.invulnerableEnemies) {
                // Infinite health minus any finite damage stays infinite, so the health < 0 test
                // in Damage never passes.
                health = float.PositiveInfinity;
            }
        }




        // Puts the configured dampers in place and starts both arms in Backswing tension before
        // the AI acts.
        SetAllJointDampers(jointDamper);
        rightArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Backswing);
        leftArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Backswing);

        ApplyScale();

        // In party mode an enemy controlled by someone dies when its right fist or either foot is
        // severed.
        if (AI.controlledBy != null && GameController.IsPartyMode) {
            rightFist.killOwnerOnSever = rightFoot.killOwnerOnSever = leftFoot.killOwnerOnSever = true;
        }

        meshRenderer.GetComponent<CharacterDamageDisplay>().Setup();
    }


    /// <summary>
    /// Halfway between scale and 1. For example, scale 2 gives 1.5 and scale 0.5 gives 0.75.
    /// </summary>
    public float HalfScale {
        get {
            return (scale + 1) * 0.5f;
        }
    }
    public float ScaleSquared {
        get {
            return scale * scale;
        }
    }

    /// <summary>
    /// Divides head size, voice pitch and step animation speed by HalfScale. Masses grow by
    /// HalfScale when scale is above 1 and shrink by ScaleSquared when it is below 1. For example,
    /// scale 2 makes a 10 kg body 15 kg, scale 0.5 makes it 2.5 kg, and scale 1 leaves it
    /// unchanged.
    /// </summary>
    private void ApplyScale() {
        head.transform.localScale = head.transform.localScale / HalfScale;
        voice.AudioPitch /= HalfScale;
        AI.clipHolder.takeStepClip.speed /= HalfScale;

        foreach (var rb in GetComponentsInChildren<Rigidbody>()) {
            if (scale > 1)
                rb.mass *= HalfScale;
            else if (scale < 1) {
                rb.mass *= ScaleSquared;
            }
        }
    }

    public void Speak(string sound, bool interrupt = true, Head.Expression expression = Head.Expression.Neutral) {
        // Ignored once dead. Die therefore speaks its death line before it sets dead.
        if (!dead) {
            voice.Speak(sound, interrupt, expression);
        }
    }

    public bool IsStunned {
        get {
            return stunTime > 0.0f;
        }
    }

    public bool IsDazed {
        get {
            return dazedTime > 0f;
        }
    }

    /// <summary>
    /// True while either fist that is still attached is playing an attack animation.
    /// </summary>
    public bool IsAttacking {
        get {
            if (!rightFist.IsSevered && rightFist.isAnimating)
                return true;
            if (!leftFist.IsSevered && leftFist.isAnimating)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Limbs become grabbable on every call. The daze effects run only when no daze is active, and
    /// the Giant's 0.3 factor applies only then, so 2 seconds becomes 0.6. A later call only raises
    /// dazedTime to the longer duration.
    /// </summary>
    public void StunArms(float time) {
        SetAllLimbsGrabbable(true);

        if (dazedTime <= 0 && time > 0) {
            if (type == SpecialEnemyType.Giant)
                time *= 0.3f;

            AI.Daze();
            leftFist.keepUpright = rightFist.keepUpright = false;
            if (leftArmMuscle != null) {
                leftArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Stunned);
            }
            if (rightArmMuscle != null) {
                rightArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Stunned);
            }
            foreach (var upright in uprights) {
                upright.Weaken();
            }
        }
        if (dazedTime < time) {
            dazedTime = time;
        }
    }

    public void UnStunArms() {
        // Does nothing while a whole-body stun is running, so that limbs and uprights are left for
        // UnStun to restore.
        if (stunTime <= 0.0f) {
            leftFist.keepUpright = rightFist.keepUpright = true;
            if (leftArmMuscle != null) {
                leftArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Idle);
            }
            if (rightArmMuscle != null) {
                rightArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Idle);
            }
            foreach (var upright in uprights) {
                upright.UnStun();
            }

            SetAllLimbsGrabbable(false);
        }
    }

    internal void CheckCleanDecapitationStylePoint() {
        // TimeSinceDeath is -1 while alive, which is also below 0.2, so the test passes during
        // life and for the first 0.2 seconds after Die.
        if (TimeSinceDeath < 0.2f) {
            GameController.NotifyStyleAction(StyleAction.CleanDecapitation, head.transform.position);
        }
    }

    /// <summary>
    /// wasLastGrabbed, totalGrabTime and lastCheckGrabTime carry the result of AreAnyLimbsGrabbed
    /// from one call to the next.
    /// </summary>
    bool wasLastGrabbed;
    float totalGrabTime;
    float lastCheckGrabTime = -1.0f;
    public bool AreAnyLimbsGrabbed() {
        // Between scans the last scan's answer holds.
        bool anyGrabbed = wasLastGrabbed;

        // Scans at most every 0.2 seconds. A limb counts as grabbed if it is attached and was
        // grabbed in the last second. Each scan that finds a grab adds 0.2 to totalGrabTime, so
        // passing 10 takes 51 scans, about 10.2 seconds.
        if (Time.time - lastCheckGrabTime > 0.2f) {
            lastCheckGrabTime = Time.time;
            anyGrabbed = false;
            foreach (var grabbable in grabbables) {
                // Assumes every stored grabbable has a SeverableLimb, which holds because Start
                // keeps only those flagged isLimb.
                if (grabbable != null && !grabbable.GetComponent<SeverableLimb>().IsSevered && Time.time - grabbable.lastGrabbedTime < 1.0f) {
                    anyGrabbed = true;
                }
            }
            if (anyGrabbed) {
                totalGrabTime += 0.2f;
            }
        }

        if (!anyGrabbed) {
            // Any call that reports no grab clears the total, so the crab jockey line needs an
            // unbroken hold.
            totalGrabTime = 0.0f;
        } else {
            if (type == SpecialEnemyType.ShoulderLackey && totalGrabTime > 10.0f && isCrabJockey) {
                voice.QueueSpecialResponse("CRABJOCKEY_GRABBED");
            }
        }

        // A switch from grabbed to released with the pelvis moving faster than 50 counts as a
        // throw. HasBalance, CheckBalance and GetBalanceFactor call this method, so frequent
        // balance checks are what catch a release.
        if (wasLastGrabbed && !anyGrabbed && !dead && pelvis != null) {
            if (pelvis.rigidbody.velocity.magnitude > 50.0f) {
                NotiftyThrown();
            }
            
        }
        wasLastGrabbed = anyGrabbed;
        return anyGrabbed;
    }

    /// <summary>
    /// Lets the out-of-arena style event fire only once, whether FixedUpdate or HitOutOfBoundsArea
    /// gets there first.
    /// </summary>
    bool haveGivenKnockout;
    void FixedUpdate() {
        if (MetagameController.IsDirectorVersion) {
            if (Input.GetKeyDown(KeyCode.Z)) {
                Debug.Log("asd");
                Speak("Rap", true, Head.Expression.Angry);
            }

            if (Input.GetKeyDown(KeyCode.X)) {
                Speak("Rap2", true, Head.Expression.Angry);
            }
        }

        if (!dead) {
            // In FixedUpdate, Time.deltaTime is the fixed step. With heartRate 1.5 and a 0.02
            // step, a beat comes every 75 or 76 steps.
            heartBeatDelay -= Time.deltaTime;
            if (heartBeatDelay < 0.0f) {
                heartBeatThisFrame = true;
                heartBeatDelay = heartRate;
            } else {
                heartBeatThisFrame = false;
            }

            // Stun time runs down only while the chest moves slower than 5, and runs down twice as
            // fast when respondToInput is set. A body still flying when the timer ends gets 0.15
            // seconds more, then the speed check is made again.
            if (stunTime > 0.0f) {
                if (chest.rigidbody.velocity.magnitude < 5.0f) {
                    stunTime -= Time.deltaTime;
                }
                if (AI.respondToInput) {
                    stunTime -= Time.deltaTime;
                }
                if (stunTime <= 0.0f) {
                    if (chest.rigidbody.velocity.magnitude < 5.0f) {
                        UnStun();
                    } else {
                        stunTime = 0.15f;
                    }
                }
            }
            // The daze ends through UnStunArms, which does nothing while a whole-body stun is
            // running.
            if (dazedTime > 0.0f) {
                dazedTime -= Time.deltaTime;
                if (dazedTime < 0.0f) {
                    UnStunArms();
                }
            }

            // The target direction is put into chest space and capped at 45 degrees from the rest
            // pose. The head then turns toward it by at most 135 degrees per second. For example,
            // a target 90 degrees to the side gets 45 degrees of head turn, reached in about a
            // third of a second.
            if (!IsStunned && AI.target != null) {
                Vector3 lookDir = (AI.target.position - head.transform.position).normalized;
                Quaternion lookRotation = Quaternion.LookRotation(chest.transform.InverseTransformDirection(lookDir), chest.transform.up);
                Quaternion clampedRotation = Quaternion.RotateTowards(Quaternion.identity, lookRotation, 45.0f);
                Quaternion currentRotation = head.GetComponent<ConfigurableJoint>().targetRotation;
                Quaternion newRotation = Quaternion.RotateTowards(currentRotation, clampedRotation, 135.0f * Time.deltaTime);
                head.GetComponent<ConfigurableJoint>().targetRotation = newRotation;
            }


            // An outside flag that is used up here and turned into a 30.01 second stun.
            if (stunThisFrame) {
                stunThisFrame = false;
                Stun(30.01f);
            }

            if (IsStunned || IsDazed) {
                for (int i = 0; i < stunnedIndicators.Length; i++) {
                    stunnedIndicators[i].Show();
                }
            } else {
                for (int i = 0; i < stunnedIndicators.Length; i++) {
                    stunnedIndicators[i].Hide();
                }
            }
        } else {
            heartBeatThisFrame = false;

            for (int i = 0; i < stunnedIndicators.Length; i++) {
                stunnedIndicators[i].Hide();
            }
        }

        // Falling below y = -5 kills with a null sender, so no weapon or limb style event is
        // given, and it awards the knockout style once.
        if (chest != null) {
            if (chest.transform.position.y < -5.0f) {
                //this is a little hacky, i dont want people getting postive combat activity 
                //without hitting them.
                if (!dead) {
                    Die(null, DamageType.Blunt);
                }

                if (!haveGivenKnockout) {
                    haveGivenKnockout = true;
                    GameController.NotifyStyleAction(StyleAction.GuyKnockedOutOfArena, Vector3.zero);
                }
            }
        }        
    }

    public void HitOutOfBoundsArea() {
        // The hit is ignored while the AI is in MoveToPoint or Waiting. The knockout is still
        // awarded if the enemy is already dead.
        if (!dead && AI.state != EnemyAI.State.MoveToPoint && AI.state != EnemyAI.State.Waiting) {
            Die(null, DamageType.Blunt);
        }

        if (!haveGivenKnockout && dead) {
            haveGivenKnockout = true;
            GameController.NotifyStyleAction(StyleAction.GuyKnockedOutOfArena, Vector3.zero);
        }
    }

    //we dont want armor to pick up weapon collisions as damage.  fun as it would be.  :)
    internal void IgnorAreArmorCollisionsWith(WeaponBase weap, bool ignore = true) {
        // Goes through every pair of armor collider and weapon collider. Calling again with ignore
        // set to false turns collisions back on for the same pairs.
        foreach (var armorpeice in GetComponentsInChildren<ArmorPiece>()) {
            foreach (var armorCol in armorpeice.GetComponentsInChildren<Collider>()) {
                foreach (var weapCol in weap.GetComponentsInChildren<Collider>()) {
                   Physics.IgnoreCollision(armorCol, weapCol, ignore);
                }
            }
        }
    }

    internal void IgnoreAllCollisionsWith(GameObject weap, bool ignore) {


        // Covers only each limb's own collider, not armor or other child colliders.
        foreach (var limb in GetComponentsInChildren<SeverableLimb>()) {
            foreach (var weapCol in weap.GetComponentsInChildren<Collider>()) {
                Physics.IgnoreCollision(limb.collider, weapCol, ignore);
            }
        }
    }

    public void DisableUprights() {
        Debug.Log("Disable Uprights");
        foreach (var mh in maintainHeights) {
            mh.Stun();
        }
        foreach (var upright in uprights) {
            upright.keepUpright = false;
        }
    }

    public void EnableUprights() {
        // Does nothing while stunned, so only UnStun can stand a stunned body back up.
        if (!IsStunned) {
            foreach (var mh in maintainHeights) {
                mh.UnStun();
            }
            foreach (var upright in uprights) {
                upright.keepUpright = true;
            }
        }
    }

    #region dialogue
    public void NotifyArmorPieceRemoved(SeverableLimb attachedTo) {
        if (type == SpecialEnemyType.Berserker) {
            if (attachedTo == head) {
                voice.QueueSpecialResponse("BERSERKER_HELMET1", Head.Expression.Angry);
            }
        } else if (type == SpecialEnemyType.Achilles) {
            // Counts removals for every Achilles armor piece, and the first four pick lines by
            // number, so the third removal queues "ACHILLES_ARMOR3".
            armorPiecesRemoved++;

            if (armorPiecesRemoved <= 4) {
                string line = "ACHILLES_ARMOR" + armorPiecesRemoved;
                voice.QueueSpecialResponse(line, Head.Expression.Shocked);
            }
        } else if (type == SpecialEnemyType.ShoulderLackey) {
            if (isCrabJockey) {
                voice.QueueSpecialResponse("CRABJOCKEY_HELMET", Head.Expression.Angry);
            }
        } else if (type == SpecialEnemyType.Mountain) {
            voice.QueueSpecialResponse("GOLIATH_HELMET", Head.Expression.Smile);
        }
    }

    public void NotifyHelmetRippedOff() {
        if (type == SpecialEnemyType.Berserker) {
            voice.QueueSpecialResponse("BERSERKER_HELMET2", Head.Expression.Shocked);
        }
    }

    public void NotifyMassiveShieldDamage() {
        if (type == SpecialEnemyType.Achilles) {
            voice.QueueSpecialResponse("ACHILLES_SHIELD1", Head.Expression.Angry);
        }
    }

    /// <summary>
    /// None of these counters is ever reset. lastParriedTime also feeds the ParryKill window in Die
    /// and the riposte check in Damage.
    /// </summary>
    int armorPiecesRemoved;
    int parriedCount = 0;
    float lastParriedTime = 0.0f;
    public void NotifyParried() {
        // Counts parries for every type. Fencer lines play at counts 1, 3, 5 and 7, and the
        // Achilles line plays only at count 3.
        parriedCount++;
        lastParriedTime = Time.time;
        if (type == SpecialEnemyType.Achilles) {
            if (parriedCount == 3) {
                voice.QueueSpecialResponse("ACHILLES_PARRY", Head.Expression.Angry);
            }
        } else if (type == SpecialEnemyType.Fencer) {
            if (parriedCount == 1) {
                voice.QueueSpecialResponse("FENCER_PARRY1");
            } else if (parriedCount == 3) {
                voice.QueueSpecialResponse("FENCER_PARRY2");
            }
            if (parriedCount == 5) {
                voice.QueueSpecialResponse("FENCER_PARRY3");
            }
            if (parriedCount == 7) {
                voice.QueueSpecialResponse("FENCER_PARRY4");
            }
        }
    }

    public void NotiftyThrown() {
        // Works only for a ShoulderLackey that has been dismounted before, because only Dismount
        // sets formelyMountedTo. Both the former mount and this enemy queue a line.
        if (type == SpecialEnemyType.ShoulderLackey && formelyMountedTo != null) {
            formelyMountedTo.voice.QueueSpecialResponse("GIANT_MITCHTHROWN");
            voice.QueueSpecialResponse("MITCH_THROWN");
        }
    }

    int riposteCount = 0;
    public void NotifyRipostied() {
        // Counts for every type, but only a Fencer speaks, and only on the first three.
        riposteCount++;
        if (type == SpecialEnemyType.Fencer) {
            if (riposteCount == 1) {
                voice.QueueSpecialResponse("FENCER_RIPOSTE1");
            } else if (riposteCount == 2) {
                voice.QueueSpecialResponse("FENCER_RIPOSTE2");
            } else if (riposteCount == 3) {
                voice.QueueSpecialResponse("FENCER_RIPOSTE3");
            }
        }
    }

    int limbsRippedCount;
    public void NotifyLimbRipped() {
        limbsRippedCount++;
        // The key is the count appended to a fixed prefix, so only the first three rips speak.
        if (type == SpecialEnemyType.ShoulderLackey && formelyMountedTo != null && limbsRippedCount <= 3) {
            voice.QueueSpecialResponse("MITCH_LIMBRIP" + limbsRippedCount);
        }
    }

    public void NotifyPlayerDamagedByMe() {
        if (type == SpecialEnemyType.Fencer) {
            voice.QueueSpecialResponse("FENCER_DAMAGE1");
        }
    }

    public void NotifyMountDied() {
        if (isCrabJockey) {
            voice.QueueSpecialResponse("CRABJOCKEY_CRABDIED");
        }
    }
    public void NotifyGrabbed() {
    }

    int friendlyFireCount = 0;
    public void NotifyLackeyFriendlyFire() {
        // Counts for every type, but only a Defender speaks, and only for the first two.
        friendlyFireCount++;
        if (type == SpecialEnemyType.Defender) {
            if (friendlyFireCount <= 2) {
                voice.QueueSpecialResponse("GENERAL_FRIENDLYFIRE1", Head.Expression.Shocked, true);
            }
        }
    }
    public void NotifyGotHitByFriendlyFire() {
        voice.QueueSpecialResponse("GENERAL_FRIENDLYFIRE2", Head.Expression.Angry, true);
    }


    #endregion

    public void Salute() {
        if (type == SpecialEnemyType.Berserker) {
            voice.Speak("BERSERKER_SALUTE");
        } else {
            voice.Speak("Salute");
        }
    }

    public void Stun(float time, bool dropWeapons = false) {
        // An enemy that responds to input never drops its weapons when stunned.
        if (AI.respondToInput) {
            dropWeapons = false;
        }
        // Only the call that starts a stun applies the effects. Calls made during a stun only
        // lengthen stunTime. A Giant's starting time is cut to 30 percent, so 3 seconds becomes
        // 0.9.
        if (stunTime <= 0 && time > 0) {
            if (type == SpecialEnemyType.Giant)
                time *= 0.3f;
            // Both sides of a mount are split up before the ragdoll goes limp.
            if (ShoulderLackey != null) {
                ShoulderLackey.Dismount();
            }
            if (MountedTo != null) {
                Dismount();
            }
            SetAllJointDampers(0.0f);
            AI.Stun();
            CrowdController.Laugh(0.1f);
            head.RelaxJaw();
            foreach (var mh in maintainHeights) {
                mh.Stun();
            }
            foreach (var upright in uprights) {
                upright.Stun();
            }
            if (leftArmMuscle != null) {
                leftArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Stunned);
            }
            if (rightArmMuscle != null) {
                rightArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Stunned);
            }
            if (spineMuscle != null) {
                spineMuscle.SetMuscleTension(IKMuscleChain.Tension.Stunned);
            }
            if (leftFoot != null) {
                leftFoot.collider.material = footNoFriction;
            }
            if (rightFoot != null) {
                rightFoot.collider.material = footNoFriction;
            }

            if (leftFist != null && rightFist != null) {
                leftFist.keepUpright = rightFist.keepUpright = false;
                if (dropWeapons) {
                    DropWeapons();
                }
            }

            // Every body gets low drag while stunned. UnStun puts back each limb's defaultDrag, or
            // 3 for a body without a SeverableLimb.
            foreach (var limb in GetComponentsInChildren<Rigidbody>()) {
                limb.drag = 0.1f;
            }


            SetAllLimbsGrabbable(true);
        }




        if (stunTime < time) {
            stunTime = time;
        }
    }

    internal void DropWeapons() {
        leftFist.GetComponent<GrabHand>().LetGo();
        rightFist.GetComponent<GrabHand>().LetGo();
    }

    private void SetAllLimbsGrabbable(bool isGrabbable) {
        foreach (var grabbable in grabbables) {
            if (grabbable != null) {
                // The condition groups as (dead && isGrabbable) || no limb || not severed. A
                // severed limb is therefore changed only when a dead body is being made grabbable.
                // A non-fist DamagerRigidbody is switched on together with grabbability, so a
                // grabbed limb can deal damage.
                if (dead && isGrabbable || grabbable.GetComponent<SeverableLimb>() == null || !grabbable.GetComponent<SeverableLimb>().IsSevered) {
                    grabbable.isCurrentlyGrabbale = isGrabbable;
                    if (grabbable.GetComponent<FisticuffFist>() == null && grabbable.GetComponent<DamagerRigidbody>() != null) {
                        grabbable.GetComponent<DamagerRigidbody>().enabled = grabbable.GetComponent<DamagerRigidbody>().isDamaging = isGrabbable;
                    }
                }
            }
        }
    }

    public void SetFootFriction(SeverableLimb foot, bool highFriction) {
        if (foot != null && !foot.IsSevered) {
            if (highFriction) {
                foot.collider.material = footHighFriction;
            } else {
                foot.collider.material = footNoFriction;
            }
        }
    }

    /// <summary>
    /// A body that has lost a leg, or is mounted, gets its dampers, friction, drag and arms back
    /// but no upright helpers, so it stays down.
    /// </summary>
    void UnStun() {                
        if (!hasLostLeg) {
            foreach (var mh in maintainHeights) {
                mh.UnStun();
            }
            foreach (var upright in uprights) {
                upright.UnStun();
            }
        } 
        






        SetAllJointDampers(jointDamper);

        leftFoot.collider.material = footHighFriction;
        rightFoot.collider.material = footHighFriction;
        head.EnableJaw();

        foreach (var limb in GetComponentsInChildren<Rigidbody>()) {
            if (limb.GetComponent<SeverableLimb>() != null) {
                limb.drag = limb.GetComponent<SeverableLimb>().defaultDrag;
            } else {
                limb.drag = 3;
            }
        }

        SetAllLimbsGrabbable(false);

        if (leftArmMuscle != null) {
            leftArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Idle);
        }
        if (rightArmMuscle != null) {
            rightArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Idle);
        }
        if (spineMuscle != null) {
            spineMuscle.SetMuscleTension(IKMuscleChain.Tension.Idle);
        }
        leftFist.keepUpright = rightFist.keepUpright = true;

        // Asks the AI to play its get-up on its next think.
        AI.getUpNextThink = true;
    }

    public void VomitBlood(bool burst = true) {
        if (!dead) {
            voice.VomitBlood(burst);
        } 
    }

    public bool IsSpeaking() {
        if (!dead) {
            return voice.IsSpeaking();
        } else {
            return false;

        }
    }

    public void Die(GameObject sender, DamageType damageType) {
        // Runs only once, guarded by dead. Mounts are split up, then style events and the death
        // line are sent, and only after that is dead set and every muscle and upright helper
        // turned off.
        if (!dead) {
            SetAllJointDampers(0.0f);
            VomitBlood(false);
            head.CloseEyes();

            if (MountedTo != null) {
                Dismount();
            }

            if (ShoulderLackey != null) {
                ShoulderLackey.Dismount();
            }

            // A kill within 2 seconds of the last parry also counts as a parry kill.
            if (Time.time - lastParriedTime < 2f) {
                GameController.NotifyStyleAction(StyleAction.ParryKill, head.transform.position);
            }

            if (Options.Instance.slowmoOnKill) {
                GameController.TimeBump();
            }

            // The kill is credited to the player's weapon if the player holds it or held it last.
            // A throw within the last 3 seconds adds a thrown-weapon event on top of the
            // weapon-type event.
            if (sender != null && sender.GetComponent<DamagerRigidbody>() != null && sender.GetComponent<DamagerRigidbody>().weaponBase != null
                && (sender.GetComponent<DamagerRigidbody>().weaponBase.wieldedByPlayer || sender.GetComponent<DamagerRigidbody>().weaponBase.lastWieldedBy == GameController.Player)) {
                if (Time.time - sender.GetComponent<DamagerRigidbody>().weaponBase.thrownTime < 3.0f)
                    GameController.NotifyStyleAction(StyleAction.ThrownWeaponKill, sender.GetComponent<DamagerRigidbody>().transform.position);
                if (sender.GetComponent<DamagerRigidbody>().weaponBase.type == WeaponType.Mace) {
                    GameController.NotifyStyleAction(StyleAction.MaceKill, head.transform.position);
                } else if (sender.GetComponent<DamagerRigidbody>().weaponBase.type == WeaponType.Morningstar) {
                    GameController.NotifyStyleAction(StyleAction.MorningStarKill, head.transform.position);
                } else if (sender.GetComponent<DamagerRigidbody>().weaponBase.type == WeaponType.Sword) {
                    GameController.NotifyStyleAction(StyleAction.SwordKill, head.transform.position);
                } else if (sender.GetComponent<DamagerRigidbody>().weaponBase.type == WeaponType.Warhammer) {
                    GameController.NotifyStyleAction(StyleAction.WarhammerKill, head.transform.position);
                } else if (sender.GetComponent<DamagerRigidbody>().weaponBase.type == WeaponType.Spear) {
                    GameController.NotifyStyleAction(StyleAction.SpearKill, head.transform.position);
                } else if (sender.GetComponent<DamagerRigidbody>().weaponBase.type == WeaponType.Axe) {
                    GameController.NotifyStyleAction(StyleAction.AxeKill, head.transform.position);
                } else if (sender.GetComponent<DamagerRigidbody>().weaponBase.type == WeaponType.ThrowingKnife) {
                    GameController.NotifyStyleAction(StyleAction.ThrowingKnifeKill, head.transform.position);
                } else if (sender.GetComponent<DamagerRigidbody>().weaponBase.type == WeaponType.SpikedRock) {
                    GameController.NotifyStyleAction(StyleAction.RockKill, head.transform.position);
                }

                sender.GetComponent<DamagerRigidbody>().weaponBase.NotifyEnemyKilled();
            } else { 
                // Without a player weapon, the source is checked in order: a severed limb, then
                // something with a Fist in its parents, then a Bleed damage type.
                if (sender != null && sender.GetComponent<SeverableLimb>() != null) {
                    GameController.NotifyStyleAction(StyleAction.LimbKill, head.transform.position);
                } else if (sender != null && sender.GetComponentInParent<Fist>() != null) {
                    GameController.NotifyStyleAction(StyleAction.PunchKill, head.transform.position);
                } else if (damageType == DamageType.Bleed) {
                    GameController.NotifyStyleAction(StyleAction.BleedOut, head.transform.position);
                } 
            } //different body parts have style
            // Called while dead is still false, since Speak ignores dead enemies.
            Speak("Death", true, Head.Expression.Neutral);

            GameController.NotifyStyleAction(StyleAction.KillEnemy, head.transform.position);
            GameController.RegisterEnemyDeath(this, lastDamagedBy);
            dead = true;
            deathTime = Time.time;
            CrowdController.Laugh(0.75f);
            leftFist.keepUpright = rightFist.keepUpright = false;
            leftFist.GetComponent<GrabHand>().LetGo();
            rightFist.GetComponent<GrabHand>().LetGo();
            foreach (IKMuscleChain muscle in GetComponentsInChildren<IKMuscleChain>()) {
                muscle.SetMuscleTension(IKMuscleChain.Tension.Stunned);
                muscle.SetState(IKMuscleChain.State.Inactive);
                muscle.enabled = false;
            }
            SetAllLimbsGrabbable(true);
            foreach (var mh in maintainHeights) {
                mh.Stun();
                mh.enabled = false;
            }
            foreach (var upright in uprights) {
                upright.Stun();
                upright.enabled = false;
            }

            // DespawnTracker is added once, at death.
            gameObject.AddComponent<DespawnTracker>();
        }
    }

    float deathTime;
    /// <summary>
    /// -1 while alive, otherwise the seconds since Die ran.
    /// </summary>
    public float TimeSinceDeath {
        get {
            if (!dead) {
                return -1;
            }
            return Time.time - deathTime;
        }
    }
    /// <summary>
    /// Falls back from head to pelvis to the world origin if those links are gone.
    /// </summary>
    public Vector3 position {
        get {
            if (head != null) {
                return head.transform.position;
            }
            if (pelvis != null) {
                return pelvis.transform.position;
            }
            return Vector3.zero;
        }
    }

    public Vector3 leftArmPos {
        get {
            if (leftFist != null)
                return leftFist.transform.position;
            else
                return this.position;
        }
    }

    public Vector3 rightArmPos {
        get {
            if (rightFist != null)
                return rightFist.transform.position;
            else
                return Vector3.zero;
        }
    }

    /// <summary>
    /// The type parameter hides the type field inside this method, so the special enemy type is
    /// read as this.type here.
    /// </summary>
    internal void Damage(float dmg, float dmgMod, GameObject sender, DamageType type, bool dontStun, AITargetable responsibleEntity) {

        if (float.IsNaN(dmg)) {
            print("damaged for nan");
            Debug.Break();
        }

        bool isLimbKill = false;
        // A hit from one of this enemy's own limbs does 1.5 times the damage, so 10 becomes 15,
        // and is marked for the own-limb style event.
        if (sender != null && sender.GetComponent<SeverableLimb>() != null && sender.GetComponent<SeverableLimb>().owner == this) {
            isLimbKill = true;
            dmg *= 1.5f;
        }
        if (responsibleEntity != null) {
            lastDamagedBy = responsibleEntity;
        }
        if (type != DamageType.Bleed) {
            if (!dead && AI.state == EnemyAI.State.Waiting && GameController.GamePausedByGong && dmg > 5.0f) {
                GameController.PlayerHitWhilePause();
            } else if (!dead && AI.state == EnemyAI.State.Saluting && GameController.GameState == GameController.State.Tutorial && Time.timeSinceLevelLoad > 3.0f) {
                GameController.PlayerHitDuringSalute();
            }
            lastNonBleedDamageTime = Time.time;
        }
        // Only health uses dmg * dmgMod. The stun, daze and death thresholds read the raw dmg. For
        // example, dmg 20 with dmgMod 0.1 takes only 2 health, but it still stuns, for 0.5 seconds
        // because dmgMod is at most 0.2.
        health -= dmg * dmgMod;
        if (!dead && dmg > 7.5f && sender != null && sender.GetComponent<DamagerRigidbody>() != null) {
            if (sender.GetComponent<DamagerRigidbody>().isPlayerFist || (sender.GetComponent<DamagerRigidbody>().weaponBase != null && sender.GetComponent<DamagerRigidbody>().weaponBase.wieldedByPlayer)) {
                GameController.NotifyPlayerDealtDamage();
            }
        }


        if (dmg > 3.0f) {
            foreach (var upright in uprights) {
                upright.Weaken();
            }
        }        
        // Fist hits never cause a whole-body stun, but they can still daze the arms through the
        // else branch.
        if (dmg > stunDamageThreshold && !dontStun && type != DamageType.Fist) {
            if (dmgMod > 0.2f) {
                Stun(3.0f);
            } else {
                Stun(0.5f);
            }
        } else if (dmg > dazeDamageThreshold && !dontStun) {
            StunArms(2.0f);
        }
        // An arrow from an ally with the same leader makes the leader speak. An arrow from this
        // Defender's own lackey makes the Defender speak.
        if (type == DamageType.Arrow && responsibleEntity != null) {
            Enemy friendly = responsibleEntity as Enemy;
            if (friendly != null) {
                if (AI.isLackeyFor != null && AI.isLackeyFor == friendly.AI.isLackeyFor) {
                    AI.isLackeyFor.NotifyLackeyFriendlyFire();
                } else if (this.type == SpecialEnemyType.Defender && friendly.AI.isLackeyFor == this) {
                    NotifyGotHitByFriendlyFire();
                }
            }
        }

        // Death needs health below zero and also a hit above 10, or a Fist or Bleed hit. For
        // example, at health 2 a blunt 5-damage hit leaves -3 and the enemy lives.
        if (health < 0 && (dmg > 10.0f || type == DamageType.Fist || type == DamageType.Bleed)) {
            if (!dead) {
                if (isLimbKill) {
                    GameController.NotifyStyleAction(StyleAction.BeatADudeToDeathWithHisOwnLimb, head.transform.position);
                }
            }
            Die(sender, type);
        } else if (dmg > dazeDamageThreshold) {
            AI.InterruptAttack();
            Speak("Pain", true, Head.Expression.Shocked);

            if (head != null) {
                Debug.Log("Damaged for " + dmg);
                if (head.leftEye != null) {
                    head.leftEye.Enlarge(dmg / 25);
                }
                if (head.rightEye != null) {
                    head.rightEye.Enlarge(dmg / 25);
                }
            }
        }
        // A player hit within 2 seconds of this enemy's last parry counts as a riposte.
        if (responsibleEntity != null && responsibleEntity.IsPlayer() && Time.time - lastParriedTime < 2f) {
            NotifyRipostied();

        }

        if (type == DamageType.Bite && this.type == SpecialEnemyType.BadgerMancer) {
            if (UnityEngine.Random.value < 0.35f) {
                voice.QueueSpecialResponse("BADGERMANCER_BITE", Head.Expression.Neutral);
            }
        }
    }


    public float balanceThreshhold;
    public float balanceToppleThreshold;
    /// <summary>
    /// A missing foot or a grabbed limb counts as balanced. The test uses the unscaled topple
    /// threshold, while CheckBalance multiplies it by scale and also stuns.
    /// </summary>
    public bool HasBalance {
        get {
            if (leftFoot.IsSevered || rightFoot.IsSevered || AreAnyLimbsGrabbed()) {
                return true;
            }
            if (GetBalanceFactor() > balanceToppleThreshold) {
                return false;
            }
            return true;

        }
    }

    public bool CheckBalance() {
        if (leftFoot.IsSevered || rightFoot.IsSevered || AreAnyLimbsGrabbed()) {
            return true;
        }
        // Losing balance here stuns for 1 second. With scale 2 the body can lean twice as far
        // before that happens.
        if (GetBalanceFactor() > balanceToppleThreshold * scale) {
            Stun(1.0f);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Works on the ground plane only. The result is the distance from the midpoint of the feet to
    /// the waist, plus 0.1 times the chest speed in the direction away from the feet. For example,
    /// 0.3 of lean while moving outward at 2 gives 0.5, halved to 0.25 for a controlled AI.
    /// </summary>
    public float GetBalanceFactor() {
        if (AreAnyLimbsGrabbed()) {
            return 0.0f;
        }
        var feetCenter = (leftFoot.transform.position + rightFoot.transform.position) / 2;
        var waist = lowerChest.transform.position;

        feetCenter.y = waist.y = 0;
        var chestVel = chest.rigidbody.velocity;
        chestVel.y = 0;
        var factor = (chest.transform.position - feetCenter);
        factor.y = 0;
        factor.Normalize();
        float balanceFactor = Vector3.Distance(feetCenter, waist) + (Vector3.Dot(chestVel, factor)) * 0.1f;
        if (AI.respondToInput && AI.controlledBy != null) {
            return balanceFactor * 0.5f;
        } else {
            return balanceFactor;
        }
    }

    Joint mountJoint;
    public Crab MountedToCrab;
    bool isCrabJockey = false;
    /// <summary>
    /// Marking the feet severed makes balance and hasLostLeg treat the rider as legless. Unlike
    /// MountCrab, the foot colliders are left on.
    /// </summary>
    public void MountShoulder(Enemy mount, ShoulderSeatArmorPiece seat) {
        leftFoot.IsSevered = true;
        rightFoot.IsSevered = true;
        mountJoint = pelvis.gameObject.AddComponent<FixedJoint>();
        mountJoint.connectedBody = seat.GetComponent<Rigidbody>();
        //massScale makes it a lot easier for me to port the final ik system over
        mountJoint.massScale = 0.35f;
        MountedTo = mount;
        mount.ShoulderLackey = this;
        seat.mount = this;
    }

    /// <summary>
    /// Turns off the foot colliders and ties the pelvis to the seat with a FixedJoint. The crab
    /// keeps a back link as jockey and adds reins.
    /// </summary>
    public void MountCrab(Crab mount, ShoulderSeatArmorPiece seat) {
        leftFoot.IsSevered = true;
        rightFoot.IsSevered = true;
        leftFoot.collider.enabled = false;
        rightFoot.collider.enabled = false;
        isCrabJockey = true;
        mountJoint = pelvis.gameObject.AddComponent<FixedJoint>();
        mountJoint.connectedBody = seat.GetComponent<Rigidbody>();
        MountedToCrab = mount;
        mount.jockey = this;
        seat.mount = this;
        mount.AddReins();
    }

    public void Dismount() {
        // Does nothing unless a mount joint exists. Masses are doubled, which reverses the halving
        // a ShoulderLackey gets in setup.
        if (mountJoint != null) {
            Destroy(mountJoint);
            leftFoot.IsSevered = false;
            rightFoot.IsSevered = false;
            leftFoot.collider.enabled = true;
            rightFoot.collider.enabled = true;
            foreach (var rb in GetComponentsInChildren<Rigidbody>()) {
                rb.mass *= 2.0f;
            }
                   
            head.rigidbody.useGravity = true;
            chest.rigidbody.useGravity = true;
            lowerChest.rigidbody.useGravity = true;
            pelvis.rigidbody.useGravity = true;
                       
            leftLegMuscle.enabled = true;
            rightLegMuscle.enabled = true;
            // MountedTo is cleared before the closing Stun call, so that Stun does not call back
            // into Dismount.
            if (MountedTo != null) {
                formelyMountedTo = MountedTo;
                MountedTo.ShoulderLackey = null;
                MountedTo = null;
            }
            if (MountedToCrab != null) {
                // A rein is removed only for a fist that is still attached.
                if (!leftFist.IsSevered)
                    MountedToCrab.RemoveLeftRein();
                if (!rightFist.IsSevered)
                    MountedToCrab.RemoveRightRein();
                MountedToCrab.jockey = null;
                MountedToCrab = null;
            }

            Stun(0.5f);
        }
    }

    public bool IsDead {
        get {
            return dead;
        }
    }
    /// <summary>
    /// Enemies always answer false for AITargetable.IsPlayer, which Damage uses to detect ripostes
    /// by the player.
    /// </summary>
    public bool IsPlayer() {
        return false;
    }

    public bool HasRightArm() {
        return rightFist != null && !rightFist.IsSevered;
    }

    public bool HasLeftArm() {
        return leftFist != null && !leftFist.IsSevered;
    }
}

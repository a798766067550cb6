/*
 * Drives one enemy fighter's combat behaviour, either on its own or from a gamepad, by choosing
 * and starting CharacterActionClip animations. FixedUpdate measures the ground-plane distance to
 * the current target, can cut a step short once the enemy is in striking reach, and calls Think
 * whenever no primary clip is busy. Think then picks a step, attack, dodge, balance recovery,
 * crawl or idle clip from the state, limb loss and balance. When respondToInput is set, Update
 * reads the controller through CheckInput, buffers the chosen clip for DoInputClip and plays a
 * secondary locomotion clip alongside the primary one. Berserkers attack from their own coroutine
 * instead. currentClip, lastClip, secondaryClip and lastAttackFinishTime are shared by all these
 * paths, and the main loop starts clips through StartClip and interrupts them through
 * StopCurrentClip.
 */
using UnityEngine;
using System.Collections;
using LansaTor;
using System.Collections.Generic;

public class EnemyAI : MonoBehaviour {

    /// <summary>
    /// Think branches on this state. Idle turns to face the target and then idles, and Saluting
    /// plays the salute. MoveToPoint walks until within a few units of moveTarget and then becomes
    /// Waiting, or Fighting when player-controlled. Waiting otherwise fights like Fighting but
    /// keeps the larger preferred gap of 70.
    /// </summary>
    public enum State
    {
        Idle, Saluting, Fighting, Waiting, MoveToPoint
    }

    /// <summary>
    /// Lackeys gathered by a Defender; Think prunes dead or destroyed entries and hands each
    /// survivor this AI's target.
    /// </summary>
    List<Enemy> lackeys = new List<Enemy>();

    /// <summary>
    /// Links the new lackey back to this enemy's Enemy through its isLackeyFor field before
    /// tracking it.
    /// </summary>
    public void AddLackey(Enemy newLackey)
    {
        newLackey.AI.isLackeyFor = guy;
        lackeys.Add(newLackey);
    }

    /// <summary>
    /// Only a Defender with both legs can dodge; Think checks this before rolling for a dodge.
    /// </summary>
    public bool CanDodge
    {
        get
        {
            return guy.type == SpecialEnemyType.Defender && !guy.hasLostLeg;
        }
    }

    /// <summary>
    /// Called from outside this class when an attack ends; IsAttackOnCooldown measures from this
    /// time. Think also stamps the same field when it starts an attack or a dodge.
    /// </summary>
    public void AttackFinished()
    {
        lastAttackFinishTime = Time.time;
    }

    /// <summary>
    /// True for attackCooldown divided by speedMod seconds after lastAttackFinishTime. A cooldown
    /// of 3 with speedMod 1.5 lasts 2 seconds, so faster enemies recover sooner. While true, Think
    /// keeps stepping instead of attacking, and defaultDistanceFromOpponent can rise to 50.
    /// </summary>
    bool IsAttackOnCooldown
    {
        get
        {
            return Time.time - lastAttackFinishTime < attackCooldown / guy.speedMod;
        }
    }

    /// <summary>
    /// Desired movement direction. It comes from the left stick in CheckInput, or from a sideways
    /// vector Think sets just before a dodge. A zero vector selects idle over stepping on the
    /// secondary layer.
    /// </summary>
    public Vector3 inputMoveTarget;
    /// <summary>
    /// Right-stick direction; a magnitude above 0.5 switches input to the player-controlled clip.
    /// </summary>
    public Vector3 inputBodyTarget;

    /// <summary>
    /// Right trigger minus left trigger, so it is positive when the right trigger is pressed
    /// harder.
    /// </summary>
    public float inputLeanDirection;
    /// <summary>
    /// Gamepad player steering this enemy; when null, CheckInput falls back to number keys.
    /// </summary>
    public GamepadPlayer controlledBy;
    /// <summary>
    /// The Enemy on the same GameObject, assigned in Start; the members that read it need Start to
    /// have run first.
    /// </summary>
    public Enemy guy;

    /// <summary>
    /// Leader this enemy serves as a lackey, set by the leader's AddLackey.
    /// </summary>
    public Enemy isLackeyFor;
    public float attackCooldown;
    /// <summary>
    /// Time of the last finished or started attack. It starts at zero, so the cooldown can already
    /// be running at scene start.
    /// </summary>
    float lastAttackFinishTime;
    
    public Vector3 moveTargetOffset
    {
        get;set;
    }
    /// <summary>
    /// Starts in Fighting. Stun drops MoveToPoint back to Fighting, and FixedUpdate forces Fighting
    /// whenever a non-player enemy reaches striking distance mid-step.
    /// </summary>
    public State state = State.Fighting;
    /// <summary>
    /// What the enemy fights or turns towards. FixedUpdate fills it with the player in combat
    /// scenes or with the main camera's FakeTarget elsewhere, and Think, IsFacingTarget and the
    /// crosshair all read it.
    /// </summary>
    public AITargetable target;
    /// <summary>
    /// lastTarget and lastTargetDistance let Think estimate how fast the target closes in between
    /// two thinks on the same target.
    /// </summary>
    AITargetable lastTarget;
    float lastTargetDistance;
    /// <summary>
    /// Dodge triggers: the target closes faster than 20 units per second (a distance change below
    /// -20), and the predicted distance is under 40.
    /// </summary>
    float targetSpeedDodgeThreshold = -20;
    float targetRangeDodgeThreshhold = 40;
    /// <summary>
    /// Seconds of highlight flashing and rumble after this enemy comes under control; Update counts
    /// it down only once.
    /// </summary>
    float selectionHighlightFlashTimer = 2;
    /// <summary>
    /// Destination for MoveToPoint; arrival is judged by its horizontal distance to the chest.
    /// </summary>
    public Transform moveTarget;
    public bool hasWarned;


    public GameObject selectedHighlight;
    public GameObject crosshair;
    public bool drawTarget;
    public bool respondToInput;
    public ActionClipHolder clipHolder;

    /// <summary>
    /// Counter whose parity alternates the leg, foot or arm for consecutive steps, balance steps
    /// and crawls; all of those paths share it.
    /// </summary>
    int walkClipCount;

    /// <summary>
    /// Primary action clip being played; FixedUpdate clears it and calls Think as soon as it is no
    /// longer busy.
    /// </summary>
    public CharacterActionClip currentClip;
    /// <summary>
    /// Previous clip. GetAttackClip uses it to avoid repeating a swing, and Think uses it to allow
    /// a sweep only right after a step.
    /// </summary>
    public CharacterActionClip lastClip;
    /// <summary>
    /// Locomotion clip played alongside the primary one while the enemy is player-controlled.
    /// </summary>
    public CharacterActionClip secondaryClip;
    /// <summary>
    /// Clip chosen by a button press. It is kept for 0.4 seconds so DoInputClip can start it once
    /// the current clip ends, and inputSetTime stays -1 until the first press.
    /// </summary>
    CharacterActionClip nextInputClip;
    public bool instantlyRespondToInput;
    float inputSetTime = -1;

    float punchDelay;
    public float distanceFromOpponent;
    /// <summary>
    /// Starting at -10 means a Fighting archer can fire at its first chance, because the 5-second
    /// gap is already met.
    /// </summary>
    float lastBowShootTime = -10;
    /// <summary>
    /// Preferred gap to the target, and Think steps closer while the predicted distance exceeds it.
    /// The first matching case wins, so a Defender with a bow gets 70, not 90. The result is scaled
    /// by HalfScale, so 16 at HalfScale 1.5 becomes 24.
    /// </summary>
    public float defaultDistanceFromOpponent
    {
        get
        {
            float returnVal = 16;
            if (state == State.Waiting ||  guy.rightFist.WieldedWeaponType == WeaponType.Bow)
            {
                returnVal = 70;
            }
            else if (guy.type == SpecialEnemyType.Defender)
            {
                returnVal = 90;
            }
            else if (guy.type == SpecialEnemyType.BadgerMancer)
            {
                returnVal = 40;
            }
            else if (IsAttackOnCooldown)
            {
                returnVal = 50;
            }
            else if (!guy.rightFist.IsSevered && guy.rightFist.isWieldingWeapon)
            {
                returnVal = 24;
            }

            return returnVal *  guy.HalfScale;
        }
    }

    /// <summary>
    /// Reach within which Think attacks. A crab-mounted enemy returns 50 at once, skipping the
    /// Mountain bonus and HalfScale. Otherwise an intact, armed right fist sets the base by weapon,
    /// a Mountain adds 10, and HalfScale scales the total: a Mountain with a warhammer at HalfScale
    /// 1 gets (35 + 10) × 1 = 45.
    /// </summary>
    public float attackRange
    {
        get
        {
            float returnVal = 18f;
            if (guy.MountedToCrab != null)
            {
                return 50;
            }
            if (!guy.rightFist.IsSevered && guy.rightFist.isWieldingWeapon)
            {
                if (guy.rightFist.WieldedWeaponType == WeaponType.Warhammer)
                {
                    returnVal = 35;
                }
                else if (guy.rightFist.WieldedWeaponType == WeaponType.GiantFlail)
                {
                    returnVal = 50;
                }
                else if (guy.rightFist.WieldedWeaponType == WeaponType.Bow)
                {
                    returnVal = 200;
                }
                else
                {
                    returnVal = 27.5f;
                }
            }
            if (guy.type == SpecialEnemyType.Mountain)
            {
                returnVal += 10;
            }

            return returnVal * guy.HalfScale;
        }
    }
    /// <summary>
    /// Time of the previous Think; it is the divisor for the target velocity estimate.
    /// </summary>
    float lastThinkTime;

    /// <summary>
    /// Cancels the running primary clip and plays a balance step in its place.
    /// </summary>
    internal void InterruptAttack()
    {
        StopCurrentClip();
        StartClip(clipHolder.balanceStepClip);
    }

	// Use this for initialization
	void Start () {
        // Read first, because every following check uses guy.
        guy = GetComponent<Enemy>();
        // Random value from 0 to 6.
        punchDelay = Random.value * 6;

        // Berserkers attack only through this coroutine; Think never asks them for attack clips.
        if (guy.type == SpecialEnemyType.Berserker)
        {
            StartCoroutine(BerserkerSecondaryAttacksCoroutine());
        }

        if (guy.rightFist.WieldedWeaponType == WeaponType.Gladius)
        {
            // Speeds up the right-arm punch clip held by clipHolder for gladius wielders.
            clipHolder.rightArmPunch.speed = 1.25f;
        }
	}

    /// <summary>
    /// Loops until death, alternating a left-hand and a right-hand quick attack; it waits one frame
    /// before the first one.
    /// </summary>
    IEnumerator BerserkerSecondaryAttacksCoroutine()
    {
        yield return null;
        bool haveDoneWeaponRemovalResponse = false;
        bool haveDoneHumiliatedResponse = false;
        while (!guy.dead)
        {

            if (!guy.IsStunned && !guy.IsDazed)
            {
                clipHolder.leftHandQuickAttack.StartClip();
            }
            // While the left attack runs, the right arm's muscle target is pinned each frame to
            // the right fist's weapon target. A stun or daze ends the clip early.
            while (clipHolder.leftHandQuickAttack.IsBusy)
            {
                yield return null;
                guy.rightArmMuscle.targetTransform.position = guy.rightFist.weaponTargetTransForm.position;
                if (guy.IsStunned || guy.IsDazed)
                {
                    clipHolder.leftHandQuickAttack.FinishClip();
                }
            }
            if (!guy.IsStunned && !guy.IsDazed)
            {
                clipHolder.rightHandQuickAttack.StartClip();
            }
            while (clipHolder.rightHandQuickAttack.IsBusy)
            {
                yield return null;
                // Mirror of the loop above: the left arm is pinned while the right attack runs.
                guy.leftArmMuscle.targetTransform.position = guy.leftFist.weaponTargetTransForm.position;
                if (guy.IsStunned || guy.IsDazed)
                {
                    clipHolder.rightHandQuickAttack.FinishClip();
                }
            }

            // Each of the two lines below is spoken at most once per berserker, and only while the
            // player holds nunchucks in both hands. If this enemy's head has no armour piece, the
            // second line plays and both flags are set, so checking stops. Otherwise the first
            // line plays once and the check keeps running for the second.
            if (!haveDoneWeaponRemovalResponse || !haveDoneHumiliatedResponse)
            {
                if (GameController.Player != null)
                {
                    Controller leftControl = GameController.Player.handLeft;
                    Controller rightControl = GameController.Player.handRight;
                    if (leftControl != null && rightControl != null && leftControl.fist.grabHand.GrabbedObject != null
                        && leftControl.fist.grabHand.GrabbedObject.GetHeldWeaponType() == WeaponType.Nunchucks
                        && rightControl.fist.grabHand.GrabbedObject != null
                        && rightControl.fist.grabHand.GrabbedObject.GetHeldWeaponType() == WeaponType.Nunchucks)
                    {
                        if (guy.head.armorPiece == null)
                        {
                            haveDoneHumiliatedResponse = haveDoneWeaponRemovalResponse = true;
                            guy.voice.QueueSpecialResponse("BERSERKER_WEAPON2", Head.Expression.Shocked);
                        }
                        else if (!haveDoneWeaponRemovalResponse)
                        {
                            haveDoneWeaponRemovalResponse = true;
                            guy.voice.QueueSpecialResponse("BERSERKER_WEAPON1", Head.Expression.Shocked);
                        }
                    }

                }
            }
            // Without this yield the loop would spin within one frame while stunned, since then
            // neither attack starts and neither inner loop yields.
            yield return null;
        }
    }

	/// <summary>
	/// Runs each physics step: it ensures there is a target, refreshes distanceFromOpponent and
	/// asks Think for a new clip when the primary one is done.
	/// </summary>
	void FixedUpdate () {
        // A combat scene defaults to the player; other scenes use a FakeTarget on the main camera.
        if(target == null && GameController.IsInCombatScene)
        {
            target = GameController.Player;
        }
        if (target == null && !GameController.IsInCombatScene)
        {
            target = Camera.main.GetComponent<FakeTarget>();
        }
        if (target != null && !guy.dead)
        {
            // Distance is measured on the ground plane, from the chest to the target.
            Vector3 fakeForward = guy.chest.transform.position - target.position;
            fakeForward.y = 0;
            distanceFromOpponent = fakeForward.magnitude;
            fakeForward.Normalize();
            // A non-player, non-Berserker enemy that is mid-step, facing the target and off
            // cooldown stops stepping once closer than the smaller of attackRange and the
            // preferred gap. For example, attackRange 27.5 and a preferred gap of 24 give a cutoff
            // of 24. Unless Idle, its state becomes Fighting, but bow users keep stepping.
            if(!respondToInput && guy.type != SpecialEnemyType.Berserker && distanceFromOpponent < Mathf.Min(attackRange, defaultDistanceFromOpponent) && currentClip == clipHolder.takeStepClip
                && IsFacingTarget() && !IsAttackOnCooldown)
            {
                if (state != State.Idle)
                {
                    state = State.Fighting;
                    if (guy.rightFist != null)
                    {
                        if (guy.rightFist.WieldedWeaponType != WeaponType.Bow)
                        {
                            StopCurrentClip();
                        }
                    }
                }
            }
            // A cleared or finished clip leads straight into Think in the same step, so a step cut
            // short above is replaced at once.
            if (currentClip == null || !currentClip.IsBusy)
            {
                currentClip = null;
                Think();
            }
        }
	}

    /// <summary>
    /// The renderer is looked up once, including inactive children, because Update toggles the
    /// highlight object on and off.
    /// </summary>
    Renderer SelectionHighlightRenderer
    {
        get
        {
            if(_selectionHighlightRenderer == null)
            {
                _selectionHighlightRenderer = selectedHighlight.GetComponentInChildren<Renderer>(true);
            }
            return _selectionHighlightRenderer;
        }
    }
    Renderer _selectionHighlightRenderer;

	// Update is called once per frame
	void Update () {
        if (drawTarget)
        {
            if (target != null)
            {
                Debug.DrawLine(guy.chest.transform.position, target.position, Color.red);
            }
        }
        // Input and the selection flash only run for a living, player-controlled enemy, and input
        // also needs Fighting.
        if (respondToInput && !guy.dead)
        {
            if (state == State.Fighting)
            {
                CheckInput();
            }
            if (controlledBy != null)
            {
                // The countdown starts at 2 seconds. Whenever the remaining time modulo 0.4 is
                // under 0.2, the highlight shows and the pad rumbles at 0.35; otherwise both turn
                // off, giving five on/off cycles. Once the timer passes zero, the rumble is cut,
                // the highlight stays on, and later frames skip this block.
                if (selectionHighlightFlashTimer > 0)
                {
                    selectionHighlightFlashTimer -= Time.deltaTime;
                    if (selectionHighlightFlashTimer % .4f < .2f)
                    {
                        SelectionHighlightRenderer.enabled = true;
                        LansaTor.InputReader.RumbleController(controlledBy.inputDevice, .35f);
                    }
                    else
                    {
                        SelectionHighlightRenderer.enabled = false;
                        LansaTor.InputReader.RumbleController(controlledBy.inputDevice, 0);
                    }
                    if (selectionHighlightFlashTimer < 0)
                    {
                        LansaTor.InputReader.RumbleController(controlledBy.inputDevice, 0);
                        SelectionHighlightRenderer.enabled = true;
                    }
                    // Tints the highlight and crosshair in the controlling player's colour, but
                    // only while the flash is running.
                    SelectionHighlightRenderer.material.color = controlledBy.color;
                    crosshair.GetComponentInChildren<Renderer>(true).material.color = controlledBy.color;
                }
            }
        }
        // Death turns off player control.
        if (guy.dead)
        {
            respondToInput = false;
        }
        if (selectedHighlight != null)
        {
            selectedHighlight.SetActive(respondToInput);
            if (respondToInput)
            {
                // Places the highlight one third of the way from the pelvis towards guy.position
                // (a 1:2 weighted average) at a fixed height. It eases there at 2.5 × deltaTime
                // per frame and is kept upright in world space.
                Vector3 destPos = (guy.position + guy.pelvis.transform.position * 2) / 3;
                destPos.y = 1.25f;
                selectedHighlight.transform.position = Vector3.Lerp(selectedHighlight.transform.position, destPos, Time.deltaTime * 2.5f);
                selectedHighlight.transform.rotation = Quaternion.identity;
            }
        }
        // The crosshair shows only for a player-controlled enemy that has a target.
        crosshair.gameObject.SetActive(respondToInput && target != null);
	}

    /// <summary>
    /// A MoveToPoint walk falls back to Fighting, and then the current clip ends. The next Think
    /// returns before choosing a clip while the enemy is stunned.
    /// </summary>
    public void Stun()
    {
        if (state == State.MoveToPoint)
        {
            state = State.Fighting;
        }
        StopCurrentClip();
    }

    /// <summary>
    /// Records the primary clip in lastClip, finishes it only if it is busy, and can also end the
    /// secondary locomotion clip. Afterwards currentClip is null, which FixedUpdate reads as a
    /// request to Think.
    /// </summary>
    void StopCurrentClip(bool includeSecondary = false)
    {
        lastClip = currentClip;
        if (currentClip != null)
        {
            if (currentClip.IsBusy)
            {
                currentClip.FinishClip();
            }
        }
        if (includeSecondary)
        {
            if(secondaryClip != null)
            {
                secondaryClip.FinishClip();
            }
            secondaryClip = null;
        }
        currentClip = null;
    }

    /// <summary>
    /// Set from outside. The next Think that finds no limb grabbed plays the get-up clip and clears
    /// the flag; Berserkers read it only while they have both legs.
    /// </summary>
    public bool getUpNextThink;

    /// <summary>
    /// Chooses and starts the next primary clip. It expects target to be non-null, which
    /// FixedUpdate guarantees before calling. Mount syncing, the BadgerMancer and Defender extras
    /// and the velocity estimate run even when stunned; only the clip choice is skipped.
    /// </summary>
    void Think()
    {
        Vector3 fakeForward = guy.chest.transform.position - target.position;
        fakeForward.y = 0;
        distanceFromOpponent = fakeForward.magnitude;
        // A rider copies target and state from what it is mounted to.
        if (guy.MountedTo != null)
        {
            target = guy.MountedTo.AI.target;
            state = guy.MountedTo.AI.state;
        }
        if (guy.type == SpecialEnemyType.BadgerMancer)
        {
            // A BadgerMancer lets go of anything whose BadgerBody owner still has its head
            // attached.
            if (!guy.rightFist.IsSevered && guy.rightFist.grabHand.GrabbedObject != null && guy.rightFist.grabHand.GrabbedObject.GetComponent<BadgerBody>().owner.head.attached)
            {
                guy.rightFist.grabHand.LetGo();
            }
            if (!guy.leftFist.IsSevered && guy.leftFist.grabHand.GrabbedObject != null && guy.leftFist.grabHand.GrabbedObject.GetComponent<BadgerBody>().owner.head.attached)
            {
                guy.leftFist.grabHand.LetGo();
            }
            // A BadgerMancer that is silent, has both hands empty or severed, and has taken no
            // non-bleed damage for 5 seconds insults the target on a 20% chance per Think. The
            // crowd then laughs 1 to 2 seconds later.
            if (!guy.voice.IsSpeaking() && Time.time - guy.lastNonBleedDamageTime > 5)
            {
                if (guy.rightFist.IsSevered || guy.rightFist.grabHand.GrabbedObject == null)
                {
                    if (guy.leftFist.IsSevered || guy.leftFist.grabHand.GrabbedObject == null)
                    {
                        if (Random.value < .2f)
                        {
                            guy.voice.Speak("BADGERMANCER_INSULT", false, Head.Expression.Smile);
                            CrowdController.LaughDelayed(Random.Range(1, 2f));
                        }
                    }
                }
            }
        }
        if (guy.type == SpecialEnemyType.Defender && state == State.Fighting)
        {
            // The loop walks backwards so RemoveAt does not skip the entry after a removed one.
            // Survivors receive this Defender's target, and fewer than two survivors asks
            // GameController for another lackey.
            for (int i = lackeys.Count - 1; i >= 0; i--)
            {
                if (lackeys[i] == null || lackeys[i].dead)
                {
                    lackeys.RemoveAt(i);
                }
                else
                {
                    lackeys[i].AI.target = target;
                }
            }
            if (lackeys.Count < 2)
            {
                GameController.RequestLackey(this);
            }
        }
        float targetVel = 0;
        // targetVel is the change in head-to-target distance per second since the previous Think
        // on the same target, so a negative value means the target is closing in. A new target
        // only records its distance and leaves the velocity at zero. The time check avoids
        // dividing by zero.
        if (target != null)
        {
            if (target == lastTarget && Time.time - lastThinkTime > 0)
            {
                float thisDistance = Vector3.Distance(guy.head.transform.position, target.position);
                float relativeDistance = thisDistance - lastTargetDistance;
                targetVel = (relativeDistance / (Time.time - lastThinkTime));

                lastTargetDistance = thisDistance;
            }
            else
            {
                float thisDistance = Vector3.Distance(guy.head.transform.position, target.position);

                lastTargetDistance = thisDistance;
            }
        }
        lastTarget = target;
        lastThinkTime = Time.time;
        // Predicts the distance half a second ahead: 30 units away while closing at -20 per second
        // gives 30 + (-20 × 0.5) = 20.
        float distToTarget = distanceFromOpponent + targetVel * .5f;
        if (guy.IsStunned)
        {
            return;
        }
        // Berserkers only walk or get up here. A one-legged Berserker starts nothing, so Think
        // runs again on the next physics step.
        if (guy.type == SpecialEnemyType.Berserker)
        {
            if (!guy.hasLostLeg)
            {
                if (state == State.MoveToPoint)
                {
                    // Arrival within 7.5 horizontal units ends MoveToPoint: player-controlled
                    // enemies resume Fighting and the others wait.
                    Vector3 a = guy.chest.transform.position;
                    a.y = 0;
                    Vector3 b = moveTarget.position;
                    b.y = 0;
                    if (Vector3.Distance(a, b) < 7.5f)
                    {
                        if (respondToInput)
                        {
                            state = State.Fighting;
                        }
                        else
                        {
                            state = State.Waiting;
                        }
                    }
                }
                if (getUpNextThink && !guy.AreAnyLimbsGrabbed())
                {
                    getUpNextThink = false;
                    StartClip(clipHolder.getUpClip);
                }
                else
                {
                    walkClipCount++;
                    if (walkClipCount % 2 == 0)
                    {
                        clipHolder.takeStepClip.leftLeg = true;
                    }
                    else
                    {
                        clipHolder.takeStepClip.leftLeg = false;
                    }
                    StartClip(clipHolder.takeStepClip);
                }       
            }
        }
        else
        {
            // An Idle enemy turns by stepping until it faces the target, then idles.
            if (state == State.Idle)
            {
                if (!IsFacingTarget())
                {
                    TakeAStep();
                }
                else
                {
                    StartClip(clipHolder.idleClip);
                }
            }
            else if (state == State.Saluting)
            {
                StartClip(clipHolder.saluteClip);
            }
            else if (guy.type == SpecialEnemyType.ShoulderLackey && guy.MountedTo != null)
            {
                // A ShoulderLackey riding something never walks: it attacks off cooldown and idles
                // otherwise.
                if (!IsAttackOnCooldown)
                {
                    StartClip(GetAttackClip());
                }
                else
                {
                    StartClip(clipHolder.idleClip);
                }
            }
            else if (guy.hasLostLeg)
            {
                // Without a leg, the enemy attacks when in reach and off cooldown, or plays the
                // buffered input when player-controlled. Otherwise it crawls, or a crab-mounted
                // one idles.
                if (distanceFromOpponent < attackRange && !IsAttackOnCooldown)
                {
                    if (respondToInput)
                    {
                        DoInputClip();
                    }
                    else
                    {
                        StartClip(GetAttackClip());
                    }
                }
                else
                {
                    if (respondToInput)
                    {
                        DoInputClip();
                    }
                    else
                    {
                        if (guy.MountedToCrab == null)
                        {
                            // A positive dot of the chest's forward with world up means the chest
                            // faces skywards, and then the roll-over clip plays. Otherwise
                            // crawling alternates arms by walkClipCount parity.
                            if (Vector3.Dot(guy.chest.transform.forward, Vector3.up) > 0)
                            {
                                StartClip(clipHolder.rollOverClip);
                            }
                            else
                            {
                                walkClipCount++;
                                clipHolder.crawlClip.leftArm = walkClipCount % 2 == 0;
                                StartClip(clipHolder.crawlClip);
                            }
                        }
                        else
                        {
                            // Crab-mounted enemies check MoveToPoint arrival at 9 units and then
                            // idle.
                            if (state == State.MoveToPoint)
                            {
                                Vector3 a = guy.chest.transform.position;
                                a.y = 0;
                                Vector3 b = moveTarget.position;
                                b.y = 0;
                                if (Vector3.Distance(a, b) < 9f)
                                {
                                    if (respondToInput)
                                    {
                                        state = State.Fighting;
                                    }
                                    else
                                    {
                                        state = State.Waiting;
                                    }
                                }
                            }
                            StartClip(clipHolder.idleClip);
                        }
                    }
                }
            }
            else if (getUpNextThink && !guy.AreAnyLimbsGrabbed())
            {
                getUpNextThink = false;
                StartClip(clipHolder.getUpClip);
            }
            else if (guy.CheckBalance())
            {
                // CheckBalance gates everything below, and when it returns false no clip starts,
                // so Think is retried on the next step. A player in Fighting gets the buffered
                // input. Otherwise a balance factor above the threshold, or a daze, triggers a
                // balance step on alternating feet.
                if (respondToInput && state == State.Fighting)
                {
                    DoInputClip();
                }
                else if (guy.GetBalanceFactor() > guy.balanceThreshhold || guy.IsDazed)
                {
                    walkClipCount++;
                    if (walkClipCount % 2 == 0)
                    {
                        clipHolder.balanceStepClip.leg = guy.leftFoot;
                        clipHolder.balanceStepClip.otherLeg = guy.rightFoot;
                    }
                    else
                    {
                        clipHolder.balanceStepClip.leg = guy.rightFoot;
                        clipHolder.balanceStepClip.otherLeg = guy.leftFoot;
                    }
                    StartClip(clipHolder.balanceStepClip);
                }
                else
                {
                    // Any of these means moving rather than attacking: the predicted distance is
                    // beyond the preferred gap, the enemy isn't facing the target, it is walking
                    // to a point, or it is cooling down. If a limb is grabbed, this block is
                    // skipped and the attack check below runs instead.
                    if (distToTarget > defaultDistanceFromOpponent || !IsFacingTarget() || state == State.MoveToPoint || IsAttackOnCooldown)
                    {
                        if (!guy.AreAnyLimbsGrabbed())
                        {
                            // Within 60 predicted units, a BadgerMancer holding something punches
                            // with that hand, preferring the right.
                            if (guy.type == SpecialEnemyType.BadgerMancer && distToTarget < 60
                                && ((!guy.rightFist.IsSevered && guy.rightFist.grabHand.GrabbedObject != null) || (!guy.leftFist.IsSevered && guy.leftFist.grabHand.GrabbedObject != null)))
                            {
                                if (!guy.rightFist.IsSevered && guy.rightFist.grabHand.GrabbedObject != null)
                                {
                                    StartClip(clipHolder.rightArmPunch);
                                }
                                else if (!guy.leftFist.IsSevered && guy.leftFist.grabHand.GrabbedObject != null)
                                {
                                    StartClip(clipHolder.leftArmPunch);
                                }
                            }
                            else if (guy.type == SpecialEnemyType.Mountain && distToTarget > attackRange * 2 && distanceFromOpponent < attackRange * 3)
                            { 
                                // A Mountain leaps when the predicted distance is over twice its
                                // reach but the current distance is under three times. With a
                                // reach of 28, that means predicted above 56 and actual below 84.
                                StartClip(clipHolder.twoHandedOverheadLeap);
                            }
                            else if (lastClip == clipHolder.takeStepClip && CheckSweep())
                            {
                                // A sweep can only follow a step, and only when CheckSweep finds
                                // the stepping foot blocked.
                                StartClip(clipHolder.rightArmSweepClip);
                            }
                            else
                            {
                                walkClipCount++;
                                if (walkClipCount % 2 == 0)
                                {
                                    clipHolder.takeStepClip.leftLeg = true;
                                }
                                else
                                {
                                    clipHolder.takeStepClip.leftLeg = false;
                                }
                                StartClip(clipHolder.takeStepClip);
                            }
                            // The MoveToPoint arrival check uses 9 horizontal units. The return
                            // keeps the attack code below from also running in this Think.
                            if (state == State.MoveToPoint)
                            {
                                Vector3 a = guy.chest.transform.position;
                                a.y = 0;
                                Vector3 b = moveTarget.position;
                                b.y = 0;
                                if (Vector3.Distance(a,b) < 9f)
                                {
                                    if (respondToInput)
                                    {
                                        state = State.Fighting;
                                    }
                                    else
                                    {
                                        state = State.Waiting;
                                    }
                                }
                            }
                            return;
                        }
                    }
                    // The enemy attacks when within reach or when a limb is grabbed, unless it is
                    // speaking, in which case it steps.
                    if (distToTarget < attackRange || guy.AreAnyLimbsGrabbed())
                    {
                        if (!guy.IsSpeaking())
                        {
                            bool dodged = false;
                            if (CanDodge)
                            {
                                // A dodge needs the target closing faster than 20 per second or a
                                // 30% roll, plus a predicted distance under 40. The direction is
                                // right 50% of the time, left 25% and in place 25%.
                                if (targetVel < targetSpeedDodgeThreshold || Random.value < .3f)
                                {
                                    if (distToTarget < targetRangeDodgeThreshhold)
                                    {
                                        inputMoveTarget = Vector3.zero;
                                        if (Random.value < .5f)
                                        {
                                            inputMoveTarget = guy.chest.transform.right;
                                        }
                                        else if (Random.value < .5f)
                                        {
                                            inputMoveTarget = -guy.chest.transform.right;
                                        }
                                        StartClip(clipHolder.dodgeClip);
                                        if (guy.type == SpecialEnemyType.Defender && Random.value < .3f)
                                        {
                                            // Defenders comment on the dodge 30% of the time.
                                            guy.voice.QueueSpecialResponse("GENERAL_STRATEGY", Head.Expression.Neutral);
                                        }
                                        dodged = true;
                                    }
                                }
                            }
                            if (!dodged)
                            {
                                StartClip(GetAttackClip());
                            }
                            // Stamps the cooldown start for attacks and dodges alike, so
                            // IsAttackOnCooldown starts counting now; a later AttackFinished call
                            // restarts it.
                            lastAttackFinishTime = Time.time;
                        }
                        else
                        {
                            TakeAStep();
                        }
                    }
                    else
                    {
                        TakeAStep();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Advances walkClipCount and picks the left leg on even counts, so successive steps alternate.
    /// With secondary set, the step plays on the locomotion layer and currentClip is left
    /// untouched.
    /// </summary>
    void TakeAStep(bool secondary = false)
    {
        walkClipCount++;
        if (walkClipCount % 2 == 0)
        {
            clipHolder.takeStepClip.leftLeg = true;
        }
        else
        {
            clipHolder.takeStepClip.leftLeg = false;
        }
        StartClip(clipHolder.takeStepClip, secondary);
    }
    /// <summary>
    /// Chest ground position recorded at the previous CheckSweep call in Fighting.
    /// </summary>
    Vector3 lastStepPos;
    /// <summary>
    /// Reports a blocked step in Fighting. It returns true only if the chest moved less than 1
    /// horizontal unit since the last call, and the foot of the leg just stepped with hit, within 3
    /// seconds, something that isn't a living enemy's limb. A collisionTime of 0 counts as no
    /// collision, and lastStepPos is refreshed whatever the result.
    /// </summary>
    bool CheckSweep()
    {
        if (state != State.Fighting)
        {
            return false;
        }
        Vector3 thisStep = guy.chest.transform.position;
        thisStep.y = 0;
        float dist = Vector3.Distance(thisStep, lastStepPos);
        lastStepPos = thisStep;
        if (dist < 1)
        {
            FootCollisionTracker foot = null;
            if (clipHolder.takeStepClip.leftLeg)
            {
                foot = guy.leftFoot.GetComponent<FootCollisionTracker>();
            }
            else
            {
                foot = guy.rightFoot.GetComponent<FootCollisionTracker>();
            }
            if (foot.collisionTime > 0 && Time.time - foot.collisionTime < 3)
            {
                if (foot.collidedWith != null && foot.collidedWith.GetComponent<SeverableLimb>() != null && !foot.collidedWith.GetComponent<SeverableLimb>().owner.dead)
                {
                    //don't sweep an enemy
                    return false;
                }
                if (foot.collidedWith == null)
                {
                    return false;
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Compares the two directions on the ground plane; a dot above 0.4 means the target is within
    /// about 66 degrees of the chest's forward.
    /// </summary>
    bool IsFacingTarget()
    {
        Vector3 characterForward = guy.chest.transform.forward;
        Vector3 targetDirection = target.position - guy.chest.transform.position;
        characterForward.y = targetDirection.y = 0;
        return Vector3.Dot(characterForward.normalized, targetDirection.normalized) > .4f;
    }

    /// <summary>
    /// Picks an attack from the limbs, weapon and dice rolls, and many branches avoid repeating
    /// lastClip. When no branch picks a clip, for example with both hands severed, balanceStepClip
    /// is returned. A bow user may step, idle or drop its weapons instead of attacking.
    /// </summary>
    CharacterActionClip GetAttackClip()
    {
        CharacterActionClip clip = clipHolder.balanceStepClip;
        // With only the left hand, the enemy punches left, unless that was the last clip; then a
        // 60% roll still allows it, and a failed roll leaves the balance step.
        if (guy.rightFist.IsSevered && !guy.leftFist.IsSevered)
        {
            if (lastClip != clipHolder.leftArmPunch || Random.value < .6f)
            {
                clip = clipHolder.leftArmPunch;
            }
        }
        else if (!guy.rightFist.IsSevered)
        {
            if (guy.rightFist.isWieldingWeapon)
            {
                // Mountains holding any weapon spin half the time.
                if (guy.type == SpecialEnemyType.Mountain && Random.value < .5f)
                {
                    clip = clipHolder.twoHandedSpin;
                }
                else if (guy.rightFist.WieldedWeaponType == WeaponType.Bow)
                {
                    // A bow needs the left hand; with it severed, the weapons are dropped and the
                    // balance step is returned.
                    if (guy.leftFist.IsSevered)
                    {
                        guy.DropWeapons();
                    }
                    else
                    {
                        // Shots are at least 5 seconds apart while Fighting and 15 seconds apart
                        // in other states. Between shots the archer steps, or idles when mounted.
                        if (state == State.Fighting && Time.time - lastBowShootTime > 5)
                        {
                            clip = clipHolder.fireBowClip;
                            lastBowShootTime = Time.time;
                        }
                        else if (Time.time - lastBowShootTime > 15)
                        {
                            clip = clipHolder.fireBowClip;
                            lastBowShootTime = Time.time;
                        }
                        else if (guy.MountedTo == null)
                        {
                            walkClipCount++;
                            if (walkClipCount % 2 == 0)
                            {
                                clipHolder.takeStepClip.leftLeg = true;
                            }
                            else
                            {
                                clipHolder.takeStepClip.leftLeg = false;
                            }
                            clip = clipHolder.takeStepClip;
                        }
                        else
                        {
                            clip = clipHolder.idleClip;
                        }
                    }
                }
                else if (guy.rightFist.WieldedWeaponType == WeaponType.GiantFlail)
                {
                    // Giant flail: a 70% side swing. Otherwise it swings overhead when the arm is
                    // behind the back or on an 85% roll, which leaves about 4.5% for the
                    // two-handed swipe.
                    if (Random.value < .7f)
                    {
                        clip = clipHolder.rightArmSide;
                    }
                    else if (guy.IsRightArmBehindBack() || Random.value < .85f)
                    {
                        clip = clipHolder.hammerOverhead;
                    }
                    else
                    {
                        clip = clipHolder.twoHandedFlailSwipe;
                    }
                }
                else if (guy.rightFist.WieldedWeaponType == WeaponType.Warhammer || guy.rightFist.WieldedWeaponType == WeaponType.GreatSword)
                {
                    // Warhammer and great sword swing overhead when the arm is behind the back or
                    // on a 40% roll, and side-swipe otherwise.
                    if (guy.IsRightArmBehindBack() || Random.value < .4f)
                    {
                        clip = clipHolder.hammerOverhead;
                    }
                    else
                    {
                        clip = clipHolder.hammerSideSwipe;
                    }
                }
                else if (guy.rightFist.WieldedWeaponType == WeaponType.Spear || guy.rightFist.WieldedWeaponType == WeaponType.QuarterStaff || guy.rightFist.WieldedWeaponType == WeaponType.Halberd)
                {
                    // Spear, quarterstaff and halberd: overhead at 25% or with the arm behind the
                    // back. Otherwise a 40% roll of the remaining 75% gives a stab (30% overall),
                    // and the other 45% is a side swipe.
                    if (guy.IsRightArmBehindBack() || Random.value < .25f)
                    {
                        clip = clipHolder.hammerOverhead;
                    }
                    else if (Random.value < .4)
                    {
                        clip = clipHolder.twoHandedStab;
                    }
                    else
                    {
                        clip = clipHolder.hammerSideSwipe;
                    }

                }
                else
                {
                    // Gladius: a quick stab or a punch at 50% each, skipping whichever was the
                    // last clip. If both fail, a gladius in an intact left hand gives a left stab
                    // or punch; otherwise the general one-handed chain runs.
                    if (guy.rightFist.WieldedWeaponType == WeaponType.Gladius)
                    {
                        if (Random.value < .5f && lastClip != clipHolder.rightArmStabQuick)
                        {
                            clip = clipHolder.rightArmStabQuick;
                        }
                        else if (Random.value < .5f && lastClip != clipHolder.rightArmPunch)
                        {
                            clip = clipHolder.rightArmPunch;
                        }
                        else if (!guy.leftFist.IsSevered && guy.leftFist.WieldedWeaponType == WeaponType.Gladius)
                        {
                            if (Random.value < .5f)
                            {
                                clip = clipHolder.leftArmStabQuick;
                            }
                            else if (Random.value < .5f)
                            {
                                clip = clipHolder.leftArmPunch;
                            }
                        }
                        else if (guy.IsRightArmBehindBack())
                        {
                            clip = clipHolder.rightArmOverhead2;
                        }
                        else if (Random.value < .05f && lastClip != clipHolder.rightArmPunch)
                        {
                            clip = clipHolder.rightArmPunch;
                        }
                        else if (Random.value < .4 && lastClip != clipHolder.rightArmSide)
                        {
                            clip = clipHolder.rightArmSide;
                        }
                        else if (Random.value < .6f && lastClip != clipHolder.rightArmBackhand)
                        {
                            clip = clipHolder.rightArmBackhand;
                        }
                        else if (Random.value < .6f && lastClip != clipHolder.rightArmOverhead)
                        {
                            clip = Random.value < .5f ? clipHolder.rightArmOverhead : clipHolder.rightArmOverhead2;
                        }
                    }
                    else if (guy.IsRightArmBehindBack())
                    {
                        clip = clipHolder.rightArmOverhead2;
                    }
                    else if (guy.scale > 1.25f)
                    {
                        // Large enemies (scale above 1.25) only choose between punches and
                        // overheads.
                        if (Random.value < .5f && lastClip != clipHolder.rightArmPunch)
                        {
                            clip = clipHolder.rightArmPunch;
                        }
                        else if (Random.value < .6 && lastClip != clipHolder.rightArmOverhead)
                        {
                            clip = clipHolder.rightArmOverhead;
                        }
                        else if (Random.value < .6f && lastClip != clipHolder.rightArmOverhead)
                        {
                            clip = Random.value < .5f ? clipHolder.rightArmOverhead : clipHolder.rightArmOverhead2;
                        }
                    }
                    else if (Random.value < .05f && lastClip != clipHolder.rightArmPunch)
                    {
                        // The general chain for other one-handed weapons: a rare punch at 5%, then
                        // a side swing at 40%, a backhand at 60% and an overhead at 60%, each
                        // skipped if it was the last clip.
                        clip = clipHolder.rightArmPunch;
                    }
                    else if (Random.value < .4 && lastClip != clipHolder.rightArmSide)
                    {
                        clip = clipHolder.rightArmSide;
                    }
                    else if (Random.value < .6f && lastClip != clipHolder.rightArmBackhand)
                    {
                        clip = clipHolder.rightArmBackhand;
                    }
                    else if (Random.value < .6f && lastClip != clipHolder.rightArmOverhead)
                    {
                        clip = Random.value < .5f ? clipHolder.rightArmOverhead : clipHolder.rightArmOverhead2;
                    }
                    // A chain that picked nothing ends in a left punch instead when the left hand
                    // is intact.
                    if (clip == clipHolder.balanceStepClip)
                    {
                        if (!guy.leftFist.IsSevered)
                        {
                            clip = clipHolder.leftArmPunch;
                        }
                    }
                }
            }
            else if (!guy.leftFist.IsSevered && guy.rightFist.grabHand.GrabbedObject == null && guy.leftFist.grabHand.GrabbedObject != null && guy.leftFist.grabHand.GrabbedObject.GetComponent<KnifePouch>() != null)
            {
                // Unarmed, with an empty right hand and a KnifePouch in the left: the enemy throws
                // a knife.
                clip = clipHolder.throwKnifeClip;
            }
            else
            {
                // Integer Random.Range excludes the upper bound, so 0 to 10: right punch 5 of 11,
                // right side 3 of 11, overhead 2 of 11, left punch 1 of 11. Without a left hand
                // the range is 0 to 5, which drops case 6, the left punch: punch 3 of 6, side 1 of
                // 6, overhead 2 of 6.
                int clipIndex = Random.Range(0, 11);
                if (guy.leftFist.IsSevered)
                {
                    clipIndex = Random.Range(0, 6);
                }
                switch (clipIndex)
                {
                    case 0:
                        clip = clipHolder.rightArmPunch;
                        break;
                    case 1:
                        clip = clipHolder.rightArmPunch;
                        break;
                    case 2:
                        clip = clipHolder.rightArmSide;
                        break;
                    case 3:
                        clip = clipHolder.rightArmOverhead2;
                        break;
                    case 4:
                        clip = clipHolder.rightArmPunch;
                        break;
                    case 5:
                        clip = clipHolder.rightArmOverhead2;
                        break;
                    case 6:
                        clip = clipHolder.leftArmPunch;
                        break;
                    case 7:
                        clip = clipHolder.rightArmPunch;
                        break;
                    case 8:
                        clip = clipHolder.rightArmSide;
                        break;
                    case 9:
                        clip = clipHolder.rightArmPunch;
                        break;
                    case 10:
                        clip = clipHolder.rightArmSide;
                        break;
                }
            }

        }
        
        // lastClip is set even for the fallback and non-attack choices, and pauseOnAttack halts
        // the editor with Debug.Break on every choice.
        lastClip = clip;
        attackCount++;
        if (pauseOnAttack)
        {
            Debug.Break();
        }
        return clip;
        
    }

    public bool printClips;
    public bool pauseOnAttack;
    int attackCount;
    /// <summary>
    /// Does nothing while stunned, so a clip requested during a stun is dropped and currentClip
    /// stays unchanged. A secondary clip only sets secondaryClip; a primary clip replaces
    /// currentClip and lastClip at once.
    /// </summary>
    void StartClip(CharacterActionClip clip, bool secondary = false)
    {
        if (!guy.IsStunned)
        {
            if (printClips)
            {
                Debug.Log("Playing clip" + clip.ToString());
            }
            if (secondary)
            {
                secondaryClip = clip;
                clip.StartClip();
            }
            else
            {
                currentClip = clip;
                clip.StartClip();
                lastClip = currentClip;
            }
        }
    }

    /// <summary>
    /// Ends the primary clip only; a secondary locomotion clip keeps running.
    /// </summary>
    public void Daze()
    {
        StopCurrentClip();
    }

    /// <summary>
    /// Called each frame while Fighting. Sticks set the movement and body targets, fresh button
    /// presses select a clip for the buffer, bumpers cycle targets, and a secondary idle or step
    /// keeps the legs moving. Without a controller, number keys pick clips instead.
    /// </summary>
    void CheckInput()
    {
        if (controlledBy != null && state != State.Saluting)
        {
            LansaTor.InputReader.GetInput(controlledBy.inputDevice, controlledBy.inputState);
            inputMoveTarget = Vector3.zero;
            // Left stick y maps to world forward and x to world right before any camera rotation.
            inputMoveTarget += controlledBy.inputState.yAxis * Vector3.forward;
            inputMoveTarget += controlledBy.inputState.xAxis * Vector3.right;

            inputBodyTarget = Vector3.zero;
            inputBodyTarget += controlledBy.inputState.rightYAxis * Vector3.forward;
            inputBodyTarget += controlledBy.inputState.rightXAxis * Vector3.right;

            inputLeanDirection = controlledBy.inputState.rightTrigger - controlledBy.inputState.leftTrigger;
            // Rotates the stick vector into the camera's yaw frame so that pushing up moves away
            // from the camera; MultiplyVector ignores the translation. The result is then clamped
            // to length 1.
            if (ThirdpersonCamera.instance != null)
            {
                Vector3 cameraForward = ThirdpersonCamera.instance.transform.forward;
                cameraForward.y = 0;
                Matrix4x4 toTargetSpace = new Matrix4x4();
                toTargetSpace.SetTRS(ThirdpersonCamera.instance.transform.position, Quaternion.LookRotation(cameraForward, Vector3.up), Vector3.one);
                inputMoveTarget = toTargetSpace.MultiplyVector(inputMoveTarget);
                inputMoveTarget = Vector3.ClampMagnitude(inputMoveTarget, 1f);
            }
            if (!guy.dead)
            {
                // Applied every frame as a velocity change scaled by deltaTime, so full deflection
                // adds about 25 units per second of pelvis velocity for each second held.
                guy.pelvis.AddForce(inputMoveTarget * 25 * Time.deltaTime, ForceMode.VelocityChange);
            }

            // Only fresh presses count: down now and up last frame. Later checks overwrite earlier
            // ones, so B beats Y beats X beats A when pressed together, and a right stick beyond
            // 0.5 overrides them all with the value 999.
            int inputIndex = -1;
            if (controlledBy.inputState.aButton && !controlledBy.inputState.wasAButton)
            {
                inputIndex = 1;
            }
            if (controlledBy.inputState.xButton && !controlledBy.inputState.wasXButton)
            {
                inputIndex = 2;
            }
            if (controlledBy.inputState.yButton && !controlledBy.inputState.wasYButton)
            {
                inputIndex = 3;
            }
            if (controlledBy.inputState.bButton && !controlledBy.inputState.wasBButton)
            {
                inputIndex = 4;
            }
            if (inputBodyTarget.magnitude > .5f)
            {
                inputIndex = 999;
            }
            if (inputIndex >= 0)
            {
                if (inputIndex == 999)
                {
                    // The player-controlled clip is selected unless it is already the busy current
                    // clip.
                    if (currentClip != clipHolder.playerControlledClip || currentClip == null || !currentClip.IsBusy)
                    {
                        nextInputClip = clipHolder.playerControlledClip;
                    }
                }
                else if (!guy.rightFist.IsSevered)
                {
                    // Buttons 1 to 4 map to binding slots 0 to 3 for the right fist's weapon. If
                    // that lookup gives null, the clipHolder child at the button's index is used.
                    nextInputClip = clipHolder.GetClipForBinding(guy.rightFist.WieldedWeaponType, inputIndex - 1);
                }

                if (nextInputClip == null && inputIndex != 999)
                {
                    nextInputClip = clipHolder.transform.GetChild(inputIndex).GetComponent<CharacterActionClip>();
                }

                if (nextInputClip != null)
                {
                    inputSetTime = Time.time;
                    // Step, idle and player-controlled clips, or any clip when
                    // instantlyRespondToInput is set, are interrupted at once. Anything else plays
                    // on, and Think's call to DoInputClip starts the buffered clip only if the
                    // current one ends within 0.4 seconds.
                    if (instantlyRespondToInput || currentClip == clipHolder.takeStepClip || currentClip == clipHolder.idleClip || currentClip == clipHolder.playerControlledClip)
                    {
                        StopCurrentClip();
                        DoInputClip();
                    }
                }
            }

            // A missing or dead target is replaced by the nearest one; otherwise the bumpers move
            // to the previous or next target in angular order.
            if (target == null || target.IsDead)
            {
                SwitchToNearestTarget();
            }
            else if (controlledBy.inputState.leftBumper && !controlledBy.inputState.wasLeftBumper)
            {
                SwitchTarget(false);
            }
            else if (controlledBy.inputState.rightBumper && !controlledBy.inputState.wasRightBumper)
            {
                SwitchTarget(true);
            }
            if (target != null)
            {
                if (!GamepadPlayerController.AlwaysTargetPlayer)
                {
                    // Floats the crosshair 5 units above the target, shifted 2 × (number − 1)
                    // units along world right, so player 1 sits at 0 and player 2 at +2. It then
                    // turns to face the camera.
                    crosshair.transform.position = target.position + Vector3.up * 5 - Vector3.right * 2 + Vector3.right * controlledBy.number * 2;
                    crosshair.transform.LookAt(ThirdpersonCamera.instance.transform);
                }
            }
            else
            {
                crosshair.gameObject.SetActive(false);
            }

            // A secondary idle or step starts whenever no secondary clip is busy, unless the enemy
            // is stunned, dazed or dodging; a zero movement vector picks idle.
            if (secondaryClip == null || !secondaryClip.IsBusy)
            {
                if (!guy.IsStunned && !guy.IsDazed && currentClip != clipHolder.dodgeClip)
                {
                    if (inputMoveTarget == Vector3.zero)
                    {
                        StartClip(clipHolder.idleClip, true);
                    }
                    else
                    {
                        TakeAStep(true);
                    }
                }
            }
        }
        else
        {
            // Number keys 0 to 9 buffer the clipHolder child at that index, with the same
            // interrupt rule minus the player-controlled clip.
            for (KeyCode i = KeyCode.Alpha0; i <= KeyCode.Alpha9; i++)
            {
                if (Input.GetKeyDown(i))
                {
                    int index = i - KeyCode.Alpha0;
                    nextInputClip = clipHolder.transform.GetChild(index).GetComponent<CharacterActionClip>();
                    inputSetTime = Time.time;
                    print("Next input clip:  " + nextInputClip);
                    if (instantlyRespondToInput || currentClip == clipHolder.takeStepClip || currentClip == clipHolder.idleClip)
                    {
                        StopCurrentClip();
                        DoInputClip();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Yaw of the point as seen from the head, in degrees from 0 to 360: straight ahead is 0, a
    /// local point at (1, 0, 1) gives 45 and one at (-1, 0, 1) gives 315.
    /// </summary>
    public float GetRelativeXPos(Vector3 point)
    {
        return Quaternion.FromToRotation(Vector3.forward, guy.head.transform.InverseTransformPoint(point)).eulerAngles.y;
    }

    /// <summary>
    /// Chooses the closest living target other than this enemy, among all enemies plus the player
    /// when the group controller allows it, and leaves target null when none qualifies.
    /// AlwaysTargetPlayer short-circuits to the player.
    /// </summary>
    public void SwitchToNearestTarget()
    {
        if (GamepadPlayerController.AlwaysTargetPlayer)
        {
            target = GameController.Player;
            return;
        }
        AITargetable bestTarget = null;
        float bestDist = float.MaxValue;

        List<AITargetable> targets = new List<AITargetable>();
        targets.AddRange(GameController.GetEnemies().ToArray());
        if (GroupAIController.instance.includePlayer)
        {
            targets.Add(GameController.Player);
        }
        foreach (AITargetable thisTarget in targets)
        {
            float dist = Vector3.Distance(guy.head.transform.position, thisTarget.position);
            // Skips this enemy itself and the dead.
            if (dist < bestDist && guy != thisTarget && !thisTarget.IsDead)
            {
                bestTarget = thisTarget;
                bestDist = dist;
            }
        }
        target = bestTarget;
    }

    /// <summary>
    /// Builds a list ordered by GetRelativeXPos with an insertion sort, seeded with the player,
    /// then moves one place up or down from the current target, wrapping at both ends.
    /// </summary>
    public void SwitchTarget(bool further)
    {
        if (GamepadPlayerController.AlwaysTargetPlayer)
        {
            target = GameController.Player;
            return;
        }

        List<AITargetable> targetsSorted = new List<AITargetable>();
        int selectedIndex = -1;
        targetsSorted.Add(GameController.Player);

        foreach (Enemy enemy in GameController.GetEnemies())
        {
            if (!enemy.dead && enemy != guy)
            {
                bool added = false;
                for (int idx = 0; idx < targetsSorted.Count; idx++)
                {
                    if (!added)
                    {
                        // Each enemy is inserted before the first entry with a larger angle, or at
                        // the end if none is larger. Enemies are measured at their head, the
                        // seeded player at its AITargetable position.
                        if (GetRelativeXPos(enemy.head.transform.position) < GetRelativeXPos(targetsSorted[idx].position))
                        {
                            targetsSorted.Insert(idx, enemy);
                            added = true;
                        }
                    }
                }
                if (!added)
                {
                    targetsSorted.Add(enemy);
                }
            }
        }
        for (int j = 0; j < targetsSorted.Count; j++)
        {
            if (targetsSorted[j] == target)
            {
                selectedIndex = j;
            }
        }
        // selectedIndex stays -1 when the current target isn't listed, so going further selects
        // index 0. C# keeps the sign of the dividend in %, so a negative result is mapped to the
        // last index: with 4 entries at index 0, going back gives -1 % 4 = -1, which becomes 3.
        if (targetsSorted.Count > 0)
        {
            if (further)
            {
                selectedIndex = (selectedIndex + 1) % targetsSorted.Count;
            }
            else
            {
                selectedIndex = (selectedIndex - 1) % targetsSorted.Count;
            }
            if (selectedIndex < 0) selectedIndex = targetsSorted.Count - 1;

            target = targetsSorted[selectedIndex];
        }
    }

    /// <summary>
    /// Starts the buffered clip only if it was chosen within the last 0.4 seconds, discarding older
    /// ones, then keeps the secondary locomotion layer going unless a dodge is current.
    /// </summary>
    void DoInputClip()
    {
        if (Time.time - inputSetTime > .4f || inputSetTime < 0)
        {
            nextInputClip = null;
        }
        if (nextInputClip != null)
        {
            StartClip(nextInputClip);
            // A dodge clears the secondary clip's busy flag. Because the dodge is now currentClip,
            // the block below starts no new step or idle.
            if (nextInputClip == clipHolder.dodgeClip && secondaryClip != null)
            {
                secondaryClip.IsBusy = false;
            }
            nextInputClip = null;
        }

        if (secondaryClip == null || !secondaryClip.IsBusy)
        {
            if (currentClip != clipHolder.dodgeClip)
            {
                if (inputMoveTarget == Vector3.zero)
                {
                    StartClip(clipHolder.idleClip, true);
                }
                else
                {
                    TakeAStep(true);
                }
            }
        }
    }

    /// <summary>
    /// Checks only the view angle from the player's head; distance and obstacles play no part.
    /// </summary>
    public bool CanBeSeenByPlayer()
    {
        Vector3 playerToEnemy = guy.chest.transform.position - GameController.PlayerHead.position;
        float dot = Vector3.Dot(playerToEnemy.normalized, GameController.PlayerHead.forward.normalized);
        // The player's view direction is within about 72° of the direction from the player to this
        // enemy.
        if (dot > .3f)
        {
            return true;
        }
        return false;
    }
}

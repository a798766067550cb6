/*
 * Keeps a registry of enemy AIs and crab AIs, gathered in Awake and through AddAI/AddCrabAI, and
 * periodically decides what each enemy does. Update counts thinkDelay down, and each think pass
 * prunes destroyed or dead entries. It then either runs a royal-rumble free-for-all, where each
 * enemy targets its nearest other targetable, or sorts enemies by distance to the player's head.
 * In that second case the nearest MaxEngagements fight, the rest wait or turn on crabs, and up to
 * three fighters are spread into side slots. Both branches hand an enemy to each gamepad player
 * lacking a live one, cycling through them with nextAssignedPlayer. Static members reach all state
 * through the single instance set in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class GroupAIController : MonoBehaviour
{
    /// <summary>
    /// Registered enemies; entries that are destroyed or whose guy is dead stay here until the next
    /// think pass prunes them.
    /// </summary>
    List<EnemyAI> ais = new List<EnemyAI>();
    /// <summary>
    /// Registered crabs, pruned the same way when their owner dies; owners are targetable and can
    /// draw enemies that are past the engagement cap.
    /// </summary>
    List<CrabAI> crabs = new List<CrabAI>();
    public string testSpeak;
    public Head.Expression testExpression;
    /// <summary>
    /// Inspector trigger: when set, the next Update clears it and makes every eligible enemy say
    /// testSpeak with testExpression.
    /// </summary>
    public bool sayTestThing;
    /// <summary>
    /// How many enemies may fight the player at once. Royal rumble or champion mode lifts the cap
    /// to 100. Otherwise the wave tier gives 1 to 4, and Hard or Nightmare difficulty adds one, so
    /// a VeryHard wave on Nightmare allows 5. Update still raises it to the active gamepad player
    /// count when that is larger.
    /// </summary>
    public static int MaxEngagements
    {
        get
        {
            if (instance.isRoyalRumble || GameController.IsChampionMode)
                return 100;

            // A temporary raise wins over tier and difficulty: exactly 5, with no difficulty bump
            // added.
            if (instance.engagementIncreased)
                return 5;
            // Stays 2 for any tier not listed in the switch.
            int toReturn = 2;
            switch (GameController.CurrentWaveDifficulty)
            {
                case LevelTier.Easy:
                    toReturn = 1;
                    break;
                case LevelTier.Normal:
                    toReturn = 2;
                    break;
                case LevelTier.Hard:
                    toReturn = 3;
                    break;
                case LevelTier.VeryHard:
                    toReturn = 4;
                    break;
            }
            if (Options.Instance.difficulty == GameDifficulty.Hard ||
                Options.Instance.difficulty == GameDifficulty.Nightmare)
            {
                toReturn++;
            }
            return toReturn;
        }
    }
    /// <summary>
    /// Switches the think pass from player-centred engagement to every enemy attacking its nearest
    /// targetable.
    /// </summary>
    public bool isRoyalRumble;
    /// <summary>
    /// Read only by the royal-rumble branch of Update; GetClosestTargetable takes its own parameter
    /// of the same name instead.
    /// </summary>
    public bool includePlayer;
    /// <summary>
    /// Seconds until the next think pass. Only the normal branch resets it to 1.5, so in royal
    /// rumble or while paused by the gong a pass runs every frame.
    /// </summary>
    float thinkDelay;
    public static GroupAIController instance { get; private set; }

    /// <summary>
    /// Raised by TemporarilyIncreaseEngagement and cleared by ResetEngagements; while set,
    /// MaxEngagements returns 5.
    /// </summary>
    bool engagementIncreased;

    private void Awake()
    {
        // Static members all go through this reference, so they need an Awake to have run first; a
        // later controller's Awake replaces the earlier one.
        instance = this;
        // Only objects already in the scene are found here; anything spawned later must be
        // registered through AddAI or AddCrabAI.
        var aiArray = FindObjectsOfType<EnemyAI>();
        foreach (var item in aiArray)
        {
            AddAI(item);
        }
        var crabArray = FindObjectsOfType<CrabAI>();
        foreach (var item in crabArray)
        {
            AddCrabAI(item);
        }
    }
    public static void TemporarilyIncreaseEngagement()
    {
        instance.engagementIncreased = true;
        // ResetEngagements is invoked by name after 15 seconds. A second call while raised
        // schedules another reset but does not cancel the first, so the raise still ends 15
        // seconds after the earlier call.
        instance.Invoke("ResetEngagements", 15);
    }
    void ResetEngagements()
    {
        engagementIncreased = false;
    }
    /// <summary>
    /// Scans the player (when asked for and present), every registered enemy's guy and every crab's
    /// owner, as the registries stood after the last prune, and returns the one nearest to point.
    /// Ties keep the earlier candidate, so the player wins an exact tie. Returns null when there
    /// are no candidates or only the excluded one.
    /// </summary>
    public static AITargetable GetClosestTargetable(Vector3 point, bool includePlayer = true, AITargetable exclude = null)
    {
        List<AITargetable> newList = new List<AITargetable>();
        if (includePlayer && GameController.Player != null)
        {
            newList.Add(GameController.Player);
        } 
        foreach (var item in instance.ais)
        {
            newList.Add(item.guy);
        }
        foreach (var item in instance.crabs)
        {
            newList.Add(item.owner);
        }
        AITargetable closest = null;
        float distance = float.MaxValue;
        foreach (var item in newList)
        {
            var dis = Vector3.Distance(point, item.position);
            // Casting to object compares references, so only the exact excluded instance is
            // skipped.
            if (dis < distance && (object)item != (object)exclude)
            {
                closest = item;
                distance = dis;
            }
        }
        return closest;
    }
    // Update is called once per frame
    void Update()
    {
        // Counts down every frame, including frames that return early below.
        thinkDelay -= Time.deltaTime;
        // One-shot trigger, cleared before speaking so it fires only once per set.
        if (sayTestThing)
        {
            sayTestThing = false;
            EveryoneSay(testSpeak, testExpression);
        }
        if (thinkDelay < 0)
        {
            // With no player head the pass is skipped without resetting thinkDelay, so it retries
            // every frame until a head exists.
            if (GameController.PlayerHead == null)
                return;

            // Walking backwards keeps RemoveAt from shifting entries not yet visited; the null
            // test also catches destroyed components.
            for (int i = ais.Count - 1; i >= 0; i--)
            {
                if (ais[i] == null || ais[i].guy.dead)
                {
                    ais.RemoveAt(i);
                }
            }

            for (int i = crabs.Count - 1; i >= 0; i--)
            {
                if (crabs[i] == null || crabs[i].owner.dead)
                {
                    crabs.RemoveAt(i);
                }
            }

            // Free-for-all: candidates are the player when includePlayer is set, every enemy's guy
            // and every crab's owner.
            if (isRoyalRumble)
            {
                List<AITargetable> newList = new List<AITargetable>();
                if (includePlayer && GameController.Player != null)
                {
                    newList.Add(GameController.Player);
                }
                foreach (var item in ais)
                {
                    newList.Add(item.guy);
                }
                foreach (var item in crabs)
                {
                    newList.Add(item.owner);
                }
                foreach (var item in ais)
                {
                    // Gamepad drop-in: if the player at nextAssignedPlayer has no live enemy, this
                    // enemy, unless already input-driven, is handed to them at 1.75 speed and set
                    // to fight. Otherwise the index moves to the next player, wrapping with the
                    // modulo. It is not advanced after a hand-over, so the next enemy finds that
                    // player served and moves it on.
                    if (GamepadPlayerController.AllowGamepadPlayerDropin && GamepadPlayerController.ActiveGamepadPlayers.Count > 0)
                    {
                        if (GamepadPlayerController.ActiveGamepadPlayers[nextAssignedPlayer].controllingAI == null ||
                            GamepadPlayerController.ActiveGamepadPlayers[nextAssignedPlayer].controllingAI.guy.dead)
                        {
                            if (!item.respondToInput)
                            {
                                item.respondToInput = true;
                                item.guy.speedMod = 1.75f;
                                item.controlledBy = GamepadPlayerController.ActiveGamepadPlayers[nextAssignedPlayer];
                                GamepadPlayerController.ActiveGamepadPlayers[nextAssignedPlayer].controllingAI = item;
                                item.guy.Speak("BehindYouWarning", true, Head.Expression.Smile);
                                item.state = EnemyAI.State.Fighting;
                            }
                        }
                        else
                        {
                            nextAssignedPlayer = (nextAssignedPlayer + 1) % GamepadPlayerController.ActiveGamepadPlayers.Count;
                        }
                    }

                    // Enemies heading to a point, driven by a player or in mid-attack keep their
                    // current target.
                    if (item.state != EnemyAI.State.MoveToPoint && !item.respondToInput && !item.guy.IsAttacking)
                    {
                        AITargetable closest = null;
                        float distance = float.MaxValue;
                        foreach (var targetable in newList)
                        {
                            var dis = Vector3.Distance(item.guy.head.transform.position, targetable.position);
                            // Distance is measured from this enemy's head, and the reference check
                            // stops it choosing its own guy; with no other candidate the target
                            // becomes null.
                            if (dis < distance && (object)item.guy != (object)targetable)
                            {
                                closest = targetable;
                                distance = dis;
                            }
                        }
                        item.target = closest;
                        item.state = EnemyAI.State.Fighting;
                        item.moveTargetOffset = Vector3.zero;

                    }
                }
            }
            else if (GameController.PlayerHead != null)
            {
                // While the gong pause holds, every registered enemy idles.
                if (GameController.GamePausedByGong)
                {
                    for (int i = 0; i < ais.Count; i++)
                    {
                        ais[i].state = EnemyAI.State.Idle;
                    }
                }
                else
                {
                    // Sorts nearest-first by squared distance from chest to player head. The float
                    // difference is truncated to int, so gaps under 1 count as ties: 3.2 and 2.5
                    // give (int)0.7 = 0.
                    ais.Sort(delegate (EnemyAI a, EnemyAI b)
                    {
                        return (int)(Vector3.SqrMagnitude(a.guy.chest.transform.position - GameController.PlayerHead.position) -
                            Vector3.SqrMagnitude(b.guy.chest.transform.position - GameController.PlayerHead.position));
                    });
                    List<EnemyAI> engagedEnemies = new List<EnemyAI>();
                    List<EnemyAI> waitingEnemies = new List<EnemyAI>();
                    var count = 0;
                    // The next pass comes 1.5 seconds later unless ThinkNextFrame cuts it short.
                    thinkDelay = 1.5f;
                    for (int i = 0; i < ais.Count; i++)
                    {
                        // Enemies moving to a point are left untouched: no state, offset or slot
                        // change.
                        if (!ais[i].GetComponent<Enemy>().dead && ais[i].state != EnemyAI.State.MoveToPoint)
                        {
                            // Default offset for every considered enemy; the slot logic below
                            // overrides it only when one to three are fighting.
                            ais[i].moveTargetOffset = Vector3.forward;
                            // The cap is MaxEngagements or the active gamepad player count,
                            // whichever is larger, so 2 engagements with 3 players lets the 3
                            // nearest fight.
                            if (count < Mathf.Max(MaxEngagements, GamepadPlayerController.ActivePlayerCount) && !ais[i].GetComponent<Enemy>().dead)
                            {
                                count++;
                                // Warns only when an enemy newly joins the fight out of the
                                // player's view.
                                if (ais[i].state != EnemyAI.State.Fighting && !ais[i].CanBeSeenByPlayer())
                                {
                                    ais[i].guy.Speak("BehindYouWarning", false, Head.Expression.Smile);
                                }
                                if (GamepadPlayerController.AllowGamepadPlayerDropin && GamepadPlayerController.ActiveGamepadPlayers.Count > 0)
                                {
                                    if (GamepadPlayerController.ActiveGamepadPlayers[nextAssignedPlayer].controllingAI == null ||
                                        GamepadPlayerController.ActiveGamepadPlayers[nextAssignedPlayer].controllingAI.guy.dead)
                                    {
                                        if (!ais[i].respondToInput)
                                        {
                                            ais[i].respondToInput = true;
                                            ais[i].controlledBy = GamepadPlayerController.ActiveGamepadPlayers[nextAssignedPlayer];
                                            GamepadPlayerController.ActiveGamepadPlayers[nextAssignedPlayer].controllingAI = ais[i];
                                            ais[i].guy.Speak("BehindYouWarning", true, Head.Expression.Smile);
                                        }
                                    }
                                    else
                                    {
                                        nextAssignedPlayer = (nextAssignedPlayer + 1) % GamepadPlayerController.ActiveGamepadPlayers.Count;
                                    }
                                }
                                ais[i].state = EnemyAI.State.Fighting;
                                engagedEnemies.Add(ais[i]);
                            }
                            else if (crabs != null && crabs.Count > 0)
                            {
                                //Attack crab instead
                                foreach (var crab in crabs)
                                {
                                    // Past the cap, an enemy only fights a crab that targets it
                                    // and carries no jockey; if none match, its state and target
                                    // stay as they were and it joins no list.
                                    if (!crab.owner.HasJockey && (object)crab.target == (object)ais[i])
                                    {
                                        ais[i].state = EnemyAI.State.Fighting;
                                        ais[i].target = (crab.owner);
                                        waitingEnemies.Add(ais[i]);
                                    }
                                }
                            }
                            else
                            {
                                // Reached only when there are no crabs: the enemy waits instead of
                                // fighting.
                                ais[i].state = EnemyAI.State.Waiting;
                                waitingEnemies.Add(ais[i]);
                            }
                        }
                    }
                    // count equals engagedEnemies.Count, so index 0 exists here. A lone fighter
                    // stands front-left when other enemies are registered, (-0.75, 0, 1)
                    // normalised to (-0.6, 0, 0.8), and straight ahead otherwise.
                    if (count == 1)
                    {
                        if (ais.Count > 1)
                            engagedEnemies[0].moveTargetOffset = new Vector3(-0.75f, 0, 1).normalized;
                        else
                            engagedEnemies[0].moveTargetOffset = new Vector3(0, 0, 1).normalized;
                    }
                    else if (count == 2)
                    {
                        var slot = 0;
                        // Ordering by chest x puts the fighter with smaller x in the left slot,
                        // (-1.5, 0, 1) normalised to about (-0.83, 0, 0.55), and the other in the
                        // mirrored right slot.
                        foreach (var item in engagedEnemies.OrderBy(g => g.guy.chest.transform.position.x))
                        {
                            if (slot == 0)
                            {
                                item.moveTargetOffset = (Vector3.left * 1.5f + Vector3.forward).normalized;
                            }
                            else
                            {
                                item.moveTargetOffset = (Vector3.right * 1.5f + Vector3.forward).normalized;
                            }
                            slot++;
                        }
                    }
                    else if (count == 3)
                    {
                        var slot = 0;
                        // Three fighters take left, front and right by ascending chest x; with
                        // four or more, all keep the forward offset set above.
                        foreach (var item in engagedEnemies.OrderBy(g => g.guy.chest.transform.position.x))
                        {
                            if (slot == 0)
                            {
                                item.moveTargetOffset = (Vector3.left);
                            }
                            else if (slot == 1)
                            {
                                item.moveTargetOffset = (Vector3.forward);
                            }
                            else
                            {
                                item.moveTargetOffset = (Vector3.right);
                            }
                            slot++;
                        }
                    }
                }
            }
        }

    }
    /// <summary>
    /// Index into the active gamepad players for the next hand-over, kept across passes and shared
    /// by both branches.
    /// </summary>
    int nextAssignedPlayer = 0;
    public static void ThinkNextFrame()
    {
        // Update subtracts deltaTime before testing below zero, so a zero delay triggers the pass
        // on the next frame that advances time.
        instance.thinkDelay = 0;
    }

    public static bool SomeoneSay(string clip, Head.Expression expression)
    {
        if (instance.ais != null && instance.ais.Count > 0)
        {
            // Up to 100 random picks, repeats allowed; the first enemy that is alive and not
            // dazed, stunned or attacking speaks and true is returned. False means the list was
            // empty or no pick qualified.
            for (int retry = 0; retry < 100; retry++)
            {
                int target = UnityEngine.Random.Range(0, instance.ais.Count);
                if (instance.ais[target] != null && !instance.ais[target].guy.dead
                    && !instance.ais[target].guy.IsDazed
                    && !instance.ais[target].guy.IsStunned
                    && !instance.ais[target].guy.IsAttacking)
                {
                    instance.ais[target].guy.Speak(clip, false, expression);
                    return true;
                }
            }
        }
        return false;
    }

    public static void EveryoneSay(string clip, Head.Expression expression)
    {
        if (instance.ais != null && instance.ais.Count > 0)
        {
            // Same eligibility filter as SomeoneSay, applied to every registered enemy in order.
            for (int target = 0; target < instance.ais.Count; target++)
            {
                if (instance.ais[target] != null && !instance.ais[target].guy.dead
                    && !instance.ais[target].guy.IsDazed
                    && !instance.ais[target].guy.IsStunned
                    && !instance.ais[target].guy.IsAttacking)
                {
                    instance.ais[target].guy.Speak(clip, false, expression);
                }
            }
        }
    }

    public void AddAI(EnemyAI ai)
    {
        // Contains keeps each enemy registered once, so a repeated call adds nothing.
        if (!ais.Contains(ai))
            ais.Add(ai);
    }

    public void AddCrabAI(CrabAI ai)
    {
        // Same duplicate guard for crabs.
        if (!crabs.Contains(ai))
            crabs.Add(ai);
    }
}

/*
 * Drives a two-jaw claw from triggerAmt. Each physics step, RunGrab turns triggerAmt into target
 * rotations for both claw joints, and RunAnimation then eases the trigger model and cogs toward
 * matching poses. While triggerAmt is above 0.25 and both jaws touch the same non-kinematic body,
 * a FixedJoint welds that body to the claw. Squeezing above 0.9 for just over 1.5 seconds tries to
 * chop it at damagePoint, and easing to 0.25 or below releases it. gripJoint and grippedObject are
 * reconciled at the start of every grab pass, so losing either one clears the other.
 */
using UnityEngine;


public class CrabCaestus : GrabHand
{

    public Transform crankJointAnchorLeft;
    public Transform crankJointAnchorRight;
    public Transform clawBottom;
    public Transform clawTop;
    public Transform damagePoint;
    public CrabCaestusClaw topClaw;
    public CrabCaestusClaw botClaw;
    public Rigidbody grippedObject;

    float crankMax = 15;
    float crankConsumeSpeed = 1;
    float openSpeed = 370f;
    float closeSpeed = 1280f;
    bool opening;
    /// <summary>
    /// Press amount that drives both the grip and the animation; nothing in this class writes it.
    /// Quaternion.Lerp clamps it to 0..1 for the visuals, but the joint targets in RunGrab use it
    /// unclamped.
    /// </summary>
    public float triggerAmt;
    float accelM;

    Joint baseJoint;
    /// <summary>
    /// FixedJoint added at runtime to weld the held body; it exists only while something is
    /// gripped.
    /// </summary>
    Joint gripJoint;

    public Transform triggerTransform;

    /// <summary>
    /// Captured once in Start and written back in OnEnable so the jaws return to their rest pose
    /// when the claw is reactivated.
    /// </summary>
    public Vector3 topDefaultPos;
    public Vector3 botDefaultPos;

    /// <summary>
    /// cogs1 turn toward 180 degrees as the trigger rises while cogs2 turn toward 0, so the two
    /// sets spin against each other.
    /// </summary>
    public Transform[] cogs1;
    public Transform[] cogs2;

    Quaternion topDefaultRot;
    Quaternion botDefaultRot;

    /// <summary>
    /// On first activation OnEnable runs before Start, so this flag stops it from writing defaults
    /// that have not been captured yet.
    /// </summary>
    bool haveInitialized = false;

    /// <summary>
    /// Seconds of full squeeze accumulated toward the next chop attempt; it drains when the squeeze
    /// eases.
    /// </summary>
    float damageThreshold;

    Rigidbody ignoredCollisionsWith;

    void Start()
    {
        ownerFist = GetComponentInParent<Fist>();
        baseJoint = GetComponent<Joint>();

        topDefaultRot = topClaw.transform.localRotation;
        botDefaultRot = botClaw.transform.localRotation;
        topDefaultPos = topClaw.transform.localPosition;
        botDefaultPos = botClaw.transform.localPosition;

        haveInitialized = true;
    }

    protected override void FixedUpdate()
    {
        RunGrab();
        RunAnimation();
    }

    void OnEnable()
    {
        if (haveInitialized)
        {
            topClaw.transform.localRotation = topDefaultRot;
            botClaw.transform.localRotation = botDefaultRot;
            topClaw.transform.localPosition = topDefaultPos;
            botClaw.transform.localPosition = botDefaultPos;
            // Switching each claw object off and on right after the reset makes its components see
            // a fresh disable and enable at the rest pose.
            topClaw.gameObject.SetActive(false);
            topClaw.gameObject.SetActive(true);
            botClaw.gameObject.SetActive(false);
            botClaw.gameObject.SetActive(true);
        }
    }

    void RunAnimation()
    {
        // The trigger model tilts from 0 to -80 degrees about X, at most 480 degrees per second;
        // with a 0.02 s step that is 9.6 degrees per step, which smooths sudden jumps in
        // triggerAmt.
        Quaternion minRotation = Quaternion.Euler(0, 0, 0);
        Quaternion maxRotation = Quaternion.Euler(-80, 0, 0);

        Quaternion rot = Quaternion.Lerp(minRotation, maxRotation, triggerAmt);
        triggerTransform.localRotation = Quaternion.RotateTowards(triggerTransform.localRotation, rot, 480 * Time.deltaTime);

        minRotation = Quaternion.Euler(0, 0, 0);
        // Lerping from identity to a 180 degree turn gives 90 degrees at triggerAmt 0.5. At 1,
        // cogs1 aim at 180 while cogs2 return to 0.
        maxRotation = Quaternion.Euler(180, 0, 0);

        foreach (Transform cog in cogs1)
        {
            rot = Quaternion.Lerp(minRotation, maxRotation, triggerAmt);
            cog.localRotation = Quaternion.RotateTowards(cog.localRotation, rot, 720 * Time.deltaTime);
        }

        foreach (Transform cog in cogs2)
        {
            rot = Quaternion.Lerp(minRotation, maxRotation, 1f - triggerAmt);
            cog.localRotation = Quaternion.RotateTowards(cog.localRotation, rot, 720 * Time.deltaTime);
        }
    }

    void RunGrab()
    {
        // At triggerAmt 0 the top jaw targets 35 degrees about Y and the bottom jaw -35. At 1 they
        // target -10 and 10, so a full press swings both jaws past each other's rest line.
        topClaw.joint.targetRotation = Quaternion.Euler(0f, -10f + 45f * (1f - triggerAmt), 0f);
        botClaw.joint.targetRotation = Quaternion.Euler(0f, 10f - 45f * (1f - triggerAmt), 0f);

        // A joint with no tracked body is destroyed, and a tracked body whose joint is gone (for
        // example after OnJointBreak) is forgotten. Destroy is deferred, so the second check
        // cannot fire on the same step as the first.
        if (gripJoint != null && grippedObject == null)
        {
            Destroy(gripJoint);
        }

        if (gripJoint == null && grippedObject != null)
        {
            grippedObject = null;
        }

        if (triggerAmt > 0.25f)
        {
            if (grippedObject == null)
            {
                CheckGripObject();
            }

            // With a body held above 0.9, about 76 steps of 0.02 s push the timer past 1.5.
            // CheckDamage then runs and the count restarts from 0.
            if (triggerAmt > 0.9f && grippedObject != null)
            {
                damageThreshold += Time.deltaTime;
                if (damageThreshold > 1.5f)
                {
                    damageThreshold = 0f;
                    CheckDamage();
                }
            }
            else
            {
                // The timer drains and is clamped to 0..1, so squeezing again starts from at most
                // one second of credit; for example, 1.4 minus a 0.02 step becomes 1.0.
                damageThreshold = Mathf.Clamp01(damageThreshold -= Time.deltaTime);
            }
        }
        else
        {
            damageThreshold = 0;
            if (grippedObject != null)
            {
                ReleaseGrippedObject();
            }
        }
    }

    void CheckDamage()
    {
        // Cuts only bodies that carry both a DamageRelay and a Choppable that allows chopping and
        // has not been chopped yet. The cut is made at damagePoint along the claw's up axis, and
        // the sound and blood play only when ChopScript.Chop reports success.
        if(grippedObject != null)
        {
            if(grippedObject.GetComponent<DamageRelay>() != null)
            {
                if (grippedObject.GetComponent<Choppable>() != null && grippedObject.GetComponent<Choppable>().canBeChopped && !grippedObject.GetComponent<Choppable>().hasBeenChopped)
                {
                    if (ChopScript.Chop(grippedObject.GetComponent<Choppable>(), damagePoint.position, transform.up, gameObject))
                    {
                        LansaTor.SoundController.PlaySoundEffect("CutLimb", 0.75f, transform.position);
                        BloodController.CreateSliceImpact(damagePoint.position, transform.up);
                        BloodController.SpawnBlood(damagePoint.position, transform.right, 15f, 3f, 8, 1.5f, Vector3.zero);
                    }
                }
            }
        }
    }

    void TemporarilyIgnoreCollision()
    {
        ignoredCollisionsWith = grippedObject;
        Collider[] cols = grippedObject.GetComponentsInChildren<Collider>();
        foreach (Collider col in cols)
        {
            Physics.IgnoreCollision(topClaw.GetComponentInChildren<Collider>(), col);
        }
        Invoke("ReactivateCollisions", 0.2f);
    }

    void ReactivateCollisions()
    {
        Collider[] cols = ignoredCollisionsWith.GetComponentsInChildren<Collider>();
        foreach (Collider col in cols)
        {
            Physics.IgnoreCollision(topClaw.GetComponentInChildren<Collider>(), col, false);
        }
        ignoredCollisionsWith = null;
    }

    /// <summary>
    /// A body qualifies only when it appears in both jaws' contact lists and is not kinematic. If
    /// several bodies qualify, the last match in topClaw's list wins.
    /// </summary>
    void CheckGripObject()
    {
        Rigidbody foundRb = null;
        foreach (Rigidbody trb in topClaw.collidingRigidbodies)
        {
            if (!trb.isKinematic)
            {
                foreach (Rigidbody brb in botClaw.collidingRigidbodies)
                {
                    if (!brb.isKinematic)
                    {
                        if (brb == trb)
                        {
                            foundRb = brb;
                        }
                    }
                }
            }
        }

        if (foundRb != null)
        {
            GripObject(foundRb);
        }
    }

    /// <summary>
    /// Unity calls this for any joint on this GameObject that breaks, including the one fetched as
    /// baseJoint. It only clears grippedObject; no Grabbable.LetGo is sent here.
    /// </summary>
    void OnJointBreak(float force)
    {
        Debug.Log("Grip slipped: " + force);
        grippedObject = null;
    }

    void GripObject(Rigidbody rb)
    {
        Debug.Log("gripping " + rb.name);
        gripJoint = gameObject.AddComponent<FixedJoint>();
        gripJoint.connectedBody = rb;
        // A break force of one million lets the weld snap under extreme load, which routes through
        // OnJointBreak.
        gripJoint.breakForce = 1000000f;

        if (rb.GetComponent<Grabbable>() != null)
        {
            rb.GetComponent<Grabbable>().Grabbed(this);
        }

        grippedObject = rb;
    }

    /// <summary>
    /// Grabbable.LetGo is sent only while a grip joint still exists; the trailing check clears
    /// grippedObject when the joint was already gone.
    /// </summary>
    void ReleaseGrippedObject()
    {
        if (gripJoint != null)
        {
            Destroy(gripJoint);
            if (grippedObject != null)
            {
                if (grippedObject.GetComponent<Grabbable>() != null)
                {
                    grippedObject.GetComponent<Grabbable>().LetGo(this);
                }
            }
            grippedObject = null;
        }
        if (grippedObject != null)
        {
            grippedObject = null;
        }
    }
}

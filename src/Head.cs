/*
 * Drives a character's face and head parts. SetExpression picks target weights for the smile,
 * shocked, angry and lower-eyelid blend shapes. FixedUpdate calls RunExpressions to ease the mesh
 * toward those targets and to aim the eyes. A separate coroutine blinks only while the face is
 * neutral and the owner is neither stunned nor dazed. Damage knocks teeth out and can pop the
 * eyes. Chopping and CloseEyes detach or free parts and stop the animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Head : SeverableLimb
{
    public Renderer skullRenderer;
    public Transform leftEyelidBone;
    public Transform rightEyelidBone;

    /*
    Set up expression
    */
    public enum Expression { Neutral, Smile, Shocked, Angry, Effort}
    private float expressionTimeout;
    private Expression currentExpression = Expression.Neutral;
    public GameObject moustache;
    private float smileAmt = 0;
    private float shockedAmt = 0;
    private float angryAmt = 0;
    private float bottomEyelidsAmt = 0;
    /// <summary>
    /// A timeout of zero or less, the default -1, keeps the expression until another call replaces
    /// it. A positive timeout counts down in RunExpressions and then reverts the face to Neutral.
    /// </summary>
    public void SetExpression(Expression expression, float timeOut = -1)
    {
        currentExpression = expression;
        expressionTimeout = timeOut;

        // Every weight is reset first, so each expression sets only the shapes it uses and the
        // rest relax to zero.
        smileAmt = shockedAmt = angryAmt = bottomEyelidsAmt = 0;

        switch (currentExpression)
        {
            case Expression.Smile:
                smileAmt = 100;
                shockedAmt = 50;
                break;
            case Expression.Shocked:
                shockedAmt = 100;
                break;
            case Expression.Angry:
                angryAmt = 100;
                break;
            case Expression.Effort:
                angryAmt = 50;
                bottomEyelidsAmt = 100;
                break;
            case Expression.Neutral:
                // Neutral is re-rolled to a random mild frown and eyelid droop each time it is
                // set.
                angryAmt = UnityEngine.Random.Range(0f, 50f);
                bottomEyelidsAmt = UnityEngine.Random.Range(0f, 50f);
                break;
            default:
                break;
        }
    }

    /*
    Update this head's expression
    */
    private void RunExpressions()
    {
        if (expressionTimeout > 0)
        {
            expressionTimeout -= Time.deltaTime;
            if (expressionTimeout <= 0)
            {
                // The timeout passed here means Neutral itself expires after 0.1 to 3 seconds and
                // re-rolls, so idle faces keep shifting slightly.
                SetExpression(Expression.Neutral, UnityEngine.Random.Range(0.1f, 3f));
            }
        }

        if (owner.IsStunned || owner.IsDazed)
        {
            // While stunned or dazed, the eyelids oscillate between 0 and 60 at unrelated rates,
            // so the two eyes droop out of step.
            float lEyeValue = Mathf.Sin(Time.time * 10) * 30 + 30;
            float rEyeValue = Mathf.Cos(Time.time * 8.3f) * 30 + 30;

            owner.meshRenderer.SetBlendShapeWeight(leftEyeBlendshapeIndex, lEyeValue);
            owner.meshRenderer.SetBlendShapeWeight(rightEyeBlendShapeIndex, rEyeValue);

            float shockedVal = Mathf.Sin(Time.time * (10 - 3.8715f)) * 30 + 30;
            owner.meshRenderer.SetBlendShapeWeight(shockedBlendshape, shockedVal);

        }
        else
        {
            float curSmile = owner.meshRenderer.GetBlendShapeWeight(smileBlendshape);
            // Each weight moves a fixed fraction of the remaining gap each step. At a 0.02 s step,
            // smile closes 12% of the gap per step and angry closes 16%.
            owner.meshRenderer.SetBlendShapeWeight(smileBlendshape, Mathf.Lerp(curSmile, smileAmt, Time.deltaTime * 6));

            curSmile = owner.meshRenderer.GetBlendShapeWeight(shockedBlendshape);
            owner.meshRenderer.SetBlendShapeWeight(shockedBlendshape, Mathf.Lerp(curSmile, shockedAmt, Time.deltaTime * 7));

            curSmile = owner.meshRenderer.GetBlendShapeWeight(angryBlendshape);
            owner.meshRenderer.SetBlendShapeWeight(angryBlendshape, Mathf.Lerp(curSmile, angryAmt, Time.deltaTime * 8));

            curSmile = owner.meshRenderer.GetBlendShapeWeight(bottomEyelids);
            owner.meshRenderer.SetBlendShapeWeight(bottomEyelids, Mathf.Lerp(curSmile, bottomEyelidsAmt, Time.deltaTime * 6));
        }
    }



    /*
    Jaw handling
    */
    public bool jawActive = true;

    /// <summary>
    /// Relaxing hands the jaw to physics; EnableJaw makes it kinematic again.
    /// </summary>
    public void RelaxJaw()
    {
        jawRigidbody.isKinematic = false;
        jawActive = false;
    }

    public void EnableJaw()
    {
        jawActive = true;
        jawRigidbody.isKinematic = true;
    }



    /*
    Clean up eyes when destroyed
    */
    public void OnDestroy()
    {
        // The Unity null checks cover eyes that are already destroyed.
        if (leftEye != null)
            Destroy(leftEye.gameObject);

        if (rightEye != null)
            Destroy(rightEye.gameObject);
    }

    public void CloseEyes()
    {
        owner.meshRenderer.SetBlendShapeWeight(leftEyeBlendshapeIndex, 100);
        owner.meshRenderer.SetBlendShapeWeight(rightEyeBlendShapeIndex, 100);
        owner.meshRenderer.SetBlendShapeWeight(smileBlendshape, 0);
        owner.meshRenderer.SetBlendShapeWeight(shockedBlendshape, 0);
        owner.meshRenderer.SetBlendShapeWeight(angryBlendshape, 0);

        // This also ends EyeBlinkCoroutine, so the eyes stay shut.
        StopAllCoroutines();
        jawRigidbody.isKinematic = false;
    }


    public Eye leftEye;
    public Eye rightEye;

    /*
    Blinking state
    */
    private float blinkDelay;
    private float blinkStartZRot;
    private float blinkRotationAmount = 30;
    /// <summary>
    /// The default blend shape slots are 3 to 8. Start remaps them to 0 to 5 for Giant and
    /// ShoulderLackey owners, except in pinata mode.
    /// </summary>
    private int smileBlendshape = 6;

    private int shockedBlendshape = 4;
    private int angryBlendshape = 5;
    private int bottomEyelids = 3;
    private int leftEyeBlendshapeIndex = 7;
    private int rightEyeBlendShapeIndex = 8;

    public Transform leftEyeHolder;
    public Transform rightEyeHolder;


    public GameObject skull;
    public GameObject shatteredSkull;
    public GameObject jawBone;
    public Transform jawAttachPoint;
    public Transform skullAttachPoint;
    public Rigidbody jawRigidbody;

    public List<GameObject> teeth;

    float blinkSpeed = 2000;

    private void Start()
    {
        // The random first delay keeps heads spawned together from blinking in sync.
        blinkDelay = UnityEngine.Random.Range(0f, 1.5f);
        StartCoroutine(EyeBlinkCoroutine());

        if (!Options.Instance.pinataMode)
        {
            if (owner.type == SpecialEnemyType.Giant || owner.type == SpecialEnemyType.ShoulderLackey)
            {
                leftEyeBlendshapeIndex = 0;
                rightEyeBlendShapeIndex = 1;
                smileBlendshape = 2;
                angryBlendshape = 3;
                shockedBlendshape = 4;
                bottomEyelids = 5;
            }
        }
    }

    public void GetChopped(Vector3 slicePoint, Vector3 sliceNormal, Transform parentTransform)
    {
        leftEye.Detach();
        rightEye.Detach();

        // The skull is destroyed and the jaw is pinned at the attach point with zeroed local
        // position and rotation.
        Destroy(skull.gameObject);

        Transform jawAttachBone = GetComponent<Choppable>().parentBoneTransform;

        jawBone.transform.parent = jawAttachPoint;
        jawBone.transform.localPosition = Vector3.zero;
        jawBone.transform.localRotation = Quaternion.identity;
    }

    /*
    Eye and blink controls
    */
    float stunnedEyeRotationCounter;
    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (!owner.dead)
        {
            RunExpressions();

            if (owner.IsStunned || owner.IsDazed)
            {
                // The counter advances 10 radians per second. Each eye looks at a point 7 units
                // ahead that circles with radius 3, with sine and cosine swapped between eyes so
                // they roll out of phase.
                stunnedEyeRotationCounter += Time.deltaTime * 10;

                if (leftEye.CanLook)
                {
                    leftEyeHolder.transform.LookAt(leftEyeHolder.transform.position + transform.forward * 7 + transform.right * Mathf.Sin(stunnedEyeRotationCounter) * 3 + transform.up * Mathf.Cos(stunnedEyeRotationCounter) * 3);
                }

                if (rightEye.CanLook)
                {
                    rightEyeHolder.transform.LookAt(rightEyeHolder.transform.position + transform.forward * 7 + transform.right * Mathf.Cos(stunnedEyeRotationCounter) * 3 + transform.up * Mathf.Sin(stunnedEyeRotationCounter) * 3);
                }
            }
            else if (!GameController.IsInCombatScene)
            {
                // Outside combat scenes, the eyes follow the main camera.
                if (leftEye.CanLook)
                    leftEyeHolder.LookAt(Camera.main.transform.position);

                if (rightEye.CanLook)
                    rightEyeHolder.LookAt(Camera.main.transform.position);
            }
            else
            {
                if (leftEyeHolder == null)
                {
                    Debug.Log("??");

                }
                if (owner == null)
                {
                    Debug.Log("???");

                }
                if (owner.AI == null)
                {
                    Debug.Log("????");

                }
                if (owner.AI.target == null)
                {
                    Debug.Log("?????");

                }

                // In combat the eyes track the AI target and stay put when there is none.
                if (leftEye.CanLook && owner.AI.target != null)
                    leftEyeHolder.LookAt(owner.AI.target.position);

                if (rightEye.CanLook && owner.AI.target != null)
                    rightEyeHolder.LookAt(owner.AI.target.position);
            }
        }
    }

    IEnumerator EyeBlinkCoroutine()
    {
        // The loop ends once the owner dies, which ends blinking for good.
        while (!owner.dead)
        {
            //Standard IEnumerator waiting loop
            while (blinkDelay > 0)
            {
                blinkDelay -= Time.deltaTime;
                yield return null;
            }

            float blinkAmount = 0;

            // Blinks wait until the face is neutral and the owner is neither stunned nor dazed.
            while (currentExpression != Expression.Neutral || owner.IsStunned || owner.IsDazed)
            {
                yield return null;
            }

            // At 2000 weight per second and 50 frames per second, each step adds 40, so closing
            // takes about three frames. The eyes then hold shut for 0.1 s before opening at the
            // same rate.
            while (blinkAmount < 100f)
            {
                owner.meshRenderer.SetBlendShapeWeight(leftEyeBlendshapeIndex, blinkAmount);
                owner.meshRenderer.SetBlendShapeWeight(rightEyeBlendShapeIndex, blinkAmount);

                blinkAmount += (Time.deltaTime * blinkSpeed);

                yield return null;
            }

            yield return new WaitForSeconds(0.1f);

            while (blinkAmount > 0f)
            {
                owner.meshRenderer.SetBlendShapeWeight(leftEyeBlendshapeIndex, blinkAmount);
                owner.meshRenderer.SetBlendShapeWeight(rightEyeBlendShapeIndex, blinkAmount);

                blinkAmount -= (Time.deltaTime * blinkSpeed);
                yield return null;
            }


            // The final write clears any overshoot left by the last step.
            owner.meshRenderer.SetBlendShapeWeight(leftEyeBlendshapeIndex, 0);
            owner.meshRenderer.SetBlendShapeWeight(rightEyeBlendShapeIndex, 0);

            blinkDelay = UnityEngine.Random.Range(1f, 7.5f);
        }
    }

    internal void DisplayHeadDamage(Vector3 force, float damage, Vector3 hitPos)
    {
        // One tooth is lost per 5 damage, rounded up. For example, 12 damage runs i = 0, 1, 2 and
        // launches 3 teeth. Removing each tooth from the list stops it from launching twice and
        // ends the loop's effect once none remain.
        for (int i = 0; i < damage / 5; i++)
        {
            if (teeth.Count > 0)
            {
                GameObject tooth = teeth[UnityEngine.Random.Range(0, teeth.Count)];
                teeth.Remove(tooth);
                BloodController.LaunchTooth(tooth, force * 0.2f, hitPos);
            }
        }

        // Hits over 12.5 damage get one 25% roll outside pinata mode. On success, every eye within
        // 0.75 units that can still look pops out, so both can go at once.
        if (damage > 12.5f)
        {
            float rdist = Vector3.Distance(hitPos, rightEye.transform.position);
            float ldist = Vector3.Distance(hitPos, leftEye.transform.position);

            if (UnityEngine.Random.value < 0.25f && !Options.Instance.pinataMode)
            {
                if (rdist < 0.75f && rightEye.CanLook)
                {
                    rightEye.Popout();
                }
                if (ldist < 0.75f && leftEye.CanLook)
                {
                    leftEye.Popout();
                }
            }
        }
    }
}

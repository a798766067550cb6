/*
 * Animates a heart torn out of an enemy. Start shows the standard or pinata mesh. Remove sets the
 * beat count from the owner's health. FixedUpdate then detaches the heart onto its own grabbable
 * rigidbody and pulses it, with each beat spraying blood from every spurt point.
 */
using UnityEngine;

public class Heart : MonoBehaviour
{
    public bool hasBeenRemoved = false;

    Enemy owner;

    public ParticleSystem removalBloodSpurtParticles;
    public ParticleSystem removalCandySpurtParticles;

    public GameObject meshStandard;
    public GameObject meshPinata;
    GameObject activeMesh;

    public Transform[] spurtPoints;

    private void Start()
    {
        owner = GetComponentInParent<Enemy>();
        if (Options.Instance.pinataMode)
        {
            meshStandard.gameObject.SetActive(false);
            meshPinata.gameObject.SetActive(true);
            activeMesh = meshPinata;
        }

        else
        {
            meshStandard.gameObject.SetActive(true);
            meshPinata.gameObject.SetActive(false);
            activeMesh = meshStandard;
        }
    }

    int spurtsLeft = 0;
    float heartBeatDelay = 0;
    FixedJoint fj;
    Rigidbody stuckTo;

    float spurtPower = 0;
    float spurtDelay = 0;

    float heartPower = 0;

    public void Remove(Rigidbody stuckTo)
    {
        // The spurt count is health divided by 6, truncated. For example, 40 health gives 6 beats.
        spurtsLeft = (int)(owner.health / 6);
        heartBeatDelay = owner.heartRate;
        hasBeenRemoved = true;
        heartPower = 0.5f + (spurtsLeft) * 0.2f;
        this.stuckTo = stuckTo;
    }

    float jointBreakDelay = 0.2f;
    private void FixedUpdate()
    {
        // A 0.2 s delay runs before the heart gets physics. The delay goes negative once the joint
        // is made, so this block runs once even if the joint later breaks and fj becomes null.
        if (hasBeenRemoved && fj == null && jointBreakDelay > 0)
        {
            jointBreakDelay -= Time.deltaTime;

            if(jointBreakDelay < 0)
            {
                Rigidbody heartRB = gameObject.AddComponent<Rigidbody>();
                heartRB.mass = 0.25f;

                GetComponent<Grabbable>().isCurrentlyGrabbale = true;
                GetComponent<Grabbable>().grabRigidbody = heartRB;

                transform.parent = null;
                gameObject.layer = LayerMask.NameToLayer("Default");
                fj = gameObject.AddComponent<FixedJoint>();
                fj.connectedBody = stuckTo;
                // The heart stays joined to the ripping body until about 2500 force breaks the
                // joint.
                fj.breakForce = 2500;
            }
        }


        if (hasBeenRemoved && heartBeatDelay <= 0 && spurtsLeft > 0)
        {
            spurtsLeft--;
            // Beat strength falls with the beats left: 5 left gives 1.1, 0 left gives 0.6, capped
            // at 1.25. The mesh swells to 1 + power * 0.25 and then eases back to full scale.
            heartPower = Mathf.Clamp(0.6f + (spurtsLeft * 0.1f), 0.6f, 1.25f);
            activeMesh.transform.localScale = Vector3.one * (1 + heartPower * 0.25f);
            spurtPower = heartPower;
            spurtDelay = 0;

            if (owner == null)
            {
                Destroy(gameObject);
            }

            else
            {
                heartBeatDelay = owner.heartRate;
            }
        }
        else
        {
            activeMesh.transform.localScale = Vector3.Lerp(activeMesh.transform.localScale, Vector3.one, Time.deltaTime * 20);
            // A higher power drains the delay faster, so strong beats come sooner. Before Remove,
            // the power is 0, so nothing counts down.
            heartBeatDelay -= Time.deltaTime * heartPower;
        }

        if (spurtPower > 0)
        {
            spurtDelay -= Time.deltaTime;

            if (spurtDelay <= 0)
            {
                for (int i = 0; i < spurtPoints.Length; i++)
                {
                    BloodController.SpawnBloodNoRandom(spurtPoints[i].position, spurtPoints[i].forward, spurtPower * 30 * heartPower, 0.2f, 1, spurtPower * heartPower);
                }

                // One burst fires every 0.05 s, each 0.075 weaker. A beat at power 1.1 gives 15
                // bursts.
                spurtDelay = 0.05f;
                spurtPower -= 0.075f;
            }
        }
    }
}

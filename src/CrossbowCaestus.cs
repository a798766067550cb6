/*
 * Runs a wrist-mounted crossbow that is loaded by turning a grabbable crank or by holding fire,
 * and that launches a bolt prefab once fully loaded. crankedM is the shared load level from 0 to
 * 1: FixedUpdate raises it from the crank's change in rotation, HoldFire raises it over time, and
 * Fire resets it to 0. RunAnimation scrubs the loading animation and gear by crankedM until it
 * reaches 1. The crank joint turns freely only while the crank is held and is locked otherwise.
 */
using UnityEngine;


public class CrossbowCaestus : MonoBehaviour
{
    public Grabbable crank;
    public ConfigurableJoint crankJoint;
    public Animator crossbowAnimator;
    public Arrow boltPrefab;

    Quaternion lastRotation;

    public Transform animGear;
    public Transform mountLeftHand;
    GvrAudioSource audioSource;

    public GameObject flipMesh;

    public float fireVelocity = 250f;
    public Transform fireTransform;

    /// <summary>
    /// Load gained per degree of crank turn; 720 degrees takes an empty crossbow to full.
    /// </summary>
    public float rotationToCrankM = (1f/720f);
    float crankToAnimM = 10f;
    public float crankedM;

    public bool testFire;

    Fist ownerFist;

    void Start()
    {
        ownerFist = GetComponentInParent<Fist>();
        // On a left fist the weapon moves to the left mount and its mesh is mirrored on X.
        if (ownerFist.left)
        {
            transform.position = mountLeftHand.position;
            flipMesh.transform.localScale = new Vector3(-1, 1, 1);
        }
        audioSource = GetComponent<GvrAudioSource>();
    }

    bool ReadyToFire
    {
        get
        {
            // crankedM is always clamped to 0..1 before this is read, so this means exactly full.
            return crankedM >= 1;
        }
    }

    void FixedUpdate()
    {
        RunAnimation();

        if (testFire)
        {
            testFire = false;
            Fire();
        }

        if (crank.IsGrabbed)
        {
            crankJoint.angularXMotion = ConfigurableJointMotion.Free;
            // Quaternion.Angle is unsigned, so turning either way loads. The step is capped at 480
            // degrees per second of unscaled time; if 0.02 s passed, the cap is 9.6 degrees, which
            // adds about 0.013 load.
            float magnitude = Mathf.Clamp(Quaternion.Angle(crank.transform.localRotation, lastRotation), 0, 480 * Time.unscaledDeltaTime);
            lastRotation = crank.transform.localRotation;

            if (!ReadyToFire)
            {
                float lastCrankedM = crankedM;
                crankedM = Mathf.Clamp01(crankedM + (rotationToCrankM * magnitude));
                // A click plays whenever the load crosses a tenth; for example, 0.19 to 0.21 moves
                // the bucket from 1 to 2.
                if (((int)(lastCrankedM / 0.1f)) != ((int)(crankedM / 0.1f)))
                {
                    audioSource.Play();
                }

                //  Just loaded the crossbow
                if (ReadyToFire)
                {
                    LoadCrossbow();
                        LansaTor.SoundController.PlaySoundEffect("CrossbowLoad", 0.4f, transform.position);
                }
            }
        }
        else
        {
            crankJoint.angularXMotion = ConfigurableJointMotion.Locked;
        }

        //  Indicate whether the crossbow is loaded or not
        if (ReadyToFire)
        {
            Debug.DrawRay(fireTransform.position, fireTransform.forward, Color.red);
            Debug.DrawRay(fireTransform.position, transform.forward, Color.white);
        }
    }

    void LoadCrossbow()
    {
        
    }

    public void HoldFire()
    {
        if (!ReadyToFire)
        {
            // Holding fire adds 0.2 load per second, so an empty crossbow fills in 5 seconds.
            crankedM = Mathf.Clamp01(crankedM + (0.2f * Time.deltaTime));
            if (ReadyToFire)
            {
                LoadCrossbow();
                LansaTor.SoundController.PlaySoundEffect("CrossbowLoad", 0.4f, transform.position);
            }
        }
    }

    /// <summary>
    /// Does nothing unless full. It resets the load, spawns a bolt at fireTransform, gives the bolt
    /// and every child rigidbody fireVelocity along fireTransform.forward, and makes the bolt's
    /// colliders ignore the owner's punch fist and the player head.
    /// </summary>
    public void Fire()
    {
        if (ReadyToFire)
        {
            crossbowAnimator.Play("Shoot");
            crankedM = 0;
            Arrow bolt = Instantiate(boltPrefab, fireTransform.position, fireTransform.rotation);
            bolt.GetComponent<Rigidbody>().velocity = fireTransform.forward * fireVelocity;
            bolt.Fire();
            // The spawned bolt gets a DespawnTracker component.
            bolt.gameObject.AddComponent<DespawnTracker>();

            Rigidbody[] rbs = bolt.GetComponentsInChildren<Rigidbody>();
            foreach (Rigidbody rb in rbs)
            {
                rb.velocity = fireTransform.forward * fireVelocity;
            }

            Collider[] colliders = bolt.GetComponentsInChildren<Collider>();
            foreach (Collider collider in colliders)
            {
                Physics.IgnoreCollision(ownerFist.punchFist.GetComponent<Collider>(), collider);
                Physics.IgnoreCollision(collider, GameController.PlayerHead.GetComponent<Collider>());
                Physics.IgnoreCollision(collider, GameController.PlayerHead.GetComponent<Collider>());
                Physics.IgnoreCollision(collider, GameController.PlayerHead.GetComponent<Collider>());
            }
            LansaTor.SoundController.PlaySoundEffect("CrossbowFire", 0.5f, transform.position);
        }
    }

    void RunAnimation()
    {
        // While loading, the Anim state is held at normalized time crankedM, and the gear turns
        // one full circle over a full load; at full load neither is updated.
        if (!ReadyToFire)
        {
            crossbowAnimator.Play("Anim", 0, crankedM);
            animGear.localRotation = Quaternion.Euler(360f * crankedM, 0, 0);
        }
    }
}

/*
 * Moves a blood drop under gravity while it shrinks and faces its direction of travel, and every
 * so often casts a ray along its velocity against the blood layer. On a hit it can paint a blob on
 * a BloodSprayableSurface when persistent blood is on. A large, fast drop bounces off instead, and
 * any other drop may play a sound, with sounds getting rarer as more drops exist. Each hit
 * schedules the drop's removal, and BloodController is told whenever a drop is destroyed. Without
 * a Launch call the velocity starts at zero, so the drop falls from rest.
 */
using UnityEngine;

public class BloodDrop : MonoBehaviour
{
    protected Vector3 velocity = Vector3.zero;
    protected float currentScale = 0.2f;
    public float endScale = 0.04f;
    public float bloodDrawRadius;
    public float shrinkSpeed = .05f;
    protected LayerMask bloodLayer;
    Collider[] cols = new Collider[4];

    private float wallSprayDelay;

    private BloodSprayableSurface lastBloodSurface;
    private RaycastHit lastBloodSurfaceHit;
    private float lastBloodSurfaceSize;

    bool havePlayedSound = false;
    bool haveReflected = false;
    public float reflectVel;

    void OnDestroy()
    {
        BloodController.NotifyBloodDropDeath(this);
    }

    void Start()
    {
        // The starting scale is read from the z axis only, while later frames set all three axes
        // to the same value.
        currentScale = this.transform.localScale.z;
        wallSprayDelay = Random.Range(0f, 0.1f);
        bloodLayer = BloodController.BloodLayer;
    }

    public void Launch(Vector3 velocity)
    {
        this.velocity = velocity;
        SetAngle();
    }

    protected void SetAngle()
    {
        if (velocity != Vector3.zero)
        {
            transform.forward = velocity;
        }
    }

    void Update()
    {
        if (Time.timeScale == 0)
            return;
        float td;
        td = Time.deltaTime;

        // Gravity is added before the slow-motion check, so below a time scale of 0.05 the
        // velocity keeps building but the drop does not move.
        velocity += Physics.gravity * td; // update gravity

        if (Time.timeScale <= 0.05f) return;

        transform.Translate(velocity * td, Space.World);

        SetAngle();

        // Shrinking stops once the scale falls to 0.02 or below.
        if (currentScale > 0.02f)
        {
            currentScale -= shrinkSpeed * td;
            transform.localScale = Vector3.one * currentScale;
        }

        wallSprayDelay -= td;
        if (transform.position.y < -1f)
        {
            Destroy(gameObject);
        }
        if (wallSprayDelay < 0f)
        {

            // The next check waits longer as more drops exist, for example 0.016 * 4 + 100 * 0.001
            // + 0.01 = 0.174 s at 100 drops.
            wallSprayDelay = td * 4 + BloodController.BloodDropCount * 0.001f + 0.01f;
            RaycastHit hit;
            // The ray reaches as far as the drop will travel before the next check, plus a margin
            // from its size: at speed 10 and scale 0.1 that is 0.02 + 10 * 0.174 = 1.76.
            if (Physics.Raycast(transform.position, velocity, out hit, currentScale * 0.2f + velocity.magnitude * wallSprayDelay, bloodLayer))
            {
                if (Options.Instance.persistentBlood)
                {

                    if (hit.collider.gameObject.GetComponent<BloodSprayableSurface>() == null)
                    {
                        print(hit.collider.gameObject.name + " has no blood surface component");
                    }
                    else
                        hit.collider.gameObject.GetComponent<BloodSprayableSurface>().MakeBlob(hit, bloodDrawRadius * 0.2f, velocity);

                }

                if (!havePlayedSound)
                {

                    // A bounce keeps 20% of the speed and halves the scale, and it leaves
                    // havePlayedSound false, so a drop still faster than 20 can bounce again.
                    if ((currentScale > 0.2f) && velocity.magnitude > 20 && (BloodController.BloodDropCount < BloodController.MaxBloodDropCount))
                    {
                        velocity = Vector3.Reflect(velocity, hit.normal) * 0.2f;
                        currentScale *= 0.5f;
                    }
                    else
                    {
                        havePlayedSound = true;

                        // With 49 or fewer drops the chance is at least 1, so the sound always
                        // plays; with 199 drops it is 0.25.
                        if (Random.value < (50f / (BloodController.BloodDropCount + 1)))
                        {

                            LansaTor.SoundController.PlaySoundEffect("BloodDrop", 0.02f, transform.position, 225);
                        }
                    }
                }


                Destroy(gameObject, 0.3f);

            }

        }
    }
}

/*
 * Lowers a set of spike objects at staggered times once isLowering is set, then destroys the whole
 * gate. Start gives each spike a random delay, top speed and starting depth. FixedUpdate ramps
 * each spike's speed, moves it down, tracks which spikes have passed the finish depth and drives a
 * looping sound's volume from the spikes still moving.
 */
using UnityEngine;

public class Gate : MonoBehaviour
{
    public bool isLowering;
    public float lowerSpeed;
    public GameObject[] spikes, bases;

    public AudioSource gateAudioSource;

    /// <summary>
    /// Parallel arrays indexed like spikes and sized in Start.
    /// </summary>
    private float[] lowerDelays;
    private float[] lowerSpeeds;
    private float[] lowerMaxSpeeds;
    private bool[] finishedLowering;
    private float[] puffDelays;

    private bool havePlayedSound;

    void Start()
    {
        lowerDelays = new float[spikes.Length];
        lowerSpeeds = new float[spikes.Length];
        lowerMaxSpeeds = new float[spikes.Length];
        finishedLowering = new bool[spikes.Length];
        puffDelays = new float[spikes.Length];
        
        for (int i = 0; i < spikes.Length; i++)
        {
            lowerDelays[i] = Random.Range(0.0f, 1.25f);
            lowerMaxSpeeds[i] = Random.Range(7.5f, 12.5f);
        }

        for (int i = 0; i < spikes.Length; i++)
        {
            // Starts each spike up to 4 units lower, so the spikes differ in height and reach the
            // finish depth at different times.
            spikes[i].transform.position -= Vector3.up * Random.Range(0, 4.0f);
        }
    }

    void FixedUpdate()
    {
        if (isLowering)
        {
            // The loop starts once, on the first lowering step.
            if (!havePlayedSound)
            {
                havePlayedSound = true;
                gateAudioSource.Play();
            }
            
            bool areWeFinished = true;

            float averageSpeed = 0.0f;
            
            for (int i = 0; i < spikes.Length; i++)
            {
                lowerDelays[i] -= Time.deltaTime;
                if (lowerDelays[i] < 0)
                {
                    // Speed ramps by 1 unit per second every second, so a spike with top speed 10
                    // needs 10 s to reach it.
                    lowerSpeeds[i] = Mathf.MoveTowards(lowerSpeeds[i], lowerMaxSpeeds[i], Time.deltaTime);

                    // Translate moves the spike in its own local space.
                    spikes[i].transform.Translate(Vector3.down * Time.deltaTime * lowerSpeeds[i]);

                    // A spike below -27.5 local y is marked finished for good; it keeps moving but
                    // no longer counts toward the volume.
                    if (spikes[i].transform.localPosition.y < -27.5f)
                    {
                        finishedLowering[i] = true;
                    }
                    else
                    {
                        averageSpeed += lowerSpeeds[i] / lowerMaxSpeeds[i];
                    }
                }

                areWeFinished = areWeFinished && finishedLowering[i];
            }

            // Volume is 0.6 times the summed speed fractions of unfinished spikes over the total
            // spike count: four spikes with two moving at half speed give 0.6 × 1.0 / 4 = 0.15.
            gateAudioSource.volume = 0.6f * (averageSpeed / spikes.Length);
            
            // The instant-lower option ends the gate on the first lowering step, without the
            // finish sound.
            if (areWeFinished || Options.Instance.instantlyLowerGate)
            {
                gateAudioSource.Stop();
                if (!Options.Instance.instantlyLowerGate)
                {
                    LansaTor.SoundController.PlaySoundEffect("GateLowerFinish", 0.5f, transform.position);
                }
                Destroy(gameObject);
            }
        }
    }
}

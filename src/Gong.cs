/*
 * Plays a gong sound scaled to how hard the gong is hit and reports hits to the game controller at
 * most once per second. The static Ring lets other code ring the one registered gong.
 */
using UnityEngine;

public class Gong : MonoBehaviour
{
    /// <summary>
    /// Set by the most recently awakened gong; Ring does nothing while it is null.
    /// </summary>
    static Gong instance;

    /// <summary>
    /// Starts 5 s in the past so that the first hit counts immediately.
    /// </summary>
    float lastRingTime = -5;

    void Awake()
    {
        instance = this;
    }

    public static void Ring()
    {
        if (instance != null)
        {
            instance.RingInternal();
        }
    }

    void OnCollisionEnter(Collision col)
    {
        if (col.rigidbody != null)
        {
            // Impact score is relative speed times mass over 10: a 5 kg body hitting at 20 units
            // per second scores 10 and plays the soft sound, 15 up to 30 plays the medium sound,
            // and 30 or more plays the hard one.
            float magnitude = col.relativeVelocity.magnitude * col.rigidbody.mass / 10;
            if (magnitude < 15)
            {
                LansaTor.SoundController.PlaySoundEffect("GongSoft", 1.0f, transform.position);
            }
            else if (magnitude < 30)
            {
                LansaTor.SoundController.PlaySoundEffect("GongMed", 1.0f, transform.position);
            }
            else
            {
                LansaTor.SoundController.PlaySoundEffect("GongHard", 1.0f, transform.position);
            }

            // Limited to one report per second, however many hits arrive.
            if (Time.time - lastRingTime > 1.0f)
            {
                LansaTor.SoundController.PlaySoundEffect("GongHard", 1.0f, transform.position);
                lastRingTime = Time.time;
                GameController.GongWasRungByPlayer();
            }
        }
    }

    public void RingInternal()
    {
        // VelocityChange ignores the gong's mass, giving it a 50 unit per second push along its
        // back.
        GetComponent<Rigidbody>().AddForce(-transform.forward * 50, ForceMode.VelocityChange);
        LansaTor.SoundController.PlaySoundEffect("GongHard", 1.0f, transform.position);
    }
}

/*
 * Makes an eye twitch: after random delays of up to twitchDelayMax it picks a target within 45° of
 * its starting local rotation. It then turns toward that target at eyeRollSpeed degrees per
 * second.
 */
using UnityEngine;

public class BadgerEyeTwitch : MonoBehaviour
{
    Quaternion targetRotation;

    public float twitchDelayMax;
    public float eyeRollSpeed;

    float twitchDelay;
    Quaternion startRotation;

    void Start()
    {
        startRotation = transform.localRotation;
    }

    void Update()
    {
        twitchDelay -= Time.deltaTime;
        if (twitchDelay < 0f)
        {
            twitchDelay = Random.value * twitchDelayMax;
            targetRotation = Quaternion.RotateTowards(startRotation, Random.rotationUniform, 45f);
        }
        transform.localRotation = Quaternion.RotateTowards(transform.localRotation, targetRotation, Time.deltaTime * eyeRollSpeed);
    }
}

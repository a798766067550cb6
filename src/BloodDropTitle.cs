/*
 * Grows a title blood drop from startSize to growToSize and then pauses. After the pause it falls
 * with steadily increasing speed, and the object destroys itself after 10 seconds whatever state
 * it is in.
 */
using UnityEngine;

public class BloodDropTitle : MonoBehaviour
{
    public float growToSize;
    public float startSize;
    public float growSpeed;
    public float gravity;

    float currentSize;
    float dropPauseDelay;

    Vector3 velocity;
    // Use this for initialization
    void Start()
    {
        currentSize = startSize;
        Destroy(gameObject, 10f);
        // The pause grows with the target size, for example 0.05 s for a growToSize of 2.
        dropPauseDelay = growToSize * 0.025f;
    }

    // Update is called once per frame
    void Update()
    {
        // The scale is applied before it grows, so what is shown lags one frame and can overshoot
        // by one step.
        transform.localScale = Vector3.one * currentSize;
        if (currentSize < growToSize)
        {
            currentSize += Time.deltaTime * growSpeed;
        }
        else
        {
            dropPauseDelay -= Time.deltaTime;
            if (dropPauseDelay < 0)
            {
                velocity += Vector3.down * Time.deltaTime * gravity;
            }
            transform.position += velocity * Time.deltaTime;
        }

    }
}

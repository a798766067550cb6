/*
 * Spreads a flat pool in x and z at growSpeed until it reaches endScale, then disables itself.
 */
using UnityEngine;

public class BloodPool : MonoBehaviour
{
    public float startScale = .02f;
    protected float currentScale = 0.02f;
    public float endScale = 0.02f;
    public float growSpeed = .4f;

    void Awake()
    {
        currentScale = startScale;
        // The height stays at 0.01 so the pool stays flat.
        this.transform.localScale = new Vector3(currentScale, .01f, currentScale);
    }
    void Update()
    {
        if (currentScale < endScale)
        {
            currentScale += growSpeed * Time.deltaTime;
            this.transform.localScale = new Vector3(currentScale, .01f, currentScale);
        }
        else
        {
            // Once disabled, Update is no longer called; for example, going from 0.02 to 0.5 at
            // speed 0.4 takes about 1.2 s.
            enabled = false;
        }
    }
}

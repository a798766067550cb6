/*
 * A popup that faces the player head, grows along popinCurve while rising, holds for stayTime,
 * shrinks to nothing and destroys itself. All timing runs on real time, so slow motion or pause
 * does not stretch it.
 */
using UnityEngine;
using System.Collections;

public class StyleActionBubble : MonoBehaviour
{
    public Transform[] stars;
    public float rotationSpeed;
    public float floatUpSpeed;
    public TextMesh text;
    public AnimationCurve popinCurve;
    public float stayTime;

    void Start()
    {
        StartCoroutine(RunPopup());
    }

    void Update()
    {
        transform.LookAt(GameController.PlayerHead);
    }

    IEnumerator RunPopup()
    {
        float t = 0f;
        while (t < 1f)
        {
            transform.localScale = Vector3.one * popinCurve.Evaluate(t);
            // Dividing the scaled delta by timeScale recovers real time: at timeScale 0.5 a 0.02s
            // frame gives deltaTime 0.01, which adds 0.02.
            if (Time.timeScale != 0f)t += Time.deltaTime / Time.timeScale;
            else t += Time.unscaledDeltaTime;
            transform.Translate(Vector3.up * floatUpSpeed * Time.unscaledDeltaTime);
            yield return null;
        }

        // Reset so the shrink starts from full size even if t overshot 1.
        t = 1f;
        while (stayTime > 0f)
        {
            stayTime -= Time.unscaledDeltaTime;
            yield return null;
        }
        
        while (t > 0f)
        {
            // Shrinks from scale 1 to 0 in half a real second.
            t -= Time.unscaledDeltaTime * 2f;
            transform.localScale = Vector3.one * t;
            yield return null;
        }

        Destroy(gameObject);
    }
}

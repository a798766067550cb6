/*
 * Marks a Grabbable by moving this object onto it, pointing a pulsing spotlight at it and scaling
 * this object in a slow pulse. The light object is active only while this component is enabled.
 */
using UnityEngine;

public class SelectionHighlighter : MonoBehaviour
{
    private Grabbable lastHighlightObject = null;
    public Light highlightLight;
    private float baseSize;

    private void OnEnable()
    {
        highlightLight.gameObject.SetActive(true);
    }

    private void OnDisable()
    {
        highlightLight.gameObject.SetActive(false);
    }

    /// <summary>
    /// Needs a non-null Grabbable; position follows on every call, while size is reset only when
    /// the target changes.
    /// </summary>
    public void Highlight(Grabbable grab)
    {
        if (grab != lastHighlightObject)
            RecalculateSize(grab);

        transform.position = grab.transform.position;
        lastHighlightObject = grab;
    }

    void Update()
    {
        if (lastHighlightObject != null)
        {
            highlightLight.transform.LookAt(lastHighlightObject.transform);
            highlightLight.spotAngle = 10f + Mathf.Sin(Time.time * 7f) * 5f;
            // Scale swings between 0.7 and 1.3 times baseSize, 3.5 to 6.5 at baseSize 5, while the
            // spot angle above swings between 5 and 15 degrees.
            transform.localScale = Vector3.one * baseSize * (Mathf.Cos(Time.time * 8f) * 0.3f + 1f);
        }
    }

	void RecalculateSize(Grabbable grab)
    {
		Vector3 closestPoint = grab.grabRigidbody.ClosestPointOnBounds(Camera.main.transform.position);
		// baseSize is fixed at 5 for every target.
		baseSize = 5f;
		transform.localScale = Vector3.one * baseSize;
	}
}

/*
 * Each frame, places midPoints along a quadratic Bézier curve from origin to end. The control
 * point lies on origin's forward axis, so the chain leaves origin facing forward. Points sit at
 * evenly spaced t and never on the ends. Optionally each one is turned to look at the next.
 */
using UnityEngine;

public class BezierConnector : MonoBehaviour
{
    public Transform origin;
    public Transform end;
    public Transform[] midPoints;
    public float clampAngleTo;
    public bool orientTransforms;
    public bool alternateOrientation;
    public bool offsetOrientation;
    
    void Start ()
    {
		
	}

    void Update()
    {
        Vector3 originToEnd = end.position - origin.position;
        Vector3 dir = origin.forward;
        // Vector3.Angle returns 0–180, so only the upper bound matters. Limiting the angle keeps
        // the cosine below from nearing zero.
        float angle = Mathf.Clamp(Vector3.Angle(originToEnd, dir), -clampAngleTo, clampAngleTo);
        // |D|/(2 cos θ) is the distance along forward to the point equally far from origin and
        // end. For example, an end 10 units straight ahead gives 5. The result is capped at
        // 2|D|/midPoints.Length.
        float distance = Mathf.Clamp(originToEnd.magnitude / (2f * Mathf.Cos(angle * Mathf.Deg2Rad)), 0f, originToEnd.magnitude/midPoints.Length * 2f);
        Vector3 topPoint = origin.position + origin.forward * distance;
        for (int i = 0; i < midPoints.Length; i++)
        {
            // With 3 midpoints, t is 0.25, 0.5 and 0.75.
            float t = (i + 1f) / (midPoints.Length + 1f);
            midPoints[i].position = GetPointAt(t, topPoint);
        }
        if (orientTransforms)
        {
            for (int i = 0; i < midPoints.Length - 1; i++)
            {
                if (alternateOrientation)
                {
                    if (offsetOrientation)
                    {
                        midPoints[i].LookAt(midPoints[i + 1], i % 2 == 0 ? origin.right : origin.up);
                    }
                    else
                    {
                        midPoints[i].LookAt(midPoints[i + 1], i % 2 == 0 ? origin.up : origin.right);
                    }
                }
                else
                {
                    if (i > 0)
                    {
                        midPoints[i].LookAt(midPoints[i + 1], midPoints[i - 1].up);
                    }
                    else
                    {
                        midPoints[i].LookAt(midPoints[i + 1], origin.up);
                    }
                }
            }
            midPoints[midPoints.Length - 1].LookAt(end.transform, end.up);
        }
    }

    Vector3 GetPointAt(float t, Vector3 topPoint)
    {
        return (1f - t) * (1f - t) * origin.transform.position + 2f * (1f - t) * t * topPoint + t * t * end.position;
    }
}

using UnityEngine;

public class TwoHandedBezierConnector : MonoBehaviour {

	public WeaponHandle handle;

	public Transform backGrip;
	public Transform frontGrip;
	public Transform end;
	public Transform frontGripModel;

	public Transform[] midPoints;

	public float clampAngleTo;

	// Use this for initialization
	void Start () {
		if ( handle == null ) 
		{
			handle = GetComponent<WeaponHandle>();
		}
	}
	
	void Update () 
	{
		Transform t = frontGrip;
		
		Vector3 backGripToEnd = end.position - backGrip.position;
		Vector3 backWorldForward = backGrip.forward;
		// Divides by midPoints.Length; an empty array gives an infinite spacing.
		float pointDistance = backGripToEnd.magnitude / (float)( midPoints.Length );

		Vector3 midP = t.position;
		
		int lastPointToMid = -1;

		for ( int i = 0; i < midPoints.Length; i++ )
		{
			midP = backGrip.position + ( backGrip.forward * pointDistance * i );
			
			Vector3 midPointToMid = midP - t.position;
			
			if ( Vector3.Dot( midPointToMid, backWorldForward ) > 0f )
			{
				lastPointToMid = i;
				break;
			}
		}
		
		// An index of 0 or no hit falls back to the last point, so the block below runs whenever
		// there are at least two points.
		if ( lastPointToMid <= 0 )
		{
			lastPointToMid = midPoints.Length - 1;
		}

		if ( lastPointToMid > 0 ) //only do the shit when there is a midPoint possible
		{
			Vector3 midToTop = t.position;
			Vector3 midToBack = midToTop - backGrip.position;
			
			// Set the points leading up to the mid point
			for ( int i = 0; i < midPoints.Length; i++ )
			{
				midP = backGrip.position + ( midToBack.normalized * pointDistance * i );
				midPoints[ i ].position = midP;
			}
			
			// Set the curve from the mid point to the end
			Vector3 endToMid = end.position - midToTop;

			// Bounding the curve to a certain angle from the perpendicular to the top point, this should make it so that the bulge of the curve doesn't shoot off in long distances
			float newAngle = Mathf.Clamp( Vector3.Angle( endToMid, backWorldForward ), 0f, clampAngleTo );
			// Clamped to between zero and twice the point spacing. Example: a distance of 2 at 60
			// degrees gives 2 / (2 × 0.5) = 2.
			float z = Mathf.Clamp( ( endToMid.magnitude ) / ( 2f * Mathf.Cos( newAngle * Mathf.Deg2Rad ) ), 0f, pointDistance * 2f );

			Vector3 topPoint = t.position + ( backGrip.forward * z );

			
			for ( int i = lastPointToMid; i < midPoints.Length; i++ )
			{
				// Curve parameter for the points from lastPointToMid to the end, kept strictly
				// between 0 and 1.
				float t2 = ( i + 1f - lastPointToMid ) / ( midPoints.Length + 1f - lastPointToMid + 1f );
				midPoints[ i ].position = GetPointAt( t2, topPoint, midToTop );
			}
			
			for ( int i = 1; i < midPoints.Length - 1; i++ )
			{
				midPoints[ i ].LookAt( midPoints[ i + 1 ], backGrip.up );
			}
			
			midPoints[ midPoints.Length - 1 ].LookAt( end, backGrip.up );
			
			frontGripModel.transform.rotation = backGrip.rotation;
		}
	}

	Vector3 GetPointAt( float t, Vector3 topPoint, Vector3 originPoint )
	{
		// Quadratic Bezier from originPoint through the control point topPoint to end.
		return ( ( 1 - t ) * ( 1 - t ) ) * originPoint + 2 * ( 1 - t ) * t * topPoint + t * t * end.position;
	}

}

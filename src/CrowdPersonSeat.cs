using UnityEngine;

/// <summary>
/// Marks a spot where a crowd person may be spawned.
/// </summary>
public class CrowdPersonSeat : MonoBehaviour
{
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	private void OnDrawGizmos()
	{
		// Draws the seat in the editor, raised above its pivot.
		Gizmos.DrawSphere(transform.position + Vector3.up * 5f, 7.5f);
	}
}

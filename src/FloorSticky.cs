/*
 * While sticking is set, every contact step with a Ground-layer collider pushes the body down by
 * downForce at the first contact point.
 */
using UnityEngine;

public class FloorSticky : MonoBehaviour
{
	public float downForce;
	
	public bool sticking = false;

	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}
	
	void OnCollisionStay(Collision other)
	{
		if(sticking && other.gameObject.layer == LayerMask.NameToLayer("Ground"))
		{
			GetComponent<Rigidbody>().AddForceAtPosition(Vector3.down * downForce, other.contacts[0].point);
		}
	}
}

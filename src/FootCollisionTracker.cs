/*
 * Stores the rigidbody and the time of the latest collision that starts with anything outside the
 * Ground layer.
 */
using UnityEngine;

public class FootCollisionTracker : MonoBehaviour
{
	public float collisionTime;
	
	public Rigidbody collidedWith;
	
	void OnCollisionEnter(Collision col)
	{
		if(col.collider.gameObject.layer != LayerMask.NameToLayer("Ground"))
		{
			collidedWith = col.rigidbody;
			collisionTime = Time.time;
		}
	}
}

/*
 * Holds a rigidbody at desiredHeight plus bonusHeight above the ground, scaled by the parent
 * Enemy's scale. It does this with upward acceleration that grows with the shortfall. Stun
 * switches the lift off. UnStun sets the recovery factor to zero, and it climbs back to 1 at 0.5
 * per second, so full lift returns over 2 seconds.
 */
using UnityEngine;

public class CharacterMaintainHeight : MonoBehaviour
{
	public float desiredHeight = 1.0f;
	public float pullUpForce = 10.0f;

	float stunRevoveryForceFactor = 1.0f;
	float stunRecoveryRate = 0.5f;

	protected Rigidbody rigidbody;

	public float bonusHeight = 0.0f;

	bool stunned = false;

	public Enemy guy;

	public void Stun()
	{
		stunned = true;
	}

	public void UnStun()
	{
		stunned = false;
		stunRevoveryForceFactor = 0;
	}

	void Start()
	{
		rigidbody = GetComponent<Rigidbody>();
		guy = GetComponentInParent<Enemy>();
	}

	void FixedUpdate()
	{
		if (stunRevoveryForceFactor < 1.0f && stunned == false)
		{
			stunRevoveryForceFactor += Time.deltaTime * stunRecoveryRate;
			if (stunRevoveryForceFactor > 1.0f)
			{
				stunRevoveryForceFactor = 1f;
			}
		}

		// This class only exists to make the creatures maintain their height.
		// If they're stunned, that functionality would make it weird.
		if ( stunned )
		{
			return;
		}

		RaycastHit hit;
		float groundYPos = 0.0f;
		// Only the Ground layer within 50 units counts; if nothing is hit, the ground is taken as
		// y 0.
		if ( Physics.Raycast(transform.position, Vector3.down, out hit, 50.0f, 1 << (LayerMask.NameToLayer("Ground") ) ))
		{
			groundYPos = hit.point.y;
		}

		float height = desiredHeight + bonusHeight;
		if (guy != null)
		{
			height *= guy.scale;
		}

		float flooredDesiredHeight = height + groundYPos;
		float delta = flooredDesiredHeight - transform.position.y;
		float deltaAbs = Mathf.Abs(delta);
		// Full force is reached once the body is 0.3 or more below target; at 0.15 below, the
		// force is half.
		float deltaPerc = Mathf.Clamp01(deltaAbs / 0.3f );

		// The body is only ever pushed up; when it is above target, no force is added.
		if (delta > 0)
		{
			rigidbody.AddForce(new Vector3(0, Mathf.Sign(delta) * pullUpForce * deltaPerc * stunRevoveryForceFactor, 0), ForceMode.Acceleration);
		}

		// bonusHeight moves toward 1.2 by one unit per second, whatever value it holds.
		bonusHeight = Mathf.MoveTowards( bonusHeight, 1.2f, Time.deltaTime );
	}
}

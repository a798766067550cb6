/*
 * Keeps a rigidbody upright with a pair of equal and opposite forces along targetUp, applied at
 * two points separated along the local up axis, which twists the body. With an Enemy parent,
 * targetUp is limited to maxAngularOffset from the current up. The force is then scaled by
 * speedMod and scale, and the body can hover above the feet. Stun turns the forces off. Weaken and
 * UnStun set strength to half, and Update restores full strength at one unit per second, taking
 * half a second.
 */
using UnityEngine;

public class CharacterUpright : MonoBehaviour
{
	public bool keepUpright = true;
	public float uprightForce = 10.0f;
	/// <summary>
	/// Sets the distance along local up used to build the two force points.
	/// </summary>
	public float uprightOffset = 10.45f;

	public bool hoverAboveFeet = false;
	public float maxAngularOffset = 0.0f;
	public float dampAngle = 0.0f;
	public float onlyStraightenBelowHeight = 0.0f;

	public bool drawDebugRay = false;
	
	float stunRevoveryForceFactor = 1.0f;
	float stunRecoveryRate = 0.1f;

	protected Rigidbody rigidbody;

	bool stunned = false;

	Enemy guy;
	public float hoverForce = 0.0f;
	public float hoverDamper = 0.0f;

	public void Weaken()
	{
		stunRevoveryForceFactor = 0.5f;
	}

	public void Stun()
	{
		stunned = true;
	}

	public void UnStun()
	{
		stunned = false;
		stunRevoveryForceFactor = 0.5f;
	}

	void Awake()
	{
		rigidbody = GetComponent<Rigidbody>();
		guy = GetComponentInParent<Enemy>();
	}

	void Start()
	{
		// Moves the center of mass to the transform's origin, so forces act around that pivot.
		rigidbody.centerOfMass = Vector3.zero;
	}

	void Update()
	{
		if (stunRevoveryForceFactor < 1.0f && stunned == false)
		{
			stunRevoveryForceFactor += Time.deltaTime ;
			if (stunRevoveryForceFactor > 1.0f)
			{
				stunRevoveryForceFactor = 1f;
			}
		}
	}

	void RunHover(float angleM)
	{
		// Hovering needs an intact, unstunned, undazed, balanced Enemy that is not playing its
		// get-up clip.
		if (guy != null && guy.hasLostLeg == false && guy.IsStunned == false && guy.IsDazed == false && guy.HasBalance == true && guy.AI.currentClip != guy.AI.clipHolder.getUpClip)
		{
			// Hover the creature above the feet
			Vector3 FeetMiddle = (guy.leftFoot.transform.position + guy.rightFoot.transform.position) / 2.0f;
			// The horizontal offset from the feet midpoint is pulled back like a spring, and
			// horizontal velocity is damped.
			Vector3 force = transform.position - FeetMiddle;
			force.y = 0;

			rigidbody.AddForce(-force * hoverForce, ForceMode.Acceleration);

			// Damp velocity
			Vector3 damping = rigidbody.velocity;
			damping.y = 0;
			rigidbody.AddForce(-damping * hoverDamper * angleM, ForceMode.Acceleration);

			Vector3 wholeforce = -force * hoverForce - damping * hoverDamper * angleM;

			if (drawDebugRay)
			{
				Debug.DrawRay(transform.position, wholeforce, Color.magenta);
			}
		}
	}

	void FixedUpdate()
	{
		if (onlyStraightenBelowHeight > 0)
		{
			// When onlyStraightenBelowHeight is positive, the body is left alone above that world
			// height.
			if (transform.position.y > onlyStraightenBelowHeight)
			{
				return;
			}
		}

		if (keepUpright && stunned == false)
		{
			// To cap angular velocity, target the up axis towards up instantly without rotating
			Vector3 targetUp = Vector3.up;

			float angle, angleM = 1.0f;
			if (guy != null)
			{
				targetUp.Normalize();

				Vector3 current = transform.up;
				angle = Vector3.Angle(current, targetUp);

				// angleM runs from 0 at upright to 1 at dampAngle or more; with dampAngle left at
				// 0, it is always 1.
				angleM = dampAngle > 0f ? Mathf.Clamp01(angle / dampAngle) : 1.0f;

				// maxDelta is in radians; with maxAngularOffset at 0, targetUp equals the current
				// up.
				targetUp = Vector3.RotateTowards(current, targetUp, maxAngularOffset * Mathf.Deg2Rad, 0);
			}

			if (drawDebugRay)
			{
				Debug.DrawRay(transform.position, targetUp * uprightForce * stunRevoveryForceFactor );
				Debug.Log(uprightForce * stunRevoveryForceFactor);
			}

			if (guy != null)
			{
				// The two application points differ by twice uprightOffset along local up, so the
				// pair adds torque but no net force.
				rigidbody.AddForceAtPosition( angleM * targetUp * guy.speedMod * guy.scale * uprightForce * stunRevoveryForceFactor, transform.position + transform.TransformPoint(new Vector3(0, uprightOffset, 0)), ForceMode.Force);
				rigidbody.AddForceAtPosition( angleM * targetUp * guy.speedMod * guy.scale * -uprightForce * stunRevoveryForceFactor, transform.position + transform.TransformPoint(new Vector3(0, -uprightOffset, 0)), ForceMode.Force);
			}
			else
			{
				rigidbody.AddForceAtPosition(angleM * targetUp * uprightForce * stunRevoveryForceFactor, transform.position + transform.TransformPoint(new Vector3(0, uprightOffset, 0)), ForceMode.Force);
				rigidbody.AddForceAtPosition(angleM * targetUp * -uprightForce * stunRevoveryForceFactor, transform.position + transform.TransformPoint(new Vector3(0, -uprightOffset, 0)), ForceMode.Force);
			}

			if (hoverAboveFeet)
			{
				// Hover damping uses 1 - angleM, so it is strongest near upright; when dampAngle
				// is 0, angleM is 1 and damping is zero.
				RunHover(1 - angleM);
			}
		}
	}
}

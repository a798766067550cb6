/*
 * Makes a two-legged body walk by pushing its leg rigidbodies in turn on a timer. Each time
 * legCounter passes legRate, a step starts. For legForceTime, the lifted leg legs[legCount %
 * length] is pushed forward and up while the next leg is pressed down. Between steps both feet are
 * pressed into the ground. Balance is the horizontal distance from the head to the midpoint of the
 * feet. Being off balance makes steps come faster and aims the step under the head; past the
 * topple threshold it stuns the Enemy. Opposed force pairs on the torso and feet turn the body
 * toward turnTarget.
 */
using UnityEngine;

public class CharacterLegs : MonoBehaviour
{
	public Rigidbody torso;
	public Rigidbody[] legs;
	public Rigidbody head;

	protected int legCount;
	protected float legCounter;
	protected float applyForceTime;

	public float legRate = 0.3f;
	public float legForceTime = 0.1f;
	public float legForce = 10;
	public float legGroundForce = 7;
	public float legGroundForceWeakened;
	public float legLiftForce = 15;
	public float walkForce;
	public float turnForce;
	public float torsoWalkForce;

	public Vector3 moveTarget;
	public Vector3 turnTarget;

	public bool weaken = false;
	public bool pauseStepping;

	public bool printDebug = false;

	public bool gettingUpright = false;
	public bool respectBalance;
	public float offBalanceThreshold;
	public float offBalanceToppleThreshold;

	float cantLoseBalanceTime = 0.0f;

	public bool followCamera;

	/// <summary>
	/// Counts down only in the standing branch; stepping forces apply only while it is below zero.
	/// </summary>
	internal float StepDownTime;

	// Use this for initialization
	void Start()
	{
	}

	void OnDrawGizmos()
	{
	}

	void Update()
	{
		// The lifted leg is pushed along this horizontal velocity, so a step follows the current
		// motion.
		Vector3 horivel = torso.velocity;
		horivel.y = 0;
		float forwardSpeed = horivel.magnitude;

		// Camera follow
		if (followCamera)
		{
			turnTarget = moveTarget = Camera.main.transform.position;
		}

		Vector3 velforward = (moveTarget - torso.transform.position);
		// A zero moveTarget means no target; Normalize leaves the zero vector at zero, so walking
		// forces vanish.
		if (moveTarget == Vector3.zero)
		{
			velforward = Vector3.zero;
		}
		velforward.y = 0;
		velforward.Normalize();

		legCounter += Time.deltaTime;

		// Try and keep feet balanced.
		if (GetBalanceFactor() > offBalanceThreshold)
		{
			// Adds extra time in proportion to how far off balance the body is. At twice the
			// threshold, the counter runs three times as fast as normal.
			legCounter += ((GetBalanceFactor() / offBalanceThreshold) * Time.deltaTime);
		}

		if (pauseStepping)
		{
			// Cancels only the base increment; the extra time from being off balance still builds
			// up while paused.
			legCounter -= Time.deltaTime;
		}

		if (legCounter > legRate)
		{
			// Check we're supposed to still stride for balance
			CheckBalance();

			// Subtracting, rather than resetting to zero, carries the overshoot into the next
			// step.
			legCounter -= legRate;
			legCount++;

			// Opens the force window for the new step; its forces start next frame because of the
			// else-if.
			applyForceTime = legForceTime;
		}
		else if (applyForceTime > 0 && gettingUpright == false && StepDownTime < 0.0f)
		{
			applyForceTime -= Time.deltaTime;

			if (weaken)
			{
				// When weakened, the step ignores moveTarget and only follows momentum and lifts.
				legs[legCount % legs.Length].AddForce(horivel.normalized * legForce * Time.deltaTime + Vector3.up * legLiftForce * Time.deltaTime, ForceMode.Impulse);
				legs[(legCount + 1) % legs.Length].AddForce(Vector3.down * legGroundForceWeakened * Time.deltaTime, ForceMode.Impulse);
			}
			else if (respectBalance == false || GetBalanceFactor() < offBalanceThreshold)
			{
				Rigidbody liftingLeftRight = legs[legCount % legs.Length];
				Rigidbody planted = legs[(legCount + 1) % legs.Length];

				liftingLeftRight.AddForce((velforward * walkForce + horivel.normalized * legForce) * Time.deltaTime + Vector3.up * legLiftForce * Time.deltaTime, ForceMode.Impulse);
				// The planted foot gets the opposite horizontal push plus the downward ground
				// force.
				planted.AddForce(Vector3.down * legGroundForce * Time.deltaTime - (velforward * walkForce + horivel.normalized * legForce) * Time.deltaTime, ForceMode.Impulse);

				torso.AddForce(velforward * torsoWalkForce * Time.deltaTime, ForceMode.Impulse);
			}
			else
			{
				Rigidbody liftingLeftRight = legs[legCount % legs.Length];
				Rigidbody planted = legs[(legCount + 1) % legs.Length];

				// Off balance: the lifted leg is pushed horizontally from the planted foot toward
				// the head. The push is scaled by balance / threshold, so the step lands under the
				// head.
				Vector3 footpos = planted.transform.position;
				footpos.y = 0;

				Vector3 headpos = head.transform.position;
				headpos.y = 0;

				Vector3 dir = headpos - footpos;
				dir = dir.normalized * (GetBalanceFactor() / offBalanceThreshold);

				legs[legCount % legs.Length].AddForce((dir * walkForce + dir * legForce) * Time.deltaTime + Vector3.up * legLiftForce * Time.deltaTime, ForceMode.Impulse);
				legs[(legCount + 1) % legs.Length].AddForce(Vector3.down * legGroundForce * Time.deltaTime, ForceMode.Impulse);
			}
		}
		else
		{
			// Frames that start a step or lie inside the force window skip this decrement.
			StepDownTime -= Time.deltaTime;

			// Apply standing force
			if (weaken)
			{
				// Both feet are pressed down at a point 0.5 units below their local origin.
				legs[0].AddForceAtPosition(Vector3.down * legGroundForceWeakened * Time.deltaTime, legs[0].transform.TransformPoint(new Vector3(0, -0.5f, 0)), ForceMode.Impulse);
				legs[1].AddForceAtPosition(Vector3.down * legGroundForceWeakened * Time.deltaTime, legs[1].transform.TransformPoint(new Vector3(0, -0.5f, 0)), ForceMode.Impulse);
			}
			else
			{
				legs[0].AddForceAtPosition(Vector3.down * legGroundForce * Time.deltaTime, legs[0].transform.TransformPoint(new Vector3(0, -0.5f, 0)), ForceMode.Impulse);
				legs[1].AddForceAtPosition(Vector3.down * legGroundForce * Time.deltaTime, legs[1].transform.TransformPoint(new Vector3(0, -0.5f, 0)), ForceMode.Impulse);
			}
		}

		if (turnTarget != Vector3.zero)
		{
			velforward = (turnTarget - torso.transform.position);
			velforward.y = 0;
			velforward.Normalize();

			// Equal and opposite forces 10 units ahead of and behind the torso turn it toward
			// turnTarget without a net push. Each foot gets a smaller, reversed pair.
			torso.AddForceAtPosition(velforward * turnForce * Time.deltaTime, torso.transform.position + (torso.transform.forward * 10), ForceMode.Force);
			torso.AddForceAtPosition(-velforward * turnForce * Time.deltaTime, torso.transform.position - (torso.transform.forward * 10), ForceMode.Force);

			legs[0].AddForceAtPosition(-velforward * turnForce * Time.deltaTime, legs[0].transform.position + (legs[0].transform.forward), ForceMode.Force);
			legs[0].AddForceAtPosition(velforward * turnForce * Time.deltaTime, legs[0].transform.position - (legs[0].transform.forward), ForceMode.Force);
			legs[1].AddForceAtPosition(-velforward * turnForce * Time.deltaTime, legs[1].transform.position + (legs[1].transform.forward), ForceMode.Force);
			legs[1].AddForceAtPosition(velforward * turnForce * Time.deltaTime, legs[1].transform.position - (legs[1].transform.forward), ForceMode.Force);

		}

		cantLoseBalanceTime -= Time.deltaTime;
	}

	/// <summary>
	/// Runs only when a step starts. It does nothing unless respectBalance is set, and it clears
	/// gettingUpright once balance returns below the threshold.
	/// </summary>
	void CheckBalance()
	{
		if (respectBalance == false)
		{
			return;
		}

		if (GetBalanceFactor() > offBalanceToppleThreshold && gettingUpright == false)
		{
			Debug.Log("Lost Balance" + GetBalanceFactor() );
			// Requires an Enemy component on the same object.
			GetComponent<Enemy>().Stun(2, false);
			cantLoseBalanceTime = 3.0f;
		}

		if (gettingUpright && GetBalanceFactor() < offBalanceThreshold)
		{
			gettingUpright = false;
		}
	}

	/// <summary>
	/// Reads only legs[0] and legs[1], so the array needs at least two entries.
	/// </summary>
	float GetBalanceFactor()
	{
		Vector3 footMid = (legs[0].transform.position + legs[1].transform.position) / 2.0f;
		Vector3 headpos = head.transform.position;

		footMid.y = headpos.y = 0;

		return Vector3.Distance(footMid, headpos);
	}
	
}

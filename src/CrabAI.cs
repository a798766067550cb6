/*
 * Each physics step, this drives a crab by filling in its moveTarget, attackTarget, walking and
 * attacking fields. Every one to three seconds it picks a target and a random strafe side. A crab
 * with a live jockey takes the jockey AI's target and follows that AI's state. A riderless crab
 * chases the closest targetable and attacks when it is within attackDistance. Nothing is updated
 * while the crab is dead.
 */
using UnityEngine;

public class CrabAI : MonoBehaviour
{

	public Crab owner;

	public AITargetable target;
	public bool rotatingLeft = false;
	/// <summary>
	/// Starts at zero, so the first FixedUpdate picks a target at once; inside FixedUpdate,
	/// Time.deltaTime is the fixed physics step.
	/// </summary>
	private float thinkDelay;
	public bool showDebug = false;
	public float attackDistance = 30f;

	void FixedUpdate()
	{
		if (!owner.dead)
		{
			thinkDelay -= Time.deltaTime;

			if (thinkDelay < 0f)
			{
				thinkDelay = Random.Range(1f, 3f);

                rotatingLeft = Random.value < 0.5f;
				if (owner.HasJockey && !owner.jockey.IsDead)
				{
					target = owner.jockey.AI.target;
				}
				else
				{
					target = GroupAIController.GetClosestTargetable(owner.body.position, true, owner);
				}
			}

			// With no target (a jockey without one, or nothing else to fight) the crab stands still.
			if (target == null)
			{
				owner.walking = owner.attacking = false;
				return;
			}
			float distance = Vector3.Distance(owner.body.position, target.position);

			if (owner.HasJockey)
			{
				owner.attackTarget = owner.moveTarget = target.position;
				owner.attacking = false;

				if (owner.jockey.AI.state == EnemyAI.State.Fighting)
				{
					// Keeps the crab 20 units from the target on its own side, flattened to the
					// ground plane: a crab at (50,0,0) with the target at the origin gets
					// moveTarget (20,0,0).
					Vector3 diff = owner.body.transform.position - target.position;
					diff.y = 0f;
					diff.Normalize();
					owner.moveTarget = target.position + diff * 20f;
					owner.attackTarget = target.position;
					owner.walking = true;
				}
				else if (owner.jockey.AI.state == EnemyAI.State.MoveToPoint)
				{
					owner.attackTarget = owner.moveTarget = owner.jockey.AI.moveTarget.position;
					owner.walking = true;
				}
				else
				{
					owner.walking = false;
				}
			}
			else
			{
				Vector3 diff = owner.body.transform.position - target.position;
				diff.y = 0f;

				if (rotatingLeft)
				{
					diff = Quaternion.Euler(0f, 30f, 0f) * diff;
				}
				else
				{
					diff = Quaternion.Euler(0f, -30f, 0f) * diff;
				}

				float dmag = diff.magnitude;
				diff.Normalize();

				// This is the flattened direction from the crab toward the world origin, so
				// moveTarget lies 20 units past the target along that line.
				Vector3 nodeDir = -owner.body.transform.position;
				nodeDir.y = 0f;
				nodeDir.Normalize();

				owner.moveTarget = target.position + nodeDir * 20f;
				owner.attackTarget = target.position;
				owner.walking = true;
				owner.attacking = distance < attackDistance;
			}

			if (showDebug)
			{
				Debug.DrawLine(owner.body.transform.position, owner.attackTarget, Color.red);
				Debug.DrawLine(owner.body.transform.position, owner.moveTarget, Color.white);
			}
		}
	}
}

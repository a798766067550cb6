/*
 * Makes a character fire a bow held in the right hand, one physics step at a time, in three stages
 * that set progress. At 0.1 the left hand reaches for and grabs an arrow from the bow. At 0.3 it
 * holds the arrow at the nock point until the bow nocks it. At 0.6 the character warns, draws and
 * aims during a countdown, then releases. Each stage only picks target points for both fists,
 * which are then applied through the arm IK chains or by direct forces. StartClip must run first
 * to find the bow and the left hand's grab parts and to reset the timers.
 */
using UnityEngine;

public class FireBowClip : CharacterActionClip
{
	private GrabHand leftGrabHand;
	private TestGrabJoint leftGrabHandTest;
	
	Bow heldBow;
	Arrow firingArrow;
	
	public float fistForce;
	
	private float aimDelay;
	
	float maxNockTime = 1f;
	float maxGrabTime = 1f;
	
	public float grabRange;
	
	bool haveWarned;
	bool haveSpoken;
	
	Vector3 targetPoint;
	
	protected override void FixedUpdate()
	{	
		base.FixedUpdate();
		
		PushDownLeftFoot();
		PushDownRightFoot();
		
		// Default fist targets in front of the chest; later stages overwrite them.
		Vector3 rightFistPos = guy.chest.transform.position + (guy.chest.transform.forward * 15f) - (guy.chest.transform.right * 5f);
		Vector3 leftFistPos = guy.chest.transform.position + (guy.chest.transform.forward * 5f);
		
		// A severed fist or a lost bow ends the clip at once and drops the weapons.
		if(guy.leftFist.IsSevered || guy.rightFist.IsSevered || heldBow == null)
		{
			guy.DropWeapons();
			FinishClip();
			return;
		}
		else
		{
			if(leftGrabHand.GrabbedObject == null)
			{
				progress = 0.1f;
				// Takes the first non-null entry of the bow's heldArrows; with none left, the clip
				// ends.
				if(firingArrow == null)
					for(int i = 0; i < heldBow.heldArrows.Length; i++)
						if(firingArrow == null)
							firingArrow = heldBow.heldArrows[i];
				
				if(firingArrow == null)
				{
					guy.DropWeapons();
					FinishClip();
					return;
				}
				else
				{	
					Vector3 grabDiff = firingArrow.transform.position - guy.leftFist.transform.position;
					// Within grabRange the grab starts at once. Otherwise the left fist reaches
					// for the arrow, and after maxGrabTime (1 s) the grab is still allowed up to
					// 1.5 times the range, or the clip gives up.
					if(grabDiff.magnitude < grabRange)
					{
						leftGrabHandTest.rigidbodyToGrab = firingArrow;
						leftGrabHandTest.grab = true;
					}
					else
					{
						leftFistPos = firingArrow.transform.position;
						maxGrabTime -= Time.deltaTime;
						if(maxGrabTime < 0f)
						{
							if(grabDiff.magnitude < grabRange * 1.5f)
							{
								leftGrabHandTest.rigidbodyToGrab = firingArrow;
								leftGrabHandTest.grab = true;
							}
							else
								FinishClip();
						}
					}
				}
			}
			else if(firingArrow.IsNocked == false)
			{
				progress = 0.3f;
				leftFistPos = heldBow.nockPoint.position;
				// The fist is held at the nock point for maxNockTime (0.5 s from StartClip) before
				// Nock is called.
				maxNockTime -= Time.deltaTime;
				if(maxNockTime < 0f)
				{
					heldBow.Nock(firingArrow);
				}
			}
			else
			{
				progress = 0.6f;
				if(haveWarned == false)
				{
					haveWarned = true;
					guy.Speak("RangedWarningBow", true, Head.Expression.Angry);
					
					if(guy.rightArmMuscle != null)
						guy.rightArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Tense);
					if(guy.leftArmMuscle != null)
						guy.leftArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Tense);
				}
				// aimDelay counts down from 2.5. While it is above 0.35 the aim point follows the
				// AI target 5 units below its position, and for the last 0.35 s it stays fixed.
				if(aimDelay > 0.35f)
					targetPoint = guy.AI.target.position - Vector3.up * 5;
				else if(haveSpoken == false)
				{
					haveSpoken = true;
					guy.Speak("Effort", true, Head.Expression.Angry);
				}
				
				Vector3 arrowDir = targetPoint - firingArrow.transform.position;
				Debug.DrawRay(firingArrow.transform.position, arrowDir.normalized, Color.red);
				
				// The draw factor Clamp01((2.5 - aimDelay) / 2.5 + 0.2) is 0.2 at the start, 0.7
				// at aimDelay 1.25, and 1 from aimDelay 0.5 on. So the bow fist moves out along
				// the aim from the arrow to 15 times the factor times the character's scale.
				rightFistPos = firingArrow.transform.position + arrowDir.normalized * 15 * Mathf.Clamp01((2.5f - aimDelay) / 2.5f + 0.2f) * guy.scale;
				leftFistPos = guy.head.transform.position - guy.chest.transform.right * 3f;
				
				Debug.DrawRay(leftFistPos, arrowDir.normalized * 100f, Color.red);
				Debug.DrawRay(firingArrow.transform.position, firingArrow.transform.forward * 100f, Color.white);
				
				aimDelay -= Time.deltaTime;
				
				// The spine turns up to -90 degrees of yaw with the same factor, turning the body
				// side-on as the draw grows.
				guy.spineMuscle.lowerTargetRot = guy.spineMuscle.upperTargetRot = Quaternion.Euler(0f, -90f * Mathf.Clamp01((2.5f - aimDelay) / 2.5f + 0.2f), 0f);
				
				// Letting go of the arrow with the left hand fires it; the clip ends in the same
				// step.
				if(aimDelay < 0f)
				{		
					leftGrabHand.LetGo();
					
					FinishClip();
				}
			}
		}
		
		// Without an IK chain the fist is pulled by acceleration. The offset is clamped to length
		// 1, so beyond 1 unit away the pull is a constant fistForce and it only weakens closer in.
		if(guy.leftArmMuscle != null)
			guy.leftArmMuscle.SetTargetPos(leftFistPos);
		else
		{
			Vector3 leftFistVelOff = (leftFistPos) - guy.leftFist.transform.position;
			guy.leftFist.AddForce(Vector3.ClampMagnitude(leftFistVelOff, 1f) * fistForce, ForceMode.Acceleration);
		}
		
		if(guy.rightArmMuscle != null)
			guy.rightArmMuscle.SetTargetPos(rightFistPos);
		else
		{
			Vector3 rightFistVelOff = (rightFistPos) - guy.rightFist.transform.position;
			guy.rightFist.AddForce(Vector3.ClampMagnitude(rightFistVelOff, 1f) * fistForce, ForceMode.Acceleration);
		}
		
		// From the aiming stage, equal and opposite accelerations 25 units ahead of and behind the
		// pelvis twist it toward the target's flat direction, turned by -30 degrees.
		if(progress >= 0.6f)
		{
			Vector3 sideTo = targetPoint - guy.chest.transform.position;
			sideTo.y = 0f;
			sideTo.Normalize();
			
			Debug.DrawLine(guy.chest.transform.position, guy.chest.transform.position + sideTo * 20f, Color.red);
			
			sideTo = Quaternion.Euler(0f, -30f, 0f) * sideTo;
			
			guy.pelvis.AddForceAtPosition(sideTo * 150f, guy.pelvis.transform.position + guy.pelvis.transform.forward * 25f, ForceMode.Acceleration);
			guy.pelvis.AddForceAtPosition(-sideTo * 150f, guy.pelvis.transform.position - guy.pelvis.transform.forward * 25f, ForceMode.Acceleration);
		}
	}
	
	public override void StartClip()
	{
		base.StartClip();
		
		firingArrow = null;
		
		guy.rightFist.keepUpright = false;
		guy.leftFist.keepUpright = false;
		
		leftGrabHand = guy.leftFist.GetComponent<GrabHand>();
		leftGrabHandTest = guy.leftFist.GetComponent<TestGrabJoint>();

		// The bow is whatever the right hand holds; if it holds nothing, the clip finishes at
		// once.
		if(guy.rightFist.GetComponent<GrabHand>().GrabbedObject != null)
			heldBow = guy.rightFist.GetComponent<GrabHand>().GrabbedObject.GetComponent<Bow>();
		else
			FinishClip();
		
		if(guy.rightArmMuscle != null)
		{
			guy.rightArmMuscle.SetState(IKMuscleChain.State.IKFollow);
			guy.rightArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Backswing);
		}
			
		if(guy.leftArmMuscle != null)
		{
			guy.leftArmMuscle.SetState(IKMuscleChain.State.IKFollow);
			guy.leftArmMuscle.SetMuscleTension(IKMuscleChain.Tension.Backswing);
		}
		
		haveWarned = false;
		haveSpoken = false;
		
		leftGrabHandTest.grab = false;
		leftGrabHandTest.letGo = false;
		
		// The left hand starts empty, so the first stage always begins by grabbing an arrow.
		guy.leftFist.GetComponent<GrabHand>().LetGo();
		
		aimDelay = 2.5f;
		maxNockTime = 0.5f;
		maxGrabTime = 1f;
	}
	
	public override void FinishClip()
	{
		base.FinishClip();
		
		// The left hand lets go 0.35 s later, so it keeps its hold for a short time after the clip
		// ends.
		guy.leftFist.GetComponent<GrabHand>().Invoke("LetGo", 0.35f);
				
		guy.rightFist.keepUpright = true;
		guy.leftFist.keepUpright = true;
		guy.rightFist.FinishAttack();
		guy.leftFist.FinishAttack();
	}
}

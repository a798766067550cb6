/*
 * Drives one hand of an enemy on each physics step. It sets the grab blend shape, drops held
 * objects when jointFatigue falls below 0.3, and picks the point its IK chain follows. That point
 * comes from a circling swing for flail-like weapons, a shield pose toward the target's nearer
 * arm, or the target transforms, with recovery after an attack. Attacks run through
 * CommenceAttack, the IsAttacking setter and FinishAttack. While isAnimating or IsAttacking is
 * set, FixedUpdate leaves the IK target alone. The force overrides pass attack forces on to the
 * wielded weapon and push the chest back when the hand is idle.
 */
using UnityEngine;

public class FisticuffFist : SeverableLimb
{
	/// <summary>
	/// Set in Awake from the same GameObject.
	/// </summary>
	public GrabHand grabHand { get; private set; }
	
	public Transform targetTransform;
	public Transform weaponTargetTransForm;
	public SeverableLimb lowerArm;
	public SeverableLimb upperArm;
	public DamagerRigidbody damager;
	public FisticuffFist otherFist;
	public bool isMainFist;
	
	public float swingExtraHeight = 8f;
	public float swingSpeed = -7.5f;
	public float swingWidth = 3f;
	
	public int grabBlendIndex;
	
	public bool keepUpright = true;
	
	public IKMuscleChain IKchain;
	
	private float temporarilyWeakenM;
	
	/// <summary>
	/// Chosen in Awake as an integer from 0 to 5; style 5 falls to the default shield pose.
	/// </summary>
	public int shieldStyle;
	
	public bool isLeftHand;
	
	float shieldLeftBias;
	float shieldUpBias;
	
	public bool isSaluting;
	
	public bool isAnimating { get; private set; }
	
	private bool isAttacking;
	public bool IsAttacking
	{
		get
		{
			return isAttacking;
		}
		// The end time is recorded only when attacking goes from true to false, so
		// RecentlyAttacked measures from the real end of an attack.
		set
		{
			if(isAttacking && !value)
			{
				lastAttackEndTime = Time.time;
			}
			isAttacking = value;
			if(IKchain != null && value == true)
				IKchain.SetMuscleTension(IKMuscleChain.Tension.Tense);
		}
	}
	
	public float lastAttackEndTime;
	
	/// <summary>
	/// True while attacking and for 0.1 s after; FistDamageRelay uses this window to detect a
	/// parry.
	/// </summary>
	public bool RecentlyAttacked
	{
		get
		{
			if(IsAttacking)
				return true;
			return Time.time - lastAttackEndTime < 0.1f;
		}
	}
	
	public bool recovering;
	Vector3 recoveringFrom;
	float recoverProgress;
	
	/// <summary>
	/// Setting isAnimating stops FixedUpdate from moving the IK target while the attack animation
	/// drives the hand.
	/// </summary>
	public void CommenceAttack()
	{
		isAnimating = true;
		if(IKchain != null)
		{
			IKchain.SetMuscleTension(IKMuscleChain.Tension.Backswing);
		}
	}
	
	/// <summary>
	/// Recovery starts only if an attack or animation was in progress. Weakening and idle tension
	/// are applied on every call.
	/// </summary>
	public void FinishAttack()
	{
		if(isAnimating || IsAttacking)
		{
			recovering = true;
			recoveringFrom = owner.chest.transform.InverseTransformPoint(transform.position);
			recoverProgress = 0f;
		}
		
		isAnimating = false;
		IsAttacking = false;
		
		TemporarilyWeaken(0.75f);
		
		if (IKchain)
		{
			IKchain.SetState(IKMuscleChain.State.IKFollow);
			IKchain.SetMuscleTension(IKMuscleChain.Tension.Idle);
		}
	}
	
	/// <summary>
	/// Morningstars, nunchucks and a chain blade held in the right hand swing in circles, but only
	/// while the AI is fighting.
	/// </summary>
	public bool swing
	{
		get
		{
			return (WieldedWeaponType == WeaponType.Morningstar || WieldedWeaponType == WeaponType.Nunchucks || (WieldedWeaponType == WeaponType.ChainBlade && !isLeftHand)) && owner.AI.state == EnemyAI.State.Fighting;
		}
	}
	
	
	
	public bool IsStable {get; private set;}
	
	public bool isWieldingWeapon
	{
		get
		{
			return grabHand.GrabbedObject != null && grabHand.GrabbedObject.GetComponent<WeaponHandle>() != null;
		}
	}
	
	public bool isWieldingTwoHandedWeapon
	{
		get
		{
			return isWieldingWeapon && grabHand.GrabbedObject.GetComponent<WeaponHandle>().weaponBase.IsTwoHanded;
		}
	}
	
	bool wasGrabbing;
	
	/// <summary>
	/// A grabbed object that is not a WeaponHandle counts as None.
	/// </summary>
	public WeaponType WieldedWeaponType
	{
		get
		{
			if(grabHand.GrabbedObject == null)
				return WeaponType.None;
			else if(grabHand.GrabbedObject is WeaponHandle)
				return grabHand.GrabbedObject.GetComponent<WeaponHandle>().weaponBase.type;
			
			return WeaponType.None;
		}
	}
	
	public void TemporarilyWeaken(float amount)
	{
		if(IKchain != null)
			IKchain.TemporarilyWeaken(amount);
	}
	
	public bool isWieldingShield
	{
		get
		{
			if(GetComponent<GrabHand>() != null && GetComponent<GrabHand>().GrabbedObject != null && GetComponent<GrabHand>().GrabbedObject.GetComponent<WeaponBase>() != null && GetComponent<GrabHand>().GrabbedObject.GetComponent<WeaponBase>().type == WeaponType.Shield)
				return true;
			return false;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		damager = GetComponent<DamagerRigidbody>();
		grabHand = GetComponent<GrabHand>();
		shieldStyle = Random.Range(0, 6);
	}
	
	/// <summary>
	/// Giants and shoulder lackeys use blend shapes 7 and 8 for grabbing unless pinata mode is on.
	/// </summary>
	protected override void Start ()
	{
		base.Start ();
		
		if(!Options.Instance.pinataMode)
		{
			if(owner.type == SpecialEnemyType.Giant || owner.type == SpecialEnemyType.ShoulderLackey)
			{
				if(isLeftHand == true)
					grabBlendIndex = 7;
				else
					grabBlendIndex = 8;
			}
		}
	}
	
	protected override void FixedUpdate ()
	{
		base.FixedUpdate();
		
		if(owner.IsDead)
			return;
		
		// wasGrabbing limits blend shape writes to the steps where grabbing starts or stops.
		if(grabHand.GrabbedObject != null)
		{
			if(wasGrabbing == false)
				owner.meshRenderer.SetBlendShapeWeight(grabBlendIndex, 100f);
			wasGrabbing = true;
			
			// Below 0.3 jointFatigue the hand drops its object and reports a disarm.
			if(jointFatigue < 0.3f)
			{
				if(grabHand.GrabbedObject != null)
				{
					GameController.NotifyStyleAction(StyleAction.Disarm, transform.position);
				}
				grabHand.LetGo();
			}
		}
		else if(wasGrabbing == true)
		{
			owner.meshRenderer.SetBlendShapeWeight(grabBlendIndex, 0f);
			wasGrabbing = false;
		}
		
		if(swing && !IsSevered && keepUpright)
		{
			Vector3 sideFUp = (base.transform.position - owner.chest.transform.position);
			
			if(isAnimating == false)
			{
				// The target circles above the weapon target in the chest's right and forward
				// plane. With the defaults, sideways runs from -3 to 3 and forward from 2 to 8,
				// and one turn takes about 0.84 s (2π / 7.5); the negative speed runs the circle
				// backward.
				Vector3 target = weaponTargetTransForm.position + Vector3.up * swingExtraHeight;
				
				float sideways = Mathf.Sin(Time.time * swingSpeed) * swingWidth;
				float forward = Mathf.Cos(Time.time * swingSpeed) * swingWidth + 5f;
				target += owner.chest.transform.right * sideways + owner.chest.transform.forward * forward;
				
				if(IKchain != null)
				{
					IKchain.SetMuscleTension(IKMuscleChain.Tension.Backswing);
					IKchain.SetTargetPos(target, Space.World, true);
				}
			}
		}
		else if(keepUpright && !IsSevered)
		{
			Vector3 sideFUp = (base.transform.position - owner.chest.transform.position);
			
			Vector3 toTarget = Vector3.zero;
			
			if(isWieldingWeapon)
			{
				if(isWieldingShield)
				{
					Vector3 targetPos = owner.AI.target.position;
					
					// The shield faces the target's left arm if it is nearer than the right arm
					// position; otherwise it faces the right arm if there is one, and otherwise
					// the target's own position.
					if(GameController.Player != null)
					{
						
						bool leftIsMainTarget = false;
						bool rightIsMainTarget = false;
						
						if(owner.AI.target.HasRightArm())
						{
							rightIsMainTarget = true;
						}
						if(owner.AI.target.HasLeftArm())
						{
							if(Vector3.Distance(owner.AI.target.leftArmPos, transform.position) < Vector3.Distance(owner.AI.target.rightArmPos, transform.position))
							{
								leftIsMainTarget = true;
							}
						}
						if(leftIsMainTarget)
						{
							targetPos = owner.AI.target.leftArmPos;
						}
						else if(rightIsMainTarget)
						{
							targetPos = owner.AI.target.rightArmPos;
						}
						if(!leftIsMainTarget && !rightIsMainTarget)
						{
							targetPos = owner.AI.target.position;
						}
					}
					
					Vector3 shieldDir = targetPos - owner.chest.transform.position;
					shieldDir.Normalize();
					
					// When the other fist attacks or swings a morningstar, the shield stays closer
					// (7.5 units out), 7.5 units to the chest's left and 2.5 lower.
					if(otherFist.IsAttacking || otherFist.WieldedWeaponType == WeaponType.Morningstar)
						toTarget = ((owner.chest.transform.position + shieldDir * 7.5f) - transform.position) - owner.chest.transform.right * 7.5f + Vector3.down * 2.5f;
					else
					{
					// Each style holds the shield 11 units from the chest toward the target, with
					// its own height and side offsets; some offsets differ for the left hand.
					switch(shieldStyle)
					{
					case 0:
						if(isLeftHand)
							toTarget = ((owner.chest.transform.position + shieldDir * 11f) - transform.position) + Vector3.up * 3f - owner.chest.transform.right * 7.6f;
						else
							toTarget = ((owner.chest.transform.position + shieldDir * 11f) - transform.position) + Vector3.up * 3f;
						break;
					case 1:
							toTarget = ((owner.chest.transform.position + shieldDir * 11f) - transform.position) + Vector3.up * 3f;
						break;
					case 2:
						if(isLeftHand)
							toTarget = ((owner.chest.transform.position + shieldDir * 11f) - transform.position) + Vector3.up * 4f - owner.chest.transform.right * 2f;
						else
							toTarget = ((owner.chest.transform.position + shieldDir * 11f) - transform.position) + Vector3.up * 3f;
						break;
					case 3:
						if(isLeftHand)
							toTarget = ((owner.chest.transform.position + shieldDir * 11f) - transform.position) - Vector3.up * 2f - owner.chest.transform.right * 2f;
						else
							toTarget = ((owner.chest.transform.position + shieldDir * 11f) - transform.position) - Vector3.up * 2f;
						break;
					case 4:
						toTarget = ((owner.chest.transform.position + shieldDir * 11f) - transform.position) - Vector3.up * 3f;
						break;
					
					default:
						toTarget = ((owner.chest.transform.position + shieldDir * 11f) - transform.position);
						break;
					}
					}
					
				}
				else
					toTarget = GetFistTargetDirection();
			}
			else
				toTarget = GetFistTargetDirection();
			
			if(isSaluting)
				toTarget += Vector3.up * 10f;
			
			// IsStable holds while the hand is within 3 units of its target, after the salute
			// lift.
			float mag = toTarget.magnitude;
			
			if(mag < 3f)
				IsStable = true;
			else
				IsStable = false;
			
			Vector3 handVel = GetComponent<Rigidbody>().velocity;
			
			Vector3 goTargetPos = (transform.position + toTarget);
			
			float closeEnough = 0f;
			
			if(owner.AI.state == EnemyAI.State.Fighting && isWieldingShield)
				closeEnough = 0f;
			else
				closeEnough = Vector3.Dot(toTarget.normalized, handVel.normalized);
			
			closeEnough = Mathf.Clamp(closeEnough, -1f, 0.5f);
			
			if(recovering)
			{
				closeEnough = 0f;
			}
			
			temporarilyWeakenM = Mathf.MoveTowards(temporarilyWeakenM, 0f, Time.deltaTime);
			
			// A dazed owner moves the hand only a fifth of the way to its target.
			if(owner.IsDazed)
				toTarget *= 0.2f;
			
			// The left hand keeps its IK target while the other hand salutes, except for the
			// BadgerMancer. A saluting hand aims halfway to its lifted target.
			if(!(isLeftHand && otherFist != null && otherFist.isSaluting && owner.type != SpecialEnemyType.BadgerMancer))
			{
				if(!isAnimating && !IsAttacking && IKchain != null)
				{
					if(isSaluting)
						IKchain.SetTargetPos(Vector3.Lerp(transform.position, goTargetPos, 0.5f));
					else
						IKchain.SetTargetPos(goTargetPos);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the offset from the hand to where it should go. A BadgerMancer holding something
	/// keeps the hand 15 units out to its side. During recovery with an IK chain, the chain's
	/// target is moved to the hand and recovery ends at once. Without a chain, the hand's
	/// chest-local position turns toward the aim by at most 0.436 radians per call. When the hand
	/// is behind the chest, the aim point is doubled and the hand's height is ignored. Recovery
	/// ends once the two points are within 5 units.
	/// </summary>
	Vector3 GetFistTargetDirection()
	{
		Vector3 curTarget;
		
		if(owner.type == SpecialEnemyType.BadgerMancer && grabHand.GrabbedObject != null)
		{
			if(isLeftHand)
				curTarget = owner.chest.transform.position - owner.chest.transform.right * 15f;
			else
				curTarget = owner.chest.transform.position + owner.chest.transform.right * 15f;
			
			return curTarget - transform.position;
		}
		if(isWieldingWeapon)
		{
			curTarget = weaponTargetTransForm.position;
		}
		else
			curTarget = targetTransform.position;
		
		if(recovering)
		{
			if(IKchain != null)
			{
				IKchain.targetTransform.position = transform.position;
				recovering = false;
			}
			else
			{
				Vector3 aimAngle = owner.chest.transform.InverseTransformPoint(curTarget);
				
				Vector3 handAngle = owner.chest.transform.InverseTransformPoint(transform.position);
				
				if(Vector3.Distance(aimAngle, handAngle) > 5f)
				{
					float angleMult = 1f;
					
					if(handAngle.z < 0f)
					{
						angleMult = 2f;
						handAngle.y = 0f;
					}
					
					Vector3 remaining = Vector3.RotateTowards(handAngle, aimAngle * angleMult, 0.43633232f, Time.deltaTime);
					curTarget = owner.chest.transform.TransformPoint(remaining);
				}
				else
					recovering = false;
			}
		}
		
		return curTarget - transform.position;
	}
	
	/// <summary>
	/// Runs only once. The severed fist hits at half damage, stays damaging, loses its damage
	/// immunities and makes the other hand drop a two-handed weapon.
	/// </summary>
	public override void Sever (GameObject sender)
	{
		if(IsSevered == false)
		{
			base.Sever (sender);
			GetComponent<DamagerRigidbody>().scaleDamage = 0.5f;
			GetComponent<DamagerRigidbody>().bonusVelocity = 0.5f;
			isAnimating = false;
			GetComponent<DamagerRigidbody>().isDamaging = true;
			GetComponent<FistDamageRelay>().immuneToDamageTypes = new DamageType[]{};
			
			if(isWieldingTwoHandedWeapon)
				otherFist.GetComponent<GrabHand>().LetGo();
		}
	}
	
	/// <summary>
	/// During an attack, ongoing forces also go to the weapon's rigidbody, times the handle's
	/// factor, or the weaponBase's rigidbody and factor when the handle has none. Impulse and
	/// VelocityChange forces are not passed on.
	/// </summary>
	public override void AddForce (Vector3 force, ForceMode forceMode = ForceMode.Force)
	{
		base.AddForce (force, forceMode);
		
		if(IsAttacking && !IsSevered && forceMode != ForceMode.Impulse && forceMode != ForceMode.VelocityChange)
		{
			if(grabHand.GrabbedObject != null && grabHand.GrabbedObject.GetComponent<WeaponHandle>() != null)
			{
				WeaponHandle handle = grabHand.GrabbedObject.GetComponent<WeaponHandle>();
				
				Rigidbody addForceRigidbody = handle.addForceToRigidbodyIfWieldedByEnemy;
				
				float forceFactor = 0f;
				
				if(addForceRigidbody != null)
					forceFactor = handle.addForceFactor;
				else
				{
					addForceRigidbody = handle.weaponBase.addForceToRigidbodyIfWieldedByEnemy;
					forceFactor = handle.weaponBase.addForceToRigidbodyFactor;
				}
				
				if(addForceRigidbody != null)
					addForceRigidbody.AddForce(force * forceFactor, forceMode);	
			}
		}
	}
	
	public override void AddForceAtPosition (Vector3 force, Vector3 position, ForceMode forceMode = ForceMode.Force)
	{
		base.AddForceAtPosition (force, position, forceMode);
		
		if(IsAttacking && !IsSevered && forceMode != ForceMode.Impulse && forceMode != ForceMode.VelocityChange)
		{
			if(grabHand.GrabbedObject != null && grabHand.GrabbedObject.GetComponent<WeaponHandle>() != null)
			{
				
				WeaponHandle handle = grabHand.GrabbedObject.GetComponent<WeaponHandle>();
				
				Rigidbody addForceRigidbody = handle.addForceToRigidbodyIfWieldedByEnemy;
				
				float forceFactor = 0f;
				
				if(addForceRigidbody != null)
					forceFactor = handle.addForceFactor;
				else
				{
					addForceRigidbody = handle.weaponBase.addForceToRigidbodyIfWieldedByEnemy;
					forceFactor = handle.weaponBase.addForceToRigidbodyFactor;
				}
				
				if(addForceRigidbody != null)
					addForceRigidbody.AddForce(force * forceFactor, forceMode);	
			}
		}
		else if(IsAttacking == false && isAnimating == false && !IsSevered && forceMode == ForceMode.Force)
		{
			// When the hand is idle, an ordinary Force pushes the chest the opposite way, so
			// pushes on the hand act against the body.
			owner.chest.AddForce(-force);
		}
	}
}

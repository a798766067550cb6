/*
 * Armor attached to a SeverableLimb. At Start it is parented under the limb's owner and held to
 * the limb's rigidbody by a FixedJoint. It comes off when Damage uses up the health it inherits,
 * or when a grab pulls on it too hard or too long. Detach unlinks it from the limb and tells a
 * living owner, then either shatters it into shatteredPrefab and destroys it, or pops it off as a
 * loose body with its colliders off. Update later turns the colliders back on and makes the piece
 * a grabbable fist-type weapon.
 */
using UnityEngine;
using System.Collections.Generic;
using LansaTor;

public class ArmorPiece : DamageRelay {
	
	/// <summary>
	/// Seconds after detaching before Update first tries to re-enable the colliders.
	/// </summary>
	float colliderEnableDelay = 0.7f;
	/// <summary>
	/// Budget of grab-joint force times seconds; a steady force of 10000 empties it in 1.5 seconds.
	/// </summary>
	float jointFatiqueLeft = 15000;
	
	public bool detached;
	bool haveEnabledColliders;
	
	/// <summary>
	/// Filled in Awake with every child collider, inactive ones included; Detach removes the mesh
	/// colliders from it.
	/// </summary>
	public List<Collider> colliders;
	
	public SeverableLimb armoredTo;
	
	public Material goldMaterial;
	public Material blackMaterial;
	public Material bronzeMaterial;

	Grabbable grabbable;
	
	public GameObject shatteredPrefab;
	
	public enum ShatterSound {
		
		Normal, Small, Special, Leather
		
	}
	
	public ShatterSound shatterSound;
	
	/// <summary>
	/// Replaces the shared material on every child renderer, or only logs when none is assigned;
	/// the black and bronze setters below work the same way.
	/// </summary>
	public void SetMaterialGold() {
		if (goldMaterial != null) {
			foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
				
				r.sharedMaterial = goldMaterial;
				
			}
		} else {
			Debug.Log("No gold material for " + name);
		}
	}
	
	public void SetMaterialBlack() {
		if (blackMaterial != null) {
			foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
				r.sharedMaterial = blackMaterial;
			}
		} else {
			Debug.Log("No black material for " + name);
		}
	}
	
	public void SetMaterialBronze() {
		if (bronzeMaterial != null) {
			foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
				
				r.sharedMaterial = bronzeMaterial;
				
			}
		} else {
			Debug.Log("No bronze material for " + name);
		}
	}

	public override bool IsArmorPiece {
		get {
			
			return true;
			
		}
	}
	
	void Awake () {
		
		colliders.AddRange(GetComponentsInChildren<Collider>(true));
		
		grabbable = GetComponent<Grabbable>();
		
	}
	
	protected override void Start () {
		base.Start();
		
		if (armoredTo != null) {

			armoredTo.armorPiece = this;

			transform.parent = armoredTo.owner.transform;
			
			GetComponent<Rigidbody>().isKinematic = false;
			
			FixedJoint armorJoint = gameObject.AddComponent<FixedJoint>();
			armorJoint.connectedBody = armoredTo.rigidbody;
			
		}
	}
	
	void FixedUpdate() {
		
		if (grabbable != null) {
			
			if (!detached && grabbable.IsGrabbed) {
				
				// In FixedUpdate, Time.deltaTime is the fixed step, so the budget drains by force
				// per physics step; a single step above 30000 rips the piece off at once.
				float jointForce = grabbable.grabbedBy.GrabJoint.currentForce.magnitude;
				
				jointFatiqueLeft -= Time.deltaTime * jointForce;
			
				if (jointFatiqueLeft <= 0 || jointForce > 30000) {
					
					if (armoredTo != null && armoredTo.owner != null) {
						
						armoredTo.owner.NotifyHelmetRippedOff();
						
					}
					
					// Zero force and no collision: without a prefab the piece pops off with a zero
					// velocity change.
					Detach(transform.position, Vector3.zero, null);
					
					SoundController.PlaySoundEffect("HelmetRipPop", 0.65f, base.transform.position);
					
				}
				
			}
		}
	}
	
	void Update () {
		
		if (detached && !haveEnabledColliders) {
			
			colliderEnableDelay -= Time.deltaTime;
			
			if (colliderEnableDelay <= 0) {
				
				// After the delay this runs each frame until it succeeds: any sphere, box or
				// capsule check that finds an overlap clears obstructed, and the colliders come
				// back only while it stays true.
				bool obstructed = true;
				
				foreach (Collider c in colliders) {
					if (c is SphereCollider) {
						SphereCollider sc = c as SphereCollider;
						if (Physics.CheckSphere(sc.transform.TransformPoint(sc.center), sc.radius)) {
							obstructed = false;
						}
					} else if (c is BoxCollider) {
						BoxCollider b = c as BoxCollider;
						if (Physics.CheckBox(b.transform.TransformPoint(b.center), transform.TransformVector(b.size * 2))) {
							obstructed = false;
						}
					}  else if (c is CapsuleCollider) {
						CapsuleCollider cc = c as CapsuleCollider;
						if (Physics.CheckSphere(c.transform.TransformPoint(cc.center), cc.height + cc.radius)) {
							obstructed = false;
						}
					}
				}
				
				if (obstructed) {
				
					haveEnabledColliders = true;
					
					foreach (Collider c in colliders) {
						
						gameObject.layer = LayerMask.NameToLayer("Default");
						
						c.enabled = true;
						
						c.gameObject.SetActive(true);
						
					}
					
					// Reuses the existing Grabbable or adds one so the loose piece can be picked
					// up; the added DamagerRigidbody makes it deal fist damage.
					Grabbable g = grabbable != null ? grabbable : gameObject.AddComponent<Grabbable>();
					
					g.grabRigidbody = GetComponent<Rigidbody>();
					
					g.grabWobbly = true;
					
					DamagerRigidbody dg = gameObject.AddComponent<DamagerRigidbody>();
					dg.damageType = DamageType.Fist;
					dg.minimumDamageVelocity = 50;
					dg.bonusVelocity = 0.25f;
					dg.scaleDamage = 1f;
					
				}
				
			}
			
		}
	}
	
	public override bool Damage(DamageType damageType, Vector3 relativeVelocity, Vector3 force, Vector3 pos, GameObject sender, Vector3 hitNormal, Collision collision, AITargetable responsibleEntity, bool isFloor = false) {
		
		// Volume is 1.5% of the unscaled damage capped at 0.5, so a damage of 20 plays at 0.3;
		// fist hits sound soft, all others hard.
		float damage = force.magnitude * GameController.ForceToDamageMultiplier;
		
		if (damageType == DamageType.Fist) {
			
			float gain = Mathf.Clamp(damage * 0.015f, 0, 0.5f);
			
			SoundController.PlaySoundEffect("ShieldImpactSoft", gain, transform.position);
			
		} else {
			
			float gain = Mathf.Clamp(damage * 0.015f, 0, 0.5f);
			
			SoundController.PlaySoundEffect("ShieldImpactHard", gain, transform.position);
			
		}
		
		// Arrows deal 1.5 times the damage, cuts and stabs half, so 40 cut damage becomes 20.
		switch (damageType) {
		case DamageType.Fist:
			break;
		case DamageType.Blunt:
			break;
		case DamageType.Arrow:
			
			damage *= 1.5f;
			
			break;
		case DamageType.Cut:
			
			damage *= 0.5f;
			break;
		case DamageType.Stab:
			damage *= 0.5f;
			
			break;
		default:
			break;
		}
		
		// An arrow from an enemy whose AI serves this Defender owner is reported as friendly fire;
		// sources that are not an Enemy fail the as-cast and are skipped.
		if (damageType == DamageType.Arrow && responsibleEntity != null && armoredTo != null && armoredTo.owner.type == SpecialEnemyType.Defender) {
			
			Enemy other = responsibleEntity as Enemy;
			
			if (other != null && other.AI.isLackeyFor == armoredTo.owner) {
				
				armoredTo.owner.NotifyGotHitByFriendlyFire();
				
			}
			
		}
		
		return DamageInternal(pos, force, damage, collision, damageType);
	}
	
	protected virtual bool DamageInternal(Vector3 pos, Vector3 force, float amount, Collision collision, DamageType damageType) {

		// Returns true only on the hit that detaches; later hits lower health further but return
		// false.
		health -= amount;
		
		if (health <= 0 && !detached) {
			
			Detach(pos, force, collision);
			
			return true;
			
		}
		
		return false;
		
	}
	
	public virtual void Detach(Vector3 pos, Vector3 force, Collision collision) {
		
		
		// The guard makes the body run once, whether reached from a hit or a grab rip.
		if (!detached) {

			transform.parent = null;
			
			detached = true;
			
			gameObject.AddComponent<DespawnTracker>();
			
			if (GetComponent<FixedJoint>() != null) {
				
				Destroy(GetComponent<FixedJoint>());
				
			}
		
			if (armoredTo != null) {
				
				// The style action and owner notice happen only while the owner is alive; the
				// limb's back-link is cleared either way.
				if (!armoredTo.owner.dead) {
					
					GameController.NotifyStyleAction(StyleAction.UndressOpponent, transform.position);
					
					armoredTo.owner.NotifyArmorPieceRemoved(armoredTo);
					
				}
				
				armoredTo.armorPiece = null;
				
			}
			
			armoredTo = null;
			
			if (shatteredPrefab == null) {
				
				if (shatterSound == ShatterSound.Leather) {
					
					SoundController.PlaySoundEffect("ArmorShatterLeather", 0.65f, transform.position);
					
				}
				
				Vector3 impactNormal;
				
				if (collision != null) {
					
					impactNormal = collision.contacts[0].normal;
					
				} else {
					
					impactNormal = Random.onUnitSphere;
					
				}
				
				// Direction averages the contact normal, the reverse of the force and up; speed is
				// the force magnitude clamped to 0..5, so any force of 5 or more gives a velocity
				// change of 5.
				Vector3 popVector = (impactNormal * 0.33f - force.normalized * 0.33f + Vector3.up * 0.33f).normalized;
				
				float popVelocity = Mathf.Clamp(force.magnitude, 0, 5);
				
				GetComponent<Rigidbody>().isKinematic = false;
				
				// Mesh colliders are destroyed and removed from the list so Update never
				// re-enables them; the rest are switched off until then.
				MeshCollider[] convexColliders = GetComponentsInChildren<MeshCollider>();
				
				foreach (MeshCollider c in convexColliders) {
					
					colliders.Remove(c);
					
					Destroy(c);
					
				}
				
				GetComponent<Rigidbody>().AddForceAtPosition(popVector * popVelocity, pos, ForceMode.VelocityChange);
				
				foreach (Collider c in colliders) {
					
					c.enabled = false;
					
				}
				
			} else {
				
				if (shatterSound == ShatterSound.Special) {
					
					SoundController.PlaySoundEffect("ArmorShatterSpecial", 0.85f, transform.position);

				} else if (shatterSound == ShatterSound.Small) {
					
					SoundController.PlaySoundEffect("ArmorShatterSmall", 0.65f, transform.position);

				} else if (shatterSound == ShatterSound.Normal) {

					SoundController.PlaySoundEffect("ArmorShatter", 0.75f, transform.position);


				} else if (shatterSound == ShatterSound.Leather) {
					
					SoundController.PlaySoundEffect("ArmorShatterLeather", 0.65f, transform.position);
					
				}
				
				// The sound plays even when the armorShatters option skips the broken copy, and
				// the piece itself is destroyed either way.
				if (Options.Instance.armorShatters) {
					
					GameObject broken = Instantiate(shatteredPrefab, transform.position, transform.rotation);
					
					broken.transform.localScale = transform.lossyScale;
					
					broken.GetComponent<ShatteredArmor>().breakVector = force;
					
					broken.GetComponent<ShatteredArmor>().breakPoint = pos;
				
				}
							
				Destroy(gameObject);
				
			}
			
		}
		
	}
	
}

/*
 * Runs a hand-held bow with quiver slots that are filled with spawned arrows in Awake. While the
 * bow is held and nothing is nocked, each physics step looks near the nock and rest points for a
 * held arrow to nock. With an arrow nocked, the bow aims from the arrow toward the rest point, and
 * the limbs, string line, draw sound and controller vibration follow the draw distance. FireArrow
 * launches the arrow when it or the bow is released, and ResetAnimation returns the bow to rest.
 * The nockedArrow field links these paths and must be cleared on firing.
 */
using System;
using UnityEngine;

public class Bow : WeaponHandle
{
	public override void Grabbed(GrabHand hand)
	{
		// While held, the bow and its collider sit on a no-collision layer and the bow is
		// kinematic so it follows the hand. Its quiver arrows can be taken only while the bow is
		// held.
		GameObject colliderObject = this.bowCollider.gameObject;
		int layer = LayerMask.NameToLayer("NoCollision");
		base.gameObject.layer = layer;
		colliderObject.layer = layer;
		base.GetComponent<Rigidbody>().isKinematic = true;
		this.SetAllArrowsGrabbable(true);
		base.Grabbed(hand);
	}

	private void SetAllArrowsGrabbable(bool grabbable)
	{
		for (int i = 0; i < this.heldArrows.Length; i++)
		{
			if (this.heldArrows[i] != null)
			{
				this.heldArrows[i].isCurrentlyGrabbale = grabbable;
			}
		}
	}

	private void ResetAnimation()
	{
		for (int i = 0; i < this.botBones.Length; i++)
		{
			this.botBones[i].transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
		}
		for (int j = 0; j < this.topBones.Length; j++)
		{
			this.topBones[j].transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
		}
		this.bowStringLine.SetPosition(0, base.transform.InverseTransformPoint(this.bowStringAttachPoints[0].position));
		this.bowStringLine.SetPosition(2, base.transform.InverseTransformPoint(this.bowStringAttachPoints[1].position));
		// Puts the nock point at the midpoint of the string ends; ends at local (0,1,0) and
		// (0,-1,0) give (0,0,0).
		this.nockPoint.transform.localPosition = (base.transform.InverseTransformPoint(this.bowStringAttachPoints[1].position) + base.transform.InverseTransformPoint(this.bowStringAttachPoints[0].position)) * 0.5f;
		this.bowStringLine.SetPosition(1, this.nockPoint.transform.localPosition);
	}

	private void RunAnimation()
	{
		float drawDistance = 0f;
		if (this.nockedArrow != null)
		{
			drawDistance = Vector3.Distance(this.nockedArrow.transform.position, this.nockRestPoint.position);
		}
		// Counts only the pull beyond the resting gap, clamped to 0 to 100. For example, a
		// distance of 3 with defaultDistance 1 gives 2. With pullToAnimM 10, that turns the bottom
		// bones +20 and the top bones -20 degrees about Y.
		drawDistance = Mathf.Clamp(drawDistance - this.defaultDistance, 0f, 100f);
		drawDistance += this.testVel;
		for (int i = 0; i < this.botBones.Length; i++)
		{
			this.botBones[i].transform.localRotation = Quaternion.Euler(0f, this.pullToAnimM * drawDistance, 0f);
		}
		for (int j = 0; j < this.topBones.Length; j++)
		{
			this.topBones[j].transform.localRotation = Quaternion.Euler(0f, -this.pullToAnimM * drawDistance, 0f);
		}
		this.bowStringLine.SetPosition(0, base.transform.InverseTransformPoint(this.bowStringAttachPoints[0].position));
		this.bowStringLine.SetPosition(2, base.transform.InverseTransformPoint(this.bowStringAttachPoints[1].position));
		this.bowStringLine.SetPosition(1, this.nockPoint.transform.localPosition);
	}

	internal void FireArrow()
	{
		if (this.nockedArrow != null)
		{
			this.nockedArrow.GetComponent<Rigidbody>().isKinematic = false;
			// The launch direction runs from the arrow toward the rest point.
			Vector3 launchDirection = this.nockRestPoint.position - this.nockedArrow.transform.position;
			this.nockPoint.transform.localPosition = base.transform.InverseTransformPoint(this.bowStringAttachPoints[1].position) + base.transform.InverseTransformPoint(this.bowStringAttachPoints[0].position);
			float drawDistance = Vector3.Distance(this.nockedArrow.transform.position, this.nockRestPoint.position);
			// An arrow pushed forward past the rest point gets a draw of zero, so it leaves with
			// no speed.
			if (Vector3.Dot(base.transform.forward, launchDirection) <= 0f)
			{
				drawDistance = 0f;
			}
			Physics.IgnoreCollision(this.nockedArrow.GetComponent<Collider>(), this.bowCollider);
			// The speed is velocityMultiplier times the draw distance; at the default of 10, a
			// draw of 2 gives 20. The bow collider was ignored just before this so the arrow does
			// not hit the bow on launch.
			this.nockedArrow.GetComponent<Rigidbody>().velocity = launchDirection.normalized * this.velocityMultiplier * drawDistance;
			this.nockedArrow.Fire();
			// Cleared before the animation reset so a later release or drop cannot fire the same
			// arrow twice.
			this.nockedArrow = null;
			this.bowStringLine.SetPosition(0, this.bowStringAttachPoints[0].localPosition);
			this.bowStringLine.SetPosition(2, this.bowStringAttachPoints[1].localPosition);
			LansaTor.SoundController.PlaySoundEffect("ShootArrow", 0.7f, this.nockPoint.position, 128);
			this.bowStringLine.SetPosition(1, this.nockPoint.transform.localPosition);
			this.ResetAnimation();
		}
	}

	public override void LetGo(GrabHand hand)
	{
		// Dropping the bow with an arrow nocked shoots it before the physics and layers are
		// restored.
		if (this.nockedArrow != null)
		{
			this.FireArrow();
		}
		base.GetComponent<Rigidbody>().isKinematic = false;
		GameObject colliderObject = this.bowCollider.gameObject;
		int layer = LayerMask.NameToLayer("Default");
		base.gameObject.layer = layer;
		colliderObject.layer = layer;
		this.SetAllArrowsGrabbable(false);
		base.LetGo(hand);
	}

	protected override void Awake()
	{
		base.Awake();
		this.bowStringLine = base.GetComponent<LineRenderer>();
		this.nockPoint.transform.localPosition = (base.transform.InverseTransformPoint(this.bowStringAttachPoints[1].position) + base.transform.InverseTransformPoint(this.bowStringAttachPoints[0].position)) * 0.5f;
		// The string line has three points: 0 and 2 are the ends, and 1 is the nock point.
		this.bowStringLine.SetPosition(0, base.transform.InverseTransformPoint(this.bowStringAttachPoints[0].position));
		this.bowStringLine.SetPosition(2, base.transform.InverseTransformPoint(this.bowStringAttachPoints[1].position));
		this.bowStringLine.SetPosition(1, this.nockPoint.transform.localPosition);
		// The resting gap between the nock point and the rest point, subtracted from every later
		// draw measurement.
		this.defaultDistance = Vector3.Distance(this.nockPoint.transform.position, this.nockRestPoint.transform.position);
		this.audio = base.GetComponent<AudioSource>();
		// One slot per arrow holder, matched by index.
		this.heldArrows = new Arrow[this.arrowHolders.Length];
		if (GameController.IsSpecialBowLevel)
		{
			// On a special bow level only the first holder is filled; otherwise every holder gets
			// an arrow.
			if (this.arrowHolders.Length > 0 && this.prefabHolder != null)
			{
				GameObject arrowPrefab = this.prefabHolder.GetWeaponPrefab(WeaponType.Arrow).gameObject;
				GameObject arrowObject = UnityEngine.Object.Instantiate<GameObject>(arrowPrefab, this.arrowHolders[0].position, this.arrowHolders[0].rotation);
				arrowObject.transform.localScale = base.transform.localScale;
				this.GrabArrow(arrowObject.GetComponent<Arrow>());
			}
		}
		else
		{
			foreach (Transform holder in this.arrowHolders)
			{
				if (this.prefabHolder != null)
				{
					GameObject arrowPrefab = this.prefabHolder.GetWeaponPrefab(WeaponType.Arrow).gameObject;
					GameObject arrowObject = UnityEngine.Object.Instantiate<GameObject>(arrowPrefab, holder.position, holder.rotation);
					arrowObject.transform.localScale = base.transform.localScale;
					this.GrabArrow(arrowObject.GetComponent<Arrow>());
				}
			}
		}
		// Spawned arrows start ungrabbable until the bow itself is grabbed.
		this.SetAllArrowsGrabbable(false);
	}

	private void FixedUpdate()
	{
		if (this.nockedArrow == null && base.BeingWielded)
		{
			// Looks within 0.75 units for colliders on the ArrowNock layer, first at the nock
			// point and then at the rest point. Only the first hit is checked, its parent must
			// carry an Arrow, and that arrow must be held.
			Collider[] nocks = Physics.OverlapSphere(this.nockPoint.transform.position, 0.75f, 1 << LayerMask.NameToLayer("ArrowNock"));
			if (nocks.Length > 0)
			{
				Arrow nearbyArrow = nocks[0].gameObject.transform.parent.GetComponent<Arrow>();
				if (nearbyArrow != null && nearbyArrow.BeingWielded)
				{
					this.Nock(nearbyArrow);
				}
			}
			else
			{
				nocks = Physics.OverlapSphere(this.nockRestPoint.transform.position, 0.75f, 1 << LayerMask.NameToLayer("ArrowNock"));
				if (nocks.Length > 0)
				{
					Arrow nearbyArrow = nocks[0].gameObject.transform.parent.GetComponent<Arrow>();
					if (nearbyArrow != null && nearbyArrow.BeingWielded)
					{
						this.Nock(nearbyArrow);
					}
				}
			}
		}
		// Inspector triggers, each cleared after one use.
		if (this.nockNow)
		{
			this.Nock(this.testNockArrow);
			this.nockNow = false;
		}
		if (this.fireNow)
		{
			this.fireNow = false;
			this.FireArrow();
		}
		if (this.grabbedBy != null)
		{
			Transform holdPoint = this.grabbedBy.transform;
			// A player hand holds the bow at its own transform; other hands use their anchor
			// point.
			if (!this.grabbedBy.isPlayer)
			{
				holdPoint = this.grabbedBy.anchorPoint;
			}
			base.transform.position = holdPoint.transform.position;
			base.transform.rotation = holdPoint.transform.rotation;
			// While drawn, the bow faces from the arrow to the rest point, and the string centre
			// and the arrow follow that same line.
			if (this.nockedArrow != null)
			{
				Vector3 aimDirection = this.nockRestPoint.position - this.nockedArrow.transform.position;
				base.transform.rotation = Quaternion.LookRotation(aimDirection, holdPoint.transform.up);
				this.nockPoint.transform.position = this.nockedArrow.transform.position;
				Vector3 stringDirection = this.nockRestPoint.position - this.nockPoint.position;
				this.nockedArrow.transform.rotation = Quaternion.LookRotation(stringDirection, this.nockedArrow.transform.up);
				this.bowStringLine.SetPosition(1, this.nockPoint.transform.localPosition);
			}
		}
		this.RunAnimation();
		this.RunSound();
	}

	private void RunSound()
	{
		if (this.grabbedBy != null && this.nockedArrow != null)
		{
			Vector3 pull = this.nockRestPoint.position - this.nockedArrow.transform.position;
			// Puts the nock point back to the midpoint between the string ends, so the comparison
			// below uses the resting gap.
			this.nockPoint.transform.localPosition = (this.bowStringAttachPoints[1].localPosition + this.bowStringAttachPoints[0].localPosition) * 0.5f;
			float drawDistance = Vector3.Distance(this.nockedArrow.transform.position, this.nockRestPoint.position);
			// The draw counts as zero unless the arrow is farther from the rest point than the
			// resting nock point is.
			if (pull.magnitude < Vector3.Distance(this.nockPoint.transform.position, this.nockRestPoint.transform.position))
			{
				drawDistance = 0f;
			}
			if (!this.audio.isPlaying)
			{
				this.audio.Play();
			}
			if (drawDistance - this.lastVel > 0f && this.audio.volume < 0.2f)
			{
				this.audio.volume = 0.2f;
			}
			// Volume rises by the gain in draw since the last step and decays by 3 per second.
			// Going from 2 to 3 with a step of 0.02 adds 1 and then removes 0.06. Pulling further
			// first lifts the volume to at least 0.2.
			this.audio.volume += drawDistance - this.lastVel;
			this.lastVel = drawDistance;
			this.audio.volume -= Time.deltaTime * 3f;
			// Pitch runs from 0.5 to 2; a draw of 5 gives 1.0.
			this.audio.pitch = 0.5f + Mathf.Clamp(drawDistance / 10f, 0f, 1.5f);
			if (this.grabbedBy.ownerFist != null)
			{
				this.grabbedBy.ownerFist.VibrateControllerContinuous(drawDistance / 15f);
			}
		}
		else
		{
			this.lastVel = 0f;
			this.audio.Stop();
		}
	}

	public void Nock(Arrow arrow)
	{
		// Aligns the arrow from the nock point toward the rest point, makes it kinematic and
		// places it on the string. Both sides record the link, and a non-null nockedArrow stops
		// the nock search.
		Vector3 nockDirection = this.nockRestPoint.position - this.nockPoint.position;
		arrow.transform.rotation = Quaternion.LookRotation(nockDirection, arrow.transform.up);
		arrow.GetComponent<Rigidbody>().isKinematic = true;
		arrow.transform.position = this.nockPoint.position;
		arrow.Nock(this);
		this.nockedArrow = arrow;
	}

	public void GrabArrow(Arrow arrow)
	{
		// Uses the first empty slot; when every slot is full the arrow is left untouched.
		int freeSlot = -1;
		for (int i = 0; i < this.heldArrows.Length; i++)
		{
			if (this.heldArrows[i] == null)
			{
				freeSlot = i;
				break;
			}
		}
		if (freeSlot >= 0)
		{
			this.heldArrows[freeSlot] = arrow;
			// A quivered arrow is parented to its holder with a zero local pose, kept kinematic
			// and set not to collide.
			arrow.gameObject.layer = LayerMask.NameToLayer("NoCollision");
			arrow.GetComponent<Rigidbody>().isKinematic = true;
			arrow.transform.parent = this.arrowHolders[freeSlot];
			arrow.transform.localPosition = Vector3.zero;
			arrow.transform.localRotation = Quaternion.identity;
			arrow.quiveredTo = this;
		}
	}

	public void LetGoOfArrow(Arrow arrow)
	{
		// Empties every slot that holds this arrow. If none does, it logs an error but still
		// restores the arrow's layer, physics and parent.
		int heldSlot = -1;
		for (int i = 0; i < this.heldArrows.Length; i++)
		{
			if (this.heldArrows[i] == arrow)
			{
				heldSlot = i;
				this.heldArrows[i] = null;
			}
		}
		if (heldSlot == -1)
		{
			Debug.LogError("Knife pouch somehow trying to let go of knife its not currently holding");
		}
		arrow.gameObject.layer = LayerMask.NameToLayer("Default");
		arrow.GetComponent<Rigidbody>().isKinematic = false;
		arrow.transform.parent = null;
		arrow.quiveredTo = null;
	}

	private LineRenderer bowStringLine;

	public float velocityMultiplier = 10f;

	public PrefabHolder prefabHolder;

	public Transform[] bowStringAttachPoints;

	public Transform nockPoint;

	public Transform nockRestPoint;

	public Transform[] arrowHolders;

	private AudioSource audio;

	public float testVel;

	public Arrow testNockArrow;

	public bool nockNow;

	public bool fireNow;

	public Transform[] topBones;

	public Transform[] botBones;

	public float pullToAnimM;

	public Collider bowCollider;

	private float defaultDistance;

	private Arrow nockedArrow;

	public Arrow[] heldArrows;

	/// <summary>
	/// The draw distance from the previous sound step, not a velocity.
	/// </summary>
	private float lastVel;
}

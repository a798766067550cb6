/*
 * Runs a hand-held grappling tool as a five-state machine that FixedUpdate advances each physics
 * step from the inputButton flag. A fresh press while idle first tries to grab something within
 * grabRange; if nothing qualifies, it launches a head from the prefab and steers it toward a
 * nearby non-kinematic rigidbody while the button is held. GrappleHeadHit joins the hit body to
 * this object with a ConfigurableJoint and enters Attached, where the body is pulled in until a
 * weapon handle is close enough to pass to the GrabHand. Releasing the button or running out of
 * time calls RetractGrapple, which flies the head back until it is destroyed near the hand; Update
 * only drives audio, the head visual and the laser line.
 */
using System.Collections.Generic;
using LansaTor;
using UnityEngine;

public class Grapple : MonoBehaviour
{
	/// <summary>
	/// Idle waits for a press, Firing has a head in flight, Attached has a joint to a hit body,
	/// Retracting flies the head home, and Grabbing keeps the GrabHand holding an object until the
	/// button is released.
	/// </summary>
	public enum State {
		Idle,
		Firing,
		Attached,
		Retracting,
		Grabbing,
	}

	private float grappleShootSpeed = 200;
	private float grabRange = 2;
	private GrabHand grabHand;
	private LineRenderer lineRenderer;
	/// <summary>
	/// Seconds the head may fly before it is retracted: 2 from FireGrapple, cut to 0.2 when the
	/// head hits a kinematic body, and counted down only in the Firing state.
	/// </summary>
	private float grappleTimeoutTimeLeft;

	public Transform fireTransform;
	public float retractDamper;
	public State state;
	public GrappleHead grappleHeadPrefab;
	public GrappleHead currentGrappleHead;
	private GvrAudioSource audioSource;
	public ConfigurableJoint grappleJoint;
	public GrappleHeadVisual grappleHeadVisual;
	private Vector3 grapplePoint;
	private Vector3 grappleDirection;
	private Vector3 lastPos;
	private bool retracting;
	public float grappleAimForce;
	public float grappleHomeRadius;
	public float grappleHomeForce;
	public bool inputButton;
	/// <summary>
	/// Holds the previous step's inputButton, so Idle reacts only to a press edge (false, then
	/// true) and not to a held button.
	/// </summary>
	private bool wasInputButton;

	#region Events

	void Awake()
	{
		grabHand = GetComponent<GrabHand>();
		audioSource = GetComponent<GvrAudioSource>();
		lineRenderer = GetComponent<LineRenderer>();
	}

	#endregion
	void Update()
	{
		// With time paused the audio is left as it is instead of being restarted or stopped.
		if (Time.timeScale > 0)
		{
			if (state == State.Firing || state == State.Retracting)
			{
				if (!audioSource.isPlaying)
				{
					audioSource.Play();
				}
				if (state == State.Firing)
				{
					audioSource.volume = 0.5f;
					// Eases the pitch down from the 2.5 that FireGrapple sets; at 60 fps each
					// frame moves 5% of the remaining gap toward 1.25.
					audioSource.pitch = Mathf.Lerp(audioSource.pitch, 1.25f, Time.deltaTime * 3f);
				}
				else
				{
					audioSource.volume = 0.3f;
					audioSource.pitch = 1f;
				}
			}
			else
			{
				audioSource.Stop();
			}
		}

		if(currentGrappleHead != null)
		{
			grappleHeadVisual.transform.position = currentGrappleHead.transform.position;
			grappleHeadVisual.transform.rotation = currentGrappleHead.transform.rotation;
		}
		else
		{
			grappleHeadVisual.ReturnToBase();
		}

		switch(state)
		{
			case State.Idle:
				// The returned point is discarded here; the call's visible effect is the debug
				// line to the current homing candidate.
				GetHomeToPos();
				grappleHeadVisual.Close();
				break;
			case State.Firing:
				grappleHeadVisual.Open();
				break;
			case State.Attached:
				grappleHeadVisual.Close();
				break;
			case State.Retracting:
				grappleHeadVisual.Close();
				break;
			case State.Grabbing:
				grappleHeadVisual.Close();
				break;
		}

		// Hidden every frame; RunLaser turns it back on only when its ray hits something.
		lineRenderer.enabled = false;
	}

	void RunLaser() {
		RaycastHit hit;
		// Casts up to 1000 units, and the line is drawn only on a hit.
		if(Physics.Raycast(fireTransform.position, fireTransform.forward, out hit, 1000)) {
			lineRenderer.enabled = true;
			lineRenderer.SetPosition(0, fireTransform.position);
			lineRenderer.SetPosition(1, hit.point);
		}
	}

	public float GetGrappleDistance()
	{
		// No head in flight or attached counts as distance 0.
		if(currentGrappleHead == null)
			return 0;
		return (transform.position - currentGrappleHead.transform.position).magnitude;
	}

	/// <summary>
	/// Sphere-casts with radius 10, up to 100 units along the aim, on the Default and Character
	/// layers, and scores each non-kinematic rigidbody except the head's own. The score is the
	/// cosine to the aim times (1 − distance/100), so a body straight ahead at 20 units scores 0.8
	/// and beats one 30° off at 10 units, which scores 0.866 × 0.9 ≈ 0.78. Vector3.zero means no
	/// target.
	/// </summary>
	public Vector3 GetHomeToPos() {
		int homeLayer = LayerMask.GetMask(new string[]{"Default", "Character"});
		List<Rigidbody> hitRbs = new List<Rigidbody>();
		foreach(var hit in Physics.SphereCastAll(fireTransform.position, 10, fireTransform.forward, 100, homeLayer)) {
			if(hit.rigidbody != null && !hit.rigidbody.isKinematic) {
				if(currentGrappleHead == null || currentGrappleHead.GetComponent<Rigidbody>() != hit.rigidbody) {
					hitRbs.Add(hit.rigidbody);
				}
			}
		}
		float bestDot = -1;
		Rigidbody bestRb = null;
		foreach(var rb in hitRbs) {
			
			float dist = Vector3.Distance(fireTransform.position, rb.worldCenterOfMass);
			float distScore = (1-(dist/100));
			float dot = Vector3.Dot((rb.worldCenterOfMass - fireTransform.position).normalized, fireTransform.forward) * distScore;
			
			if(dot > bestDot) {
				bestDot = dot;
				bestRb = rb;
			}
		}

		if(bestRb != null) {
			Debug.DrawLine(fireTransform.position, bestRb.worldCenterOfMass);
			return bestRb.worldCenterOfMass;
		}
		return Vector3.zero;
		
	}
	/// <summary>
	/// Turns the head's velocity toward the target by at most 2 radians per second without changing
	/// its speed (maxMagnitudeDelta 0); with a 0.02 s step that is 0.04 rad per step.
	/// </summary>
	void RunGrappleHeadHoming() {
		if(currentGrappleHead != null && currentGrappleHead.GetComponent<Rigidbody>() != null) {
			var aim = GetHomeToPos();
			if(aim != Vector3.zero) {
				var aimDir = (aim - currentGrappleHead.transform.position).normalized;
				currentGrappleHead.GetComponent<Rigidbody>().velocity = Vector3.RotateTowards(currentGrappleHead.GetComponent<Rigidbody>().velocity, aimDir, Time.deltaTime * 2, 0);
			}
		}
	}

	public void FixedUpdate()
	{
		switch(state)
		{
			case State.Idle:
				if(inputButton && !wasInputButton) {
					// Grabbing something in reach takes priority, and TryGrabNearbyObject sets
					// Grabbing itself; the grapple fires only when nothing qualifies.
					if(!TryGrabNearbyObject()) {
						state = State.Firing;
						FireGrapple();
					}
				}
				break;

			case State.Firing:
				grappleTimeoutTimeLeft -= Time.deltaTime;
				// Firing ends either on release or once the 2 s flight time has run out.
				if(!inputButton || grappleTimeoutTimeLeft < 0) {
					RetractGrapple();
				}
				else {
					RunGrappleHeadHoming();
				}
				break;
			
			case State.Attached:
				// The attached body or the head was destroyed.
				if(grappleJoint.connectedBody == null || currentGrappleHead == null) {
					RetractGrapple();
					break;
				}
				// Pins the head to the joint's anchor on the body each step so it moves with the
				// body.
				currentGrappleHead.transform.position = grappleJoint.connectedBody.transform.TransformPoint(grappleJoint.connectedAnchor);
				currentGrappleHead.transform.right = grappleJoint.axis;
				Vector3 d2 = transform.position - currentGrappleHead.transform.position;
				// Ratchets the limit: it only shrinks to the current distance, so a limit of 15
				// with the body now 12 away becomes 12 and the body cannot drift back out.
				if(d2.magnitude < grappleJoint.linearLimit.limit) {
					SoftJointLimit limit = grappleJoint.linearLimit;
					limit.limit = d2.magnitude;
					grappleJoint.linearLimit = limit;
				}
				Vector3 dir = (d2).normalized;
				// Pulls the body toward the hand at 10 units/s² and adds the opposite of gravity,
				// so the body is carried in without sagging.
				grappleJoint.connectedBody.AddForce(dir * 10 - Physics.gravity, ForceMode.Acceleration);
				CheckGrabGrappledObject();
				// The state check matters because CheckGrabGrappledObject may already have
				// switched to Grabbing and destroyed the joint and head.
				if(!inputButton && state == State.Attached) {
					RetractGrapple();
				}
				break;

			case State.Retracting:
				
				if(currentGrappleHead != null)
				{
					Vector3 oldPos = currentGrappleHead.transform.position;
					var retractRb = currentGrappleHead.GetComponent<Rigidbody>();

					Vector3 vel = retractRb.velocity;
					// The drag grows with the square of speed: at 10 units/s with retractDamper
					// 0.1 it decelerates by 10 units/s², which keeps the 400 units/s² pull toward
					// the hand from overshooting.
					retractRb.AddForce(-vel.normalized * vel.sqrMagnitude * retractDamper, ForceMode.Acceleration);
					retractRb.AddForce(( transform.position - currentGrappleHead.transform.position).normalized * grappleShootSpeed * 2, ForceMode.Acceleration);
					retractRb.AddForce(-Physics.gravity * 0.5f, ForceMode.Acceleration);
					currentGrappleHead.transform.position = oldPos;
				}
				if(currentGrappleHead == null)
				{
					state = State.Idle;
					LansaTor.SoundController.PlaySoundEffect("GrappleClick", 0.5f, transform.position);
				}
				else if(Vector3.Distance(this.transform.position, currentGrappleHead.transform.position) < 10)
				{
					// Within 10 units of the hand the head counts as home and is removed.
					LansaTor.SoundController.PlaySoundEffect("GrappleClick", 0.5f, transform.position);
					Destroy(currentGrappleHead.gameObject);
					state = State.Idle;
				}
				break;

			case State.Grabbing:
				if(!inputButton) {
					grabHand.LetGo();
					state = State.Idle;
				}
				break;
		}

		// Runs after every state; wasInputButton is stored last so that the next step sees this
		// step's input as the previous one.
		OrientGrapple();
		wasInputButton = inputButton;
	}

	/// <summary>
	/// Once the head is within twice grabRange (4 units by default), this passes the body's own
	/// WeaponHandle to the GrabHand, or, for a body under a WeaponBase, the closest grabbable
	/// handle in it within that reach. On success the joint and head are destroyed and the state
	/// jumps to Grabbing without passing through Retracting.
	/// </summary>
	void CheckGrabGrappledObject() {
		if(grappleJoint != null) {
			if(Vector3.Distance(transform.position, currentGrappleHead.transform.position) < grabRange * 2)
			{
				if(grappleJoint.connectedBody.GetComponent<WeaponHandle>() != null) {
					var weaponHandle = grappleJoint.connectedBody.GetComponent<WeaponHandle>();
					
					if(weaponHandle.isCurrentlyGrabbale ) {
						grabHand.GrabObject(weaponHandle);
						Destroy(grappleJoint);
						Destroy(currentGrappleHead.gameObject);
						state = State.Grabbing;
					}
				}
				else if(grappleJoint.connectedBody.GetComponentInParent<WeaponBase>() != null) {
					
					Grabbable grabObject = null;
					// Starting at the reach distance means handles farther than 4 units are never
					// picked.
					float bestDist = grabRange * 2;
					foreach(var wh in grappleJoint.connectedBody.GetComponentInParent<WeaponBase>().GetComponentsInChildren<WeaponHandle>()) {
						if(wh.isCurrentlyGrabbale && Vector3.Distance(transform.position, wh.grabRigidbody.position) < bestDist) {
							bestDist = Vector3.Distance(transform.position, wh.grabRigidbody.position);
							grabObject = wh;
						}
					}
					if(grabObject != null) {
						grabHand.GrabObject(grabObject);
						Destroy(grappleJoint);
						Destroy(currentGrappleHead.gameObject);
						state = State.Grabbing;
					}
					
				}
			}
		}
	}

	/// <summary>
	/// Grabs the best Grabbable within grabRange, found on a collider or its direct parent,
	/// skipping held, ungrabbable and excluded ones. A candidate replaces the current pick if it is
	/// closer and not a plain grabbable against a WeaponHandle pick, or if it has a WeaponHandle and
	/// the pick has none. Returns false when nothing qualifies.
	/// </summary>
	bool TryGrabNearbyObject() {
		Transform t = transform;
		var nearbyColliders = Physics.OverlapSphere(t.position, grabRange);
		Grabbable grabObject = null;
		if (nearbyColliders.Length > 0) {
			Collider curClosestCollider = null;
			Grabbable curGrabbable = null;
			float curClosestSqrMag = float.PositiveInfinity;
			for(int i=0; i<nearbyColliders.Length; i++) {
				Grabbable g = nearbyColliders[i].gameObject.GetComponent<Grabbable>();
				// Falls back only one level, to the collider's direct parent.
				if(g == null && nearbyColliders[i].gameObject.transform.parent != null) {
					g = nearbyColliders[i].gameObject.transform.parent.GetComponent<Grabbable>();
				}

				if(g != null && g.isCurrentlyGrabbale && g.cantBeGrabbedBy != this) {
					// Distance is measured to the collider's transform, not to the Grabbable's.
					float sqrMag = Vector3.SqrMagnitude(nearbyColliders[i].transform.position - t.position);
					if(!g.IsGrabbed && (curGrabbable == null || sqrMag < curClosestSqrMag && (g.GetComponent<WeaponHandle>() != null || curGrabbable.GetComponent<WeaponHandle>() == null) ||
					    (g.GetComponent<WeaponHandle>() != null && curGrabbable.GetComponent<WeaponHandle>() == null))) {
						curClosestCollider = nearbyColliders[i];
						curGrabbable = g;
						curClosestSqrMag = sqrMag;
					}
				}
			}         
			if(curClosestCollider != null && curClosestCollider.gameObject != grabObject) {
				grabObject = curGrabbable;
			}
		}
		else {
			grabObject = null;
		}

		if(grabObject != null) {
			grabHand.GrabObject(grabObject);
			state = State.Grabbing;
			return true;
		}

		return false;
	}

	public void FireGrapple() {
		if(currentGrappleHead == null) {

			// Does nothing while a head already exists.
			LansaTor.SoundController.PlaySoundEffect("GrappleLaunch", 0.5f, transform.position);
			audioSource.pitch = 2.5f;
			grappleTimeoutTimeLeft = 2;
			// The head spawns at the hand's pose but flies along fireTransform.forward at 200
			// units/s.
			currentGrappleHead = Instantiate(grappleHeadPrefab, transform.position, transform.rotation);
			currentGrappleHead.firedBy = this;
			currentGrappleHead.GetComponent<Rigidbody>().velocity = fireTransform.forward * grappleShootSpeed;
			currentGrappleHead.isSticky = true;

		}
	}


	/// <summary>
	/// Unsticks the current head so it cannot attach again, and gives it an instant 132 units/s
	/// (0.66 × 200) toward the hand. With the head already gone, only the joint is dropped.
	/// </summary>
	public void RetractGrapple() {

		if(currentGrappleHead != null) {
			currentGrappleHead.isSticky = false;
			currentGrappleHead.LetGo();
		}
		
		// Dropping the joint ends the Attached pull, and OrientGrapple then resets the hand's
		// rotation.
		if(grappleJoint != null)
			Destroy(grappleJoint);
		if(currentGrappleHead != null)
			currentGrappleHead.GetComponent<Rigidbody>().AddForce((transform.position - currentGrappleHead.transform.position).normalized * grappleShootSpeed * 0.66f, ForceMode.VelocityChange);
		state = State.Retracting;
	}

	/// <summary>
	/// Aims the hand at the attach point while a joint holds a body; otherwise it restores the
	/// hand's default local rotation.
	/// </summary>
	private void OrientGrapple() {
		
		if(grappleJoint != null && grappleJoint.connectedBody != null) {
			this.transform.LookAt(grappleJoint.connectedBody.transform.TransformPoint(grappleJoint.connectedAnchor));
		}
		else {
			transform.localRotation = Quaternion.identity;
		}

	}

	public void GrappleHeadHit(Rigidbody rb, Collision col)
	{
		// A kinematic body cannot be pulled, so it is not attached; the shortened timer makes the
		// Firing branch retract after about 0.2 s.
		if(rb.isKinematic) {
			grappleTimeoutTimeLeft = 0.2f;
			return;
		}
		// Any earlier joint is replaced, so at most one joint is left on the tool.
		if(grappleJoint != null)
		{
			Debug.LogError("Grapple head hit, but grapple joint already exists");
			Destroy(grappleJoint);
		}
		print("Grapple head hit: " + rb.gameObject);
		if(rb.gameObject.GetComponent<Arrow>() != null)
		{
			rb.gameObject.GetComponent<Arrow>().UnStick();
		}
		grappleJoint = gameObject.AddComponent<ConfigurableJoint>();
		grappleJoint.connectedBody = rb;

		
		// Only z is Limited, so linearLimit bounds motion along that axis, and x and y slide
		// freely.
		grappleJoint.xMotion = grappleJoint.yMotion = ConfigurableJointMotion.Free;
        grappleJoint.zMotion = ConfigurableJointMotion.Limited;

        grappleJoint.angularXMotion = grappleJoint.angularYMotion = grappleJoint.angularZMotion = ConfigurableJointMotion.Free;
		grappleJoint.autoConfigureConnectedAnchor = false;
		grappleJoint.anchor = new Vector3();
		// Anchors the hand at its own origin and the body at the first contact point, stored in
		// the body's local space so it moves with the body.
		grappleJoint.connectedAnchor = rb.transform.InverseTransformPoint(col.contacts[0].point); 
		
		JointDrive d = grappleJoint.zDrive;
		d.maximumForce = 5500;
		d.positionSpring = 20000;
		// No targetPosition is set here, so the drive pushes toward the joint's default target
		// with a force of at most 5500.
		d.positionDamper = 3500;

		grappleJoint.zDrive = d;

		SoftJointLimit limit = grappleJoint.linearLimit;
		// The starting limit is the hit distance, so the body cannot move farther away than where
		// it was struck.
		limit.limit = Vector3.Distance(this.transform.position, col.contacts[0].point);
		
		grappleJoint.linearLimit = limit;
		
		SoftJointLimitSpring spring = grappleJoint.linearLimitSpring;
		// Zero spring and damper make the limit a hard stop rather than an elastic one.
		spring.spring = 0;
		spring.damper = 0;
		grappleJoint.linearLimitSpring = spring;

		state = State.Attached;
	}
}

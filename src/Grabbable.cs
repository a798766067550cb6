/*
 * Records which GrabHand holds this object. Grabbed stores the hand, plays a sound for player
 * hands and notifies the owner of an unsevered limb. LetGo clears the hand, and Update stamps
 * lastGrabbedTime on every frame the object is held.
 */
using UnityEngine;


	public class Grabbable : MonoBehaviour {
		public MeshRenderer meshRenderer;
		public Rigidbody grabRigidbody;
		public bool isCurrentlyGrabbale = true;

		public bool setRotationOnGrab;
		public bool setPositionOnGrab;
		public bool grabWobbly;
		public bool bonusDamping;
		public bool kinematicGrab;
		public GrabHand grabbedBy;
		public bool hideHandModelOnGrab;
		public Transform grabOrientTransform;
		public Transform grabOrientTransformLeftHand;
		public Fist cantBeGrabbedBy;
		public string grabSoundName;
		public bool doNotLockRotation;
		public bool doNotLockPosition;

		public bool isBackHandGrip;
		public bool isFrontHandGrip;

		public bool isLimb;

		public float lastGrabbedTime;
		public float wobblyMaxForce;

		public virtual WeaponType GetHeldWeaponType() {
			return WeaponType.None;
		}

		public bool IsGrabbed {
			get {
				return grabbedBy != null;
			}
		}

		protected virtual void Update() {
			if (IsGrabbed)
				lastGrabbedTime = Time.time;
		}

		void Awake () {
			// Falls back to this object's own Rigidbody; grab sounds are played at its position.
			if (grabRigidbody == null)
				grabRigidbody = GetComponent<Rigidbody> ();
		}

		public virtual void Grabbed(GrabHand hand) {
			if (hand.isPlayer) {
				// With no grabSoundName, the sound depends on hideHandModelOnGrab; otherwise the
				// name is "Grab" plus grabSoundName.
				if (string.IsNullOrEmpty (grabSoundName)) {
					if (hideHandModelOnGrab)
						LansaTor.SoundController.PlaySoundEffect ("GrabRigid", 0.5f, grabRigidbody.position, 128);
					else
						LansaTor.SoundController.PlaySoundEffect ("GrabWobbly" + grabSoundName, 0.5f, grabRigidbody.position, 128);
				} else
					LansaTor.SoundController.PlaySoundEffect ("Grab" + grabSoundName, 0.5f, grabRigidbody.position, 128);
			}
			grabbedBy = hand;

			// isLimb requires a SeverableLimb on the same object.
			if (isLimb && !GetComponent<SeverableLimb> ().IsSevered) {
				GetComponent<SeverableLimb> ().owner.NotifyGrabbed ();
			}
		}

		public virtual void LetGo(GrabHand hand) {
			// Clears the holder whichever hand lets go.
			grabbedBy = null;
		}
		
		public void Highlight() {

		}

		public void StopHighlighting() {

		}
	}

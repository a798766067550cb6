using UnityEngine;

public class CharacterPull : MonoBehaviour {

	protected Camera camera;

	protected bool pulling;
	protected Vector3 pullLocalPosition;
	protected Vector3 pickupLocalPosition;
	public float pullForce = 100f;
	public float pullDistanceScale = 10f;

	protected Plane groundPlane;
	protected Rigidbody pullRigidbody;
	protected Rigidbody pickupRigidbody;

	public float handGroundPlain = 1.5f;
	public float maxGrabRange = 1f;

	// Use this for initialization
	void Start () {
		camera = GetComponent<Camera>();
	}
	
	// Update is called once per frame
	void Update () {
		// Menu Button
		if (Input.GetKeyDown (KeyCode.Escape)) {
		}

		// Return Key Pressed:
		if (Input.GetKeyDown (KeyCode.Return)) {
			Application.LoadLevel(Application.loadedLevel);
		}

		// On Pressed
		if (Input.GetMouseButtonDown(0)){
			Ray ray = camera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hitInfo;
			// cast a ray, 
			if(Physics.Raycast(ray, out hitInfo, 1000f, 1<<LayerMask.NameToLayer("Collider")) || Physics.SphereCast(ray, 0.4f, out hitInfo, 1000f, 1<<LayerMask.NameToLayer("Collider"))) {
				Collider collider = hitInfo.collider;
				if (collider.GetComponent<Rigidbody>() == null) {
					// A collider without its own Rigidbody needs a parent that carries one.
					pullRigidbody = collider.transform.parent.GetComponent<Rigidbody>();
				} else {
					pullRigidbody = collider.GetComponent<Rigidbody>();
				}
				Vector3 pointPos = hitInfo.point;

				Debug.Log("Selected Collider " + collider.name);
					
				pullLocalPosition = pullRigidbody.transform.InverseTransformPoint(hitInfo.point);
				// The three points lie at the hit height, so this is a horizontal plane. The drag
				// target is where the mouse ray meets it.
				groundPlane = new Plane(
					pointPos - Vector3.right,
					pointPos - Vector3.forward,
					pointPos);
				pulling = true;
			}
		// On Release
		} else if (Input.GetMouseButtonUp(0)){
			pulling = false;
			pullRigidbody = null;

			//Grabable Effect:
			pickupRigidbody = null;

		// On Pulling
		} else if (pulling){
			
			Vector3 pullPosition = pullRigidbody.transform.TransformPoint(pullLocalPosition);
			Ray ray = camera.ScreenPointToRay(Input.mousePosition);
			float d;
			// Do the raycast to see where finger is pulling
			if (groundPlane.Raycast(ray, out d)){
				Vector3 pullTo = camera.transform.position + ray.direction * d;
				Vector3 diff = pullTo - pullPosition;
				float mag = diff.magnitude;
				// Force grows with distance up to pullDistanceScale. With scale 10, a gap of 5
				// gives 0.5, and 10 or more gives full force.
				float distScale = Mathf.Clamp01(mag/pullDistanceScale);
				
			// A part within 0.3 of a Sitting collider gets double force.
			if( Physics.OverlapSphere(pullPosition, 0.3f, 1<<LayerMask.NameToLayer("Sitting")).Length > 0){
					pullRigidbody.AddForceAtPosition(diff.normalized*pullForce*Time.deltaTime * distScale*2f, pullPosition, ForceMode.Impulse);
				} else {
				pullRigidbody.AddForceAtPosition(diff.normalized*pullForce*Time.deltaTime * distScale, pullPosition, ForceMode.Impulse);
				}
			}

			// is hand ? enable grabable items to pickup
			// only pickup newly, don't release
			RaycastHit hitInfo;
			// A pickup happens only while nothing is held and the dragged body's name contains
			// "hand". The item stays held until release.
			if (pickupRigidbody == null && pullRigidbody.name.ToLower().Contains("hand") && Physics.Raycast(ray, out hitInfo, 1000f, 1<<LayerMask.NameToLayer("Grabbable"))) {
				if ((pullPosition - hitInfo.point).magnitude < maxGrabRange) {
					
					pickupRigidbody = hitInfo.collider.GetComponent<Rigidbody>();
					// rigidbody may sit on the parent in the transform hierarchy
					if (pickupRigidbody == null && hitInfo.collider.transform.parent != null) {
						pickupRigidbody = hitInfo.collider.transform.parent.GetComponent<Rigidbody>();
						pickupLocalPosition = hitInfo.collider.transform.parent.transform.InverseTransformPoint(hitInfo.point);
					} else {
						pickupLocalPosition = hitInfo.collider.transform.InverseTransformPoint(hitInfo.point);
					}
					Debug.Log("Grabb !! ");
				}
			}

			// If GrabbedItem is picked up, move it as well with hand
			// aka set positions of the grabbed item
			if (pickupRigidbody != null) {
				
				Vector3 pickupPosition = pickupRigidbody.transform.TransformPoint(pickupLocalPosition);
				Vector3 diff = pullPosition - pickupPosition;
				pickupRigidbody.AddForceAtPosition(diff.normalized*pullForce*Time.deltaTime * 55f, pickupPosition);
			}
		}
	}
}

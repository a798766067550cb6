/*
 * A free-flying debug camera driven by keyboard and mouse that is also an AITargetable, so enemies
 * set to target it see a living, two-armed player at its position. Each Update reads the input
 * once and can move, highlight, push rigidbodies, look around, fire firePrefab, chop, spray blood,
 * spawn and retarget enemies, and toggle the grapple. Movement uses unscaled time, so it keeps
 * full speed when startInSlowMo sets the time scale to 0.1.
 */
using UnityEngine;

public class SimpleCameraMoveAndPush : MonoBehaviour, AITargetable {
	
	public float speed = 2;
	public float pushForce;
	public float impulseForce;

	public float fireVelocity;
	
	public SelectionHighlighter highlighter;
	public int bloodRate = 1;
	public bool accurateBlood = false;
	
	public Transform fistFireTransform;
	
	public GameObject firePrefab;
	
	public EnemySetupInfo esi;
	
	public Grapple grapple;
	public ParticleSystem part;

	
	/// <summary>
	/// Taken from the GameController instance at Start; when there is none, the Y spawn key does
	/// nothing.
	/// </summary>
	private EnemySpawner enemySpawner;
	
	public bool startInSlowMo;

	public bool randomFireRotation;
	
	public ParticleSystem particle;
	
	private Vector3 lastMousePos;
	
	public bool autoDestructProjectile;
	
	public Renderer Renderer {
		get { return null; }
	}
	
	void Start () {
		if (GameController.instance != null) {
			enemySpawner = GameController.instance.GetComponent<EnemySpawner>();
		}
		if (startInSlowMo) {
			Time.timeScale = 0.1f;
		}
	}
	
	private bool moved = false;
	private float extraMoveBonus = 0;
	
	void Update () {
		
		// Base speed is 3, or 6 with Left Shift, plus the bonus that grows while Shift is held
		// during movement.
		float moveSpeed = (Input.GetKey(KeyCode.LeftShift) ? 6 : 3) + extraMoveBonus;
		
		// Comma and Period change the speed multiplier by one per second held.
		if (Input.GetKey(KeyCode.Comma)) {
			speed -= Time.deltaTime;
		}
		
		if (Input.GetKey(KeyCode.Period)) {
			
			speed += Time.deltaTime;
			
		}
		
		if (Input.GetKey(KeyCode.A)) {
			
			transform.Translate(Vector3.left * Time.unscaledDeltaTime * speed * moveSpeed, Space.Self);
			moved = true;
			
		}
		
		if (Input.GetKey(KeyCode.D)) {
			transform.Translate(Vector3.right * Time.unscaledDeltaTime * speed * moveSpeed, Space.Self);
			moved = true;
			
		}
		
		if (Input.GetKey(KeyCode.W)) {
			
			transform.Translate(Vector3.forward * Time.unscaledDeltaTime * speed * moveSpeed, Space.Self);
			moved = true;
			
		}
		
		if (Input.GetKey(KeyCode.S)) {
			
			transform.Translate(Vector3.back * Time.unscaledDeltaTime * speed * moveSpeed, Space.Self);
			moved = true;
			
		}
		
		if (Input.GetKey(KeyCode.Q)) {
		
			transform.Translate(Vector3.down * Time.unscaledDeltaTime * speed * moveSpeed, Space.Self);
			moved = true;
		}
		
		if (Input.GetKey(KeyCode.E)) {

			transform.Translate(Vector3.up * Time.unscaledDeltaTime * speed * moveSpeed, Space.Self);
			moved = true;
		}

		// The bonus grows by five times speed per second, so with speed 2 it adds about 10 per
		// second; it drops to 0 once Shift is released or no key moved the camera.
		if (moved && Input.GetKey(KeyCode.LeftShift)) {
			
			extraMoveBonus += Time.deltaTime * speed * 5;
			
		} else {
			
			extraMoveBonus = 0;
			
		}

		// Cleared so the next frame counts only its own movement keys.
		moved = false;
		
		RaycastHit hit;
		if (highlighter != null) {
			
			// The highlighter shows for rigidbodies that have a Grabbable and hides for other
			// hits; when the ray hits nothing it keeps its last state.
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit)) {
				
				if (hit.rigidbody != null && hit.rigidbody.gameObject.GetComponent<Grabbable>() != null) {
				
					highlighter.gameObject.SetActive(true);
					highlighter.Highlight(hit.rigidbody.gameObject.GetComponent<Grabbable>());
					
				} else {
					
					highlighter.gameObject.SetActive(false);
					
				}
				
			}
			
		}
		
		if (Input.GetMouseButton(0)) {
			
			RaycastHit cwHit;
			
			if (Physics.Raycast(GetComponent<Camera>().ScreenPointToRay(Input.mousePosition), out cwHit) && cwHit.rigidbody != null) {
				
				// Pushes every frame while the left button is held; scaling by deltaTime makes
				// pushForce an impulse per second.
				cwHit.rigidbody.AddForceAtPosition(transform.forward * pushForce * Time.deltaTime, cwHit.point, ForceMode.Impulse);
				
			}
			
		}
		
		// On the frame the right button is pressed, the hit body gets a one-off velocity change.
		// While the button stays held, mouse motion turns the camera 0.75 degrees per pixel,
		// yawing about world up and pitching about its own right axis.
		if (Input.GetMouseButtonDown(1)) {
			
			RaycastHit cwHit;
			if (Physics.Raycast(GetComponent<Camera>().ScreenPointToRay(Input.mousePosition), out cwHit) && cwHit.rigidbody != null) {
				
				cwHit.rigidbody.AddForceAtPosition(transform.forward * impulseForce, cwHit.point, ForceMode.VelocityChange);
				
			}
			
		} else if (Input.GetMouseButton(1)) {
		
			Vector3 dif = lastMousePos - Input.mousePosition;
			
			transform.Rotate(Vector3.up, -dif.x * 0.75f, Space.World);
			transform.Rotate(Vector3.right, dif.y * 0.75f, Space.Self);
		
		}
		

		// Stored every frame so the look delta covers one frame only.
		lastMousePos = Input.mousePosition;

		if (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.Space)) {

			GameObject firedPrefab = null;
			
			// Without fistFireTransform the shot appears 5 units ahead and every rigidbody in it
			// gets fireVelocity; with it, only the root rigidbody is launched.
			if (fistFireTransform == null) {
				
				Quaternion targetRot = transform.rotation;
				
				if (randomFireRotation) {
					
					targetRot = Random.rotation;
					
				}
				
				firedPrefab = Instantiate(firePrefab, transform.position + transform.forward * 5, targetRot);
				
				
				foreach (Rigidbody fired in firedPrefab.GetComponentsInChildren<Rigidbody>()) {
					
					fired.velocity = transform.forward * fireVelocity;
					
				}
				
			} else {
				
				firedPrefab = Instantiate(firePrefab, fistFireTransform.position, fistFireTransform.rotation);
				
				firedPrefab.GetComponent<Rigidbody>().velocity = transform.forward * fireVelocity;
				
			}
			
			if (firedPrefab.GetComponent<DamagerRigidbody>() != null) {
				
				firedPrefab.GetComponent<DamagerRigidbody>().SetCanDamageDelay(0);
				
			}
			
			if (firedPrefab.GetComponent<Arrow>() != null) {
				
				firedPrefab.GetComponent<Arrow>().Fire();
				
			}
			
			// With autoDestructProjectile set, the shot is destroyed 5 seconds after firing.
			if (autoDestructProjectile) Destroy(firedPrefab, 5);
			
		}
		
		if (Input.GetKeyDown(KeyCode.C)) {
			
			RaycastHit chopHit;
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out chopHit) && chopHit.collider.gameObject.GetComponentInParent<Choppable>() != null) {
			
				// Times the chop in real seconds, unaffected by time scale, and prints the result;
				// pinata mode chooses the other fill, and the chop gets the hit point and the
				// camera's up vector.
				float startTime = Time.realtimeSinceStartup;
			
				ChopScript.ChopRagdoll(chopHit.collider.gameObject.GetComponentInParent<Choppable>(), BloodController.IsPinataMode ? ChopScript.instance.pinataChopFill : ChopScript.instance.chopfill, chopHit.point, transform.up);
				
				BloodController.CreateSliceImpact(chopHit.point, transform.up);
			
				float endtime = Time.realtimeSinceStartup - startTime;
			
				print("Choping " + chopHit.collider.gameObject.GetComponentInParent<Choppable>().name + " took " + endtime);
			
			}
			
		}
		
		if (Input.GetKeyDown(KeyCode.X)) {
			
			RaycastHit chopHit;
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out chopHit) && chopHit.collider.gameObject.GetComponentInParent<Choppable>() != null) {
			
				float startTime = Time.realtimeSinceStartup;
			
				// X passes zero vectors in place of the point and direction that C uses.
				ChopScript.ChopRagdoll(chopHit.collider.gameObject.GetComponentInParent<Choppable>(), BloodController.IsPinataMode ? ChopScript.instance.pinataChopFill : ChopScript.instance.chopfill, Vector3.zero, Vector3.zero);
			
				float endtime = Time.realtimeSinceStartup - startTime;
			
				print("Choping " + chopHit.collider.gameObject.GetComponentInParent<Choppable>().name + " took " + endtime);
			
			}
			
		}
		

		
		if (Input.GetKey(KeyCode.B)) {
			
			// Blood sprays along the view direction every frame B is held; accurateBlood picks
			// SpawnBloodNoRandom.
			if (accurateBlood) {
				BloodController.SpawnBloodNoRandom(transform.position, transform.forward, 75, 1, bloodRate, 1);
			} else {
				BloodController.SpawnBlood(transform.position, transform.forward, 75, 1, bloodRate, 1, Vector3.zero);
			}
			
		}
		
		
		if (Input.GetKeyDown(KeyCode.Y)) {
			
			RaycastHit spawnHit;
			
			if (enemySpawner != null && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out spawnHit)) {

				// Spawns the configured esi enemy with identity rotation at the point under the
				// cursor.
				Enemy spawnedEnemy = this.enemySpawner.SpawnEnemy(
					esi,
					spawnHit.point,
					Quaternion.identity,
					null
				);
				
			}
		}
		
		if (Input.GetKeyDown(KeyCode.T)) {
			
			RaycastHit mcHit;
			// Points the enemy under the cursor at this camera through the AITargetable members
			// below.
			if (Physics.Raycast(GetComponent<Camera>().ScreenPointToRay(Input.mousePosition), out mcHit) && mcHit.collider.gameObject.GetComponentInParent<EnemyAI>() != null) {
			
				mcHit.collider.gameObject.GetComponentInParent<EnemyAI>().target = this;
				print("targeting camera");
				
			}
			
		}
		
		if (grapple != null) {
			
			if (Input.GetKeyDown(KeyCode.G)) {
				
				// G flips the grapple's input each press, as if a button were held or released.
				grapple.inputButton = !grapple.inputButton;
				
			}
			
		}
		
	}
	
	/// <summary>
	/// The AITargetable answers are fixed: always a player, both arms present, never dead, and
	/// every position is the camera's own.
	/// </summary>
	public bool IsPlayer() {
		
		return true;
		
	}
	
	public bool HasRightArm() {
		
		return true;
		
	}
	
	public bool HasLeftArm() {
		
		return true;
		
	}
	
	public Vector3 position {
		
		get {
			
			return transform.position;
			
		}
			
	}
	
	public Vector3 leftArmPos {
		
		get {
			
			return transform.position;
			
		}
			
	}
	
	public Vector3 rightArmPos {
		
		get {
			
			return transform.position;
			
		}
			
	}
	
	public bool IsDead {
		
		get {
			return false;
		}
		
	}
}

/*
 * Lowers the door along its local y axis toward an open height while shouldBeOpen is set or a
 * living Enemy is found near the spawn point. Otherwise it raises the door back, setting
 * isReadyToSpawn once it is nearly closed. A randomized timer spaces out the overlap checks.
 * BreakOpen swaps the door for a shattered prefab and deactivates it.
 */
using UnityEngine;
using LansaTor;

public class ArenaDoor : MonoBehaviour {
	
	internal bool isReadyToSpawn;
	public bool isInUse;
	public Transform spawnPoint;
	public Transform walkToPoint;
	public bool shouldBeOpen;
	float defaultYPos;
	public float lowerDistance;
	protected float stuckDudeCheckDelay;
	protected bool dudeIsStuckInside;
	bool broken;
	public GameObject shatteredDoorPrefab;
	
	public bool testBreakOpen;

	public void BreakOpen() {
		broken = true;
		// Cleared so the door reads as unavailable for spawning; once the object is inactive,
		// Update no longer runs to set it true again.
		isReadyToSpawn = false;
		Instantiate(shatteredDoorPrefab, transform.position, transform.rotation);
		gameObject.SetActive(false);
		SoundController.PlaySoundEffect("DoorBreak", 0.8f, transform.position);
	}
	
	// Use this for initialization
	protected virtual void Start () {
		defaultYPos = transform.localPosition.y;
	}
	
	// Update is called once per frame
	protected virtual void Update () {
		
		if (testBreakOpen) {
			testBreakOpen = false;
			BreakOpen();
		}
		
		if (shouldBeOpen || dudeIsStuckInside) {
			Vector3 pos = transform.localPosition;
			Vector3 open = pos;
			// Open height is the y recorded in Start minus lowerDistance; for example, a default
			// of 0 and a lowerDistance of 20 gives -20, approached at 25 units per second.
			open.y = defaultYPos - lowerDistance;
			pos = Vector3.MoveTowards(pos, open, Time.deltaTime * 25f);
			transform.localPosition = pos;
			// isReadyToSpawn is still true only on the first opening frame after closing, so the
			// sound plays once per opening, and never when only a stuck enemy holds the door open.
			if (isReadyToSpawn && shouldBeOpen) {
				SoundController.PlaySoundEffect("ArenaDoorOpen", 0.75f, transform.position);
			}
			
			isReadyToSpawn = false;
		}
		else {
			Vector3 pos = transform.localPosition;
			Vector3 closed = pos;
			closed.y = defaultYPos;
			pos = Vector3.MoveTowards(pos, closed, Time.deltaTime * 25f);
			transform.localPosition = pos;
			// Ready within 1 unit of closed, before the movement has fully finished.
			if (Vector3.Distance(pos, closed) < 1f) {
				isReadyToSpawn = true;
                }

		}

		stuckDudeCheckDelay -= Time.deltaTime;
		if (stuckDudeCheckDelay < 0f) {
			// The next check comes after a random 2 to 4 seconds, and dudeIsStuckInside keeps its
			// last result until then.
			stuckDudeCheckDelay = Random.Range(2f, 4f);
			dudeIsStuckInside = false;
			// Sphere of radius 22 centred 10 units above the spawn point; any collider with a
			// living Enemy in its parents keeps the door open.
			Collider[] cols = Physics.OverlapSphere(spawnPoint.position + Vector3.up * 10f, 22f);
			foreach (Collider col in cols) {
				Enemy enemy = col.GetComponentInParent<Enemy>();
				if (enemy != null && !enemy.dead) {
					dudeIsStuckInside = true;
					break;
				}
			}
		}
	}
}

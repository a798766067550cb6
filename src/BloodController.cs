/*
 * Spawns and tracks the transient combat effects: blood drops or candy, gib trails, impact
 * flashes, dust and star puffs, knocked-out teeth and style bubbles. Awake stores the component in
 * a static instance, and every static helper reads its prefabs from that instance, so a
 * BloodController must have run Awake before any helper is called. The static IsPinataMode flag
 * picks candy or no-blood variants in place of blood throughout. Blood drops and candy are kept in
 * lists so their live count can be read and, in some paths, capped by evicting the oldest entry;
 * most other effects destroy themselves on a fixed timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class BloodController : MonoBehaviour {

	public GameObject[] candyPrefab;

	public ParticleSystem gibTrailPrefab;
	public ParticleSystem gibTrailPrefabCandy;

	public BloodDrop[] bloodPrefab;
	public ParticleSystem starPuffPrefab;
	/// <summary>
	/// Live blood drops in spawn order; index 0 is the oldest, which eviction and
	/// NotifyBloodDropDeath both remove.
	/// </summary>
	public List<BloodDrop> bloodDropList;
	public List<BloodPool> bloodPoolList;
	/// <summary>
	/// Spawned candy in spawn order, capped at maxBloodDrops by SpawnBlood.
	/// </summary>
	List<GameObject> candyList;
	public int maxBloodDrops = 200;
	public int maxBloodPools = 150;

	/// <summary>
	/// -1 means the mask has not been built yet; the getter fills it on first read and reuses it
	/// afterwards.
	/// </summary>
	static int _bloodLayer = -1;
	
	public static int BloodLayer{
		get{
			if(_bloodLayer == -1){
				// A bitmask with one bit per named layer, suitable for physics queries, not a
				// single layer index.
				_bloodLayer = LayerMask.GetMask(new string[]{"BloodSurface","BloodSurfaceArmor"});
			}
			return _bloodLayer;
		}
	}
	public BloodImpactSphere impactBasePrefab;
	public BloodImpactSphere impactSparkPrefab;

	public GameObject bluntImpact;
	public GameObject bluntImpactNoBlood;

	public GameObject sliceImpact;
	public GameObject sliceImpactNoBlood;

	public GameObject shieldImpact;
	public GameObject shieldImpactWeak;

	public ParticleSystem dustPuff;
	public ParticleSystem weaponDisappearPuff;

	public StyleActionBubble styleActionBubblePrefab;

	public GameObject knockedOutToothPrefab;
	public int maxDustPuffs = 10;

	public ParticleSystem bloodSpurtParticleSystem;
	public ParticleSystem candySpurtParticleSystem;
	public ParticleSystem bloodTrailParticleSystem;

	/// <summary>
	/// Returns the candy spurt system instead of the blood one while pinata mode is on.
	/// </summary>
	public static ParticleSystem BloodSpurtParticleSystem{
		get{
			return Options.Instance.pinataMode ? instance.candySpurtParticleSystem : instance.bloodSpurtParticleSystem;
		}
	}

	public static ParticleSystem BloodTrailParticleSystem{
		get{
			return instance.bloodTrailParticleSystem;
		}
	}

	public static bool IsPinataMode{
		get{
			return Options.Instance.pinataMode;
		}
	}

	static int dustPuffCount = 0;

	protected static BloodController instance;

	/// <summary>
	/// Resets the static puff counter and the list state so a reloaded scene starts empty, and
	/// publishes this component for the static helpers.
	/// </summary>
	void Awake () {
		dustPuffCount = 0;
		instance = this;
		bloodDropList = new List<BloodDrop> ();
		bloodPoolList = new List<BloodPool> ();
		candyList = new List<GameObject>();
	}

	public static void ShowStyleActionBubble(Vector3 position, string text){
		StyleActionBubble bubble = GameObject.Instantiate(instance.styleActionBubblePrefab, position, Quaternion.identity);
		bubble.text.text = text;
	}

	/// <summary>
	/// Moves the tooth under a new physics body and kicks it with a random fraction of the given
	/// velocity, at a point jittered up to one unit from the hit. A null tooth does nothing.
	/// </summary>
	public static void LaunchTooth(GameObject tooth, Vector3 velocity, Vector3 hitPos){
		if (tooth != null) {
			var knockedoutTooth = GameObject.Instantiate (instance.knockedOutToothPrefab, tooth.transform.position, tooth.transform.rotation);
			tooth.transform.parent = knockedoutTooth.transform;
			knockedoutTooth.GetComponent<Rigidbody> ().AddForceAtPosition (velocity * Random.value, hitPos + Random.insideUnitSphere, ForceMode.Impulse);
		}
	}

	public static void AddGibTrail(Transform t){
		var trail = Options.Instance.pinataMode ? GameObject.Instantiate (instance.gibTrailPrefabCandy, t.position, t.rotation) : GameObject.Instantiate (instance.gibTrailPrefab, t.position, t.rotation);
		// Parenting the trail to the gib makes it follow the gib as it flies.
		trail.transform.parent = t;
	}

	/// <summary>
	/// Plays one delayed sound, then puffs each child renderer whose bounds diagonal exceeds 5. A
	/// renderer with diagonal 12 runs while i &lt; 2.2, giving 3 puffs: one at the bounds centre
	/// and two offset by up to 75% of the extents on each axis.
	/// </summary>
	public static void CreateWeaponDisappearPuff(GameObject disappearingObject, float delay = 0){
		LansaTor.SoundController.PlaySoundEffectDelayed ("WeaponDisappearPuff", 0.3f, disappearingObject.transform.position, delay);
		foreach (var renderer in disappearingObject.GetComponentsInChildren<Renderer>()) {
			var bounds = renderer.bounds;
			var mag = bounds.size.magnitude;

			if (mag > 5f) {
				for (int i = 0; i < 1f + mag / 10f; i++) {
					Vector3 pos = bounds.center;
					if (i > 0) {
						pos = pos + Vector3.right * bounds.extents.x * Random.Range (-0.75f, 0.75f) + Vector3.up * bounds.extents.y * Random.Range (-0.75f, 0.75f) + Vector3.forward * bounds.extents.z * Random.Range (-0.75f, 0.75f);
					}
					var ps = GameObject.Instantiate (instance.weaponDisappearPuff, pos, Random.rotation);
					var main = ps.main;
					// The delay goes on the particle start rather than the spawn, so the destroy
					// timer gives the particles their 2.5 s after the delay.
					main.startDelay = delay;
					Destroy (ps.gameObject, 2.5f + delay);
				}
			}
		}
	}

	/// <summary>
	/// Caps count at 30 per call, scaled by BloodMult when those options are active: with BloodMult
	/// 2, count 50 becomes 100 and is then clamped to 60. Each drop flies along direction plus a
	/// random spread of 0.1 to 0.85 times force. Its scale shrinks by up to 70% as that spread
	/// grows, so at the random value 1 the spread is 0.85 force and the scale is 0.3.
	/// </summary>
	public static void SpawnBlood(Vector3 position, Vector3 direction, float force, float radius, int count, float scaleM, Vector3 inheritedVelocity){
		int maxCountPerBurstOfBlood = 30;

		if(GameController.AreShittyOptionsActiveAndAllowed){
			count = (int)(count * Options.Instance.ShittyOptions.BloodMult);
			maxCountPerBurstOfBlood = (int)(maxCountPerBurstOfBlood * Options.Instance.ShittyOptions.BloodMult);
		}

		if (count > maxCountPerBurstOfBlood) {
			count = maxCountPerBurstOfBlood;
		}

		// Pinata mode spawns exactly one candy per call whatever count is. Its spread is 0.25 to
		// 1.25 times force, and it lives 10 to 20 seconds.
		if (IsPinataMode) {
			Vector3 moveDir = Random.onUnitSphere;
			var candy = GameObject.Instantiate (instance.candyPrefab [Random.Range (0, instance.candyPrefab.Length)], position + moveDir * radius, Random.rotationUniform);
			var shiftRand = Random.value;
			candy.GetComponent<Rigidbody> ().velocity = direction.normalized * force + moveDir * force * (0.25f + shiftRand) + inheritedVelocity;
			candy.GetComponent<Rigidbody> ().angularVelocity = Random.insideUnitSphere * 30f;
			Destroy (candy, Random.Range (10f, 20f));
			instance.candyList.Add (candy);
			if (instance.candyList.Count > instance.maxBloodDrops) {
				var oldestCandy = instance.candyList [0];
				instance.candyList.RemoveAt (0);
				// A candy its timer already destroyed compares equal to null under Unity's
				// overloaded equality, so it is only dropped from the list.
				if (oldestCandy != null) {
					Destroy (oldestCandy.gameObject);
				}
			}
		} else {
			for (int i = 0; i < count; i++) {
				// Below 200 live drops every drop spawns. Above that, each spawns with probability
				// 100 / BloodDropCount, so 400 live drops give a 25% chance.
				if (BloodDropCount < 200 || Random.value * BloodDropCount < 100) {
					Vector3 moveDir = Random.onUnitSphere;
					var blood = GameObject.Instantiate (instance.bloodPrefab [Random.Range (0, instance.bloodPrefab.Length)], position + moveDir * radius, Quaternion.identity);
					var shiftRand = Random.value;
					blood.Launch (direction.normalized * force + moveDir * force * (0.1f + shiftRand * 0.75f) + inheritedVelocity);
					blood.transform.localScale = Vector3.one * blood.transform.localScale.x * (1 - shiftRand * 0.7f) * scaleM;
					instance.bloodDropList.Add (blood);
				}
			}
		}
	}

	public static int BloodDropCount{
		get{
			// Returns 0 instead of throwing when no controller exists yet.
			if (instance == null) {
				return 0;
			}
			return instance.bloodDropList.Count;
		}
	}

	public static void NotifyBloodDropDeath(BloodDrop drop){
		// Removes the oldest entry rather than the drop passed in, so the count falls by exactly
		// one per notification and never below zero.
		if (instance.bloodDropList.Count > 0) {
			instance.bloodDropList.RemoveAt(0);
		}
	}

	public static int MaxBloodDropCount{
		get{
			if (instance == null) {
				return 0;
			}
			return instance.maxBloodDrops;
		}
	}

	/// <summary>
	/// Launches every drop straight along direction at full force, with no spread or inherited
	/// velocity; the random value only varies scale. Pinata mode hands off to SpawnBlood with zero
	/// inherited velocity.
	/// </summary>
	public static void SpawnBloodNoRandom(Vector3 position, Vector3 direction, float force, float radius, int count, float scaleM){
		if (IsPinataMode) {
			SpawnBlood (position, direction, force, radius, count, scaleM, Vector3.zero);
		} else {
			for (int i = 0; i < count; i++) {
				Vector3 moveDir = Random.onUnitSphere;
				var blood = GameObject.Instantiate (instance.bloodPrefab [Random.Range (0, instance.bloodPrefab.Length)], position + moveDir * radius, Quaternion.identity);
				var shiftRand = Random.value;
				blood.Launch (direction.normalized * force);
				blood.transform.localScale = Vector3.one * blood.transform.localScale.x * (1 - shiftRand * 0.7f) * scaleM;
				instance.bloodDropList.Add (blood);
				// Each spawn past maxBloodDrops evicts and destroys the oldest drop, keeping the
				// list at the cap.
				if (instance.bloodDropList.Count > instance.maxBloodDrops) {
					var bloodDrop = instance.bloodDropList [0];
					instance.bloodDropList.RemoveAt (0);
					if (bloodDrop != null) {
						Destroy (bloodDrop.gameObject);
					}
				}
			}
		}
	}

	/// <summary>
	/// Faces the puff straight up.
	/// </summary>
	public static void CreateDustPuff(Vector3 pos, float size = 1){
		CreateDustPuff (pos, Vector3.up, size);
	}

	public static void CreateDustPuff(Vector3 pos, Vector3 normal, float size=1){
		var puff = GameObject.Instantiate (instance.dustPuff, pos, Quaternion.LookRotation(normal, Vector3.up));
		puff.transform.localScale = Vector3.one * size;
		Destroy (puff.gameObject, 2f);
	}

	public static void CreateSliceImpact(Vector3 pos, Vector3 sliceNormal){
		MonoBehaviour.print ("slice impact");
		// Points the effect at the main camera, using the slice normal as its up axis.
		Quaternion rotation = Quaternion.LookRotation (Camera.main.transform.position - pos, sliceNormal);
		var puff = GameObject.Instantiate (IsPinataMode ? instance.sliceImpactNoBlood : instance.sliceImpact, pos, rotation);
		Destroy (puff, 5f);
	}

	public static void CreateStartImpact(Vector3 pos){
		var puff = GameObject.Instantiate (instance.starPuffPrefab, pos, Quaternion.identity);
		Destroy (puff.gameObject, 2f);
	}

	public static void CreateImpact(Vector3 pos, Vector3 direction, float damage){
		GameObject impact;
		if (IsPinataMode) {
			impact = GameObject.Instantiate (instance.bluntImpactNoBlood, pos, Quaternion.LookRotation (direction));
		} else {
			impact = GameObject.Instantiate (instance.bluntImpact, pos, Quaternion.LookRotation (direction));
		}
		// Size is damage/15 clamped to 0.2–1.25: damage 6 gives 0.4, and damage 30 gives 2,
		// clamped to 1.25.
		float size = damage / 15f;
		size = Mathf.Clamp (size, 0.2f, 1.25f);
		impact.transform.localScale = size * Vector3.one;
		Destroy (impact, 5f);
		// Damage above 10 also adds a star puff.
		if (damage > 10){
			var puff = GameObject.Instantiate (instance.starPuffPrefab, pos, Quaternion.LookRotation(direction));
			Destroy (puff.gameObject, 2f);
		}
	}

	public static void CreateShieldImpact(Vector3 pos, Vector3 direction, float damage){
		// The effect faces the main camera, not the hit direction.
		var dir = Camera.main.transform.position - pos;
		var impact = GameObject.Instantiate (instance.shieldImpact, pos, Quaternion.LookRotation(dir, Vector3.up ));
		// Size is damage/25 clamped to 0.2–1.25: damage 10 gives 0.4.
		float size = damage / 25f;
		size = Mathf.Clamp (size, 0.2f, 1.25f);
		impact.transform.localScale = size * Vector3.one;
		Destroy (impact, 15f);
	}

	public static void CreateWeakShieldImpact(Vector3 pos, Vector3 direction, float damage){
		var dir = Camera.main.transform.position - pos;
		var impact = GameObject.Instantiate (instance.shieldImpactWeak, pos, Quaternion.LookRotation(dir, Vector3.up ));
		// The weak variant scales more slowly and over a wider range: damage 30 gives 1, clamped
		// to 0.15–1.5.
		float size = damage / 30f;
		size = Mathf.Clamp (size, 0.15f, 1.5f);
		impact.transform.localScale = size * Vector3.one;
		Destroy (impact, 15f);
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Activates the holder so its children can take physics, then detaches children one at a time
	/// from index 0. Each child flies outward along its local position times force, plus direction,
	/// with a random spin. The holder is deactivated again afterwards.
	/// </summary>
	public static void SpawnGibs(Transform gibHolder, Vector3 direction, float force){
		gibHolder.gameObject.SetActive (true);
		// Limits the loop to one pass more than the starting child count, so it ends even if a
		// pass fails to reduce childCount.
		int passesLeft = gibHolder.childCount + 1;
		while (gibHolder.childCount > 0 && passesLeft > 0) {
			passesLeft--;
			var rb = gibHolder.GetChild(0).GetComponent<Rigidbody> ();
			rb.velocity = rb.transform.localPosition.normalized * force + direction;
			rb.angularVelocity = new Vector3 (Random.value * 70f, Random.value * 180f, Random.value * 180f);
			rb.transform.parent = null;
		}
		gibHolder.gameObject.SetActive (false);
	}

}

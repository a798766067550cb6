using UnityEngine;

/// <summary>
/// Cuts body parts off a character: the part and the parts below it are marked chopped, torn from
/// the body joint and severed, and the stump on the body side starts spurting.
/// </summary>
public class ChopScript : MonoBehaviour {
	public static ChopScript instance;

	public Material chopfill;
	public Material pinataChopFill;

	void Awake() {
		instance = this;
	}

	/// <summary>
	/// Returns false when the part was already chopped; a zero pos means a tear at the joint.
	/// </summary>
	public static bool Chop(Choppable choppable, Vector3 pos, Vector3 normal, GameObject sender) {
		if (choppable == null || choppable.hasBeenChopped)
			return false;
		Cut(choppable, pos, sender, true);
		return true;
	}

	public static void ChopRagdoll(Choppable choppable, Material fill, Vector3 pos, Vector3 normal) {
		if (choppable != null && !choppable.hasBeenChopped)
			Cut(choppable, pos, null, true);
	}

	/// <summary>
	/// The part bursts: it leaves the body like a chop but leaves no piece (the caller destroys it
	/// and throws gibs in its place).
	/// </summary>
	public static void Gib(Choppable choppable, Vector3 pos, Vector3 force, GameObject sender) {
		if (choppable == null || choppable.hasBeenChopped)
			return;
		Cut(choppable, pos, sender, false);
		BloodController.SpawnBlood(pos, force, 20f, 1f, 20, 1.5f, Vector3.zero);
	}

	static void Cut(Choppable choppable, Vector3 pos, GameObject sender, bool keepPiece) {
		MarkChopped(choppable);

		MeshBloodSpurter stump = choppable.parentSpurter;
		if (stump != null) {
			if (stump.attachedTo == null)
				stump.attachedTo = choppable.parentBoneTransform;
			if (stump.attachedTo != null)
				stump.gameObject.SetActive(true);
		}

		SeverableLimb limb = choppable.GetComponent<SeverableLimb>();
		Joint joint = limb != null ? limb.severJoint : choppable.GetComponent<Joint>();
		Vector3 cutPoint = choppable.transform.position;
		if (pos != Vector3.zero)
			cutPoint = pos;
		else if (joint != null)
			cutPoint = joint.transform.TransformPoint(joint.anchor);
		if (choppable.meshRenderer != null)
			choppable.ShowDamage(cutPoint, 15f, DamageType.Cut);

		if (joint != null)
			Object.Destroy(joint);
		if (limb != null)
			limb.severJoint = null;
		Sever(choppable, sender);
		// The piece leaves the body's hierarchy, so it outlives the part it was cut from, and is
		// cleared away like any loose body part.
		if (keepPiece) {
			choppable.transform.parent = null;
			if (choppable.GetComponent<DespawnTracker>() == null)
				choppable.gameObject.AddComponent<DespawnTracker>();
		}
	}

	static void MarkChopped(Choppable choppable) {
		choppable.hasBeenChopped = true;
		if (choppable.children != null)
			foreach (Choppable child in choppable.children)
				if (child != null)
					MarkChopped(child);
	}

	// The cut part first, so the parts below it come off with an already severed parent.
	static void Sever(Choppable choppable, GameObject sender) {
		SeverableLimb limb = choppable.GetComponent<SeverableLimb>();
		if (limb != null)
			limb.Sever(sender);
		if (choppable.children != null)
			foreach (Choppable child in choppable.children)
				if (child != null)
					Sever(child, sender);
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cuts body parts off a character: the part and the parts below it are marked chopped, split off
/// the body mesh (the cut capped with the fill material), torn from the body joint and severed,
/// and the stump on the body side starts spurting.
/// </summary>
public class ChopScript : MonoBehaviour {
	public static ChopScript instance;

	public Material chopfill;
	public Material pinataChopFill;

	void Awake() {
		instance = this;
	}

	static Material Fill {
		get {
			if (instance == null)
				return null;
			return BloodController.IsPinataMode ? instance.pinataChopFill : instance.chopfill;
		}
	}

	/// <summary>
	/// Returns false when the part was already chopped; a zero pos means a tear at the joint.
	/// </summary>
	public static bool Chop(Choppable choppable, Vector3 pos, Vector3 normal, GameObject sender) {
		if (choppable == null || choppable.hasBeenChopped)
			return false;
		Cut(choppable, Fill, pos, sender, true);
		return true;
	}

	public static void ChopRagdoll(Choppable choppable, Material fill, Vector3 pos, Vector3 normal) {
		if (choppable != null && !choppable.hasBeenChopped)
			Cut(choppable, fill, pos, null, true);
	}

	/// <summary>
	/// The part bursts: it leaves the body like a chop but leaves no piece (the caller destroys it
	/// and throws gibs in its place).
	/// </summary>
	public static void Gib(Choppable choppable, Vector3 pos, Vector3 force, GameObject sender) {
		if (choppable == null || choppable.hasBeenChopped)
			return;
		Cut(choppable, Fill, pos, sender, false);
		BloodController.SpawnBlood(pos, force, 20f, 1f, 20, 1.5f, Vector3.zero);
	}

	static void Cut(Choppable choppable, Material fill, Vector3 pos, GameObject sender, bool keepPiece) {
		MarkChopped(choppable);
		SplitMesh(choppable, fill, keepPiece);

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

	static void CollectBones(Choppable choppable, List<Transform> bones) {
		if (choppable.bones != null && choppable.bones.Length > 0)
			bones.AddRange(choppable.bones);
		else
			bones.Add(choppable.transform);
		if (choppable.children != null)
			foreach (Choppable child in choppable.children)
				if (child != null)
					CollectBones(child, bones);
	}

	/// <summary>
	/// Triangles mostly skinned to the part's bones leave the body mesh. With keepPiece they go to a
	/// new renderer on the part; the vertices both sides share are the rim, capped with the fill.
	/// </summary>
	static void SplitMesh(Choppable choppable, Material fill, bool keepPiece) {
		SkinnedMeshRenderer body = choppable.meshRenderer;
		if (body == null || body.sharedMesh == null)
			return;
		Mesh mesh = body.sharedMesh;
		Vector3[] verts = mesh.vertices;
		BoneWeight[] weights = mesh.boneWeights;
		if (verts.Length == 0 || weights.Length != verts.Length)
			return;

		Transform[] bodyBones = body.bones;
		List<Transform> pieceBones = new List<Transform>();
		CollectBones(choppable, pieceBones);
		bool[] onPiece = new bool[verts.Length];
		for (int i = 0; i < verts.Length; i++) {
			int bone = weights[i].boneIndex0;
			onPiece[i] = bone < bodyBones.Length && pieceBones.Contains(bodyBones[bone]);
		}

		int subMeshes = mesh.subMeshCount;
		List<int>[] keptTris = new List<int>[subMeshes];
		List<int>[] pieceTris = new List<int>[subMeshes];
		bool[] usedByKept = new bool[verts.Length];
		bool[] usedByPiece = new bool[verts.Length];
		for (int s = 0; s < subMeshes; s++) {
			keptTris[s] = new List<int>();
			pieceTris[s] = new List<int>();
			int[] tris = mesh.GetTriangles(s);
			for (int t = 0; t + 2 < tris.Length; t += 3) {
				int count = (onPiece[tris[t]] ? 1 : 0) + (onPiece[tris[t + 1]] ? 1 : 0) + (onPiece[tris[t + 2]] ? 1 : 0);
				bool toPiece = count >= 2;
				for (int j = 0; j < 3; j++) {
					(toPiece ? pieceTris[s] : keptTris[s]).Add(tris[t + j]);
					if (toPiece)
						usedByPiece[tris[t + j]] = true;
					else
						usedByKept[tris[t + j]] = true;
				}
			}
		}

		List<int> rim = new List<int>();
		Vector3 rimCenter = Vector3.zero, pieceCenter = Vector3.zero;
		int pieceCount = 0;
		for (int i = 0; i < verts.Length; i++) {
			if (usedByPiece[i]) {
				pieceCenter += verts[i];
				pieceCount++;
			}
			if (usedByPiece[i] && usedByKept[i]) {
				rim.Add(i);
				rimCenter += verts[i];
			}
		}
		if (pieceCount == 0)
			return;
		bool capped = fill != null && rim.Count >= 3;
		int[] cap = null;
		if (capped)
			cap = Cap(rim, verts, rimCenter / rim.Count, pieceCenter / pieceCount - rimCenter / rim.Count);

		Material[] materials = body.sharedMaterials;
		if (capped) {
			Material[] withFill = new Material[subMeshes + 1];
			for (int i = 0; i < subMeshes; i++)
				withFill[i] = materials.Length > 0 ? materials[Mathf.Min(i, materials.Length - 1)] : null;
			withFill[subMeshes] = fill;
			materials = withFill;
		}

		body.sharedMesh = Part(mesh, keptTris, cap);
		body.sharedMaterials = materials;
		if (keepPiece) {
			GameObject piece = new GameObject(choppable.name + " (chopped)");
			piece.transform.parent = choppable.transform;
			piece.transform.localPosition = Vector3.zero;
			piece.transform.localRotation = Quaternion.identity;
			SkinnedMeshRenderer pieceRenderer = piece.AddComponent<SkinnedMeshRenderer>();
			pieceRenderer.bones = bodyBones;
			pieceRenderer.sharedMesh = Part(mesh, pieceTris, cap);
			pieceRenderer.sharedMaterials = materials;
		}
	}

	static Mesh Part(Mesh mesh, List<int>[] tris, int[] cap) {
		Mesh part = Object.Instantiate(mesh);
		part.subMeshCount = tris.Length + (cap != null ? 1 : 0);
		for (int s = 0; s < tris.Length; s++)
			part.SetTriangles(tris[s].ToArray(), s);
		if (cap != null)
			part.SetTriangles(cap, tris.Length);
		return part;
	}

	// A fan over the rim sorted by angle around the cut axis, wound both ways so it shows from
	// either side.
	static int[] Cap(List<int> rim, Vector3[] verts, Vector3 center, Vector3 axis) {
		if (axis.sqrMagnitude < 0.000001f)
			axis = Vector3.up;
		Vector3 u = Vector3.Cross(axis, Vector3.up);
		if (u.sqrMagnitude < 0.000001f)
			u = Vector3.Cross(axis, Vector3.right);
		Vector3 w = Vector3.Cross(axis, u);
		rim.Sort((a, b) => Angle(verts[a] - center, u, w).CompareTo(Angle(verts[b] - center, u, w)));
		List<int> cap = new List<int>();
		for (int i = 1; i + 1 < rim.Count; i++) {
			cap.Add(rim[0]);
			cap.Add(rim[i]);
			cap.Add(rim[i + 1]);
			cap.Add(rim[0]);
			cap.Add(rim[i + 1]);
			cap.Add(rim[i]);
		}
		return cap.ToArray();
	}

	static float Angle(Vector3 offset, Vector3 u, Vector3 w) {
		return Mathf.Atan2(Vector3.Dot(offset, w), Vector3.Dot(offset, u));
	}
}

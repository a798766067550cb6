using UnityEngine;

/// <summary>
/// Turns the winch parts as the grapple length changes and draws chain links from the head back
/// toward the origin.
/// </summary>
public class GrappleAnimator : MonoBehaviour {
	public Grapple grapple;
	public Transform[] turnTransforms;
	public Transform[] inverseTurnTransforms;
	public float grappleToTurnRatio;
	public float inverseRatio;
	public Mesh chainMesh;
	public Material chainMaterial;

	float lastDist;
	public float linkDistance;

	public Transform chainOrigin;
	
	// Update is called once per frame
	void Update () {
		float currentDist = grapple.GetGrappleDistance ();
		// Rotation follows the change in distance, so reeling in by 0.5 with a ratio of 360 turns
		// the parts back 180 degrees.
		if (currentDist != lastDist) {
			float dif = currentDist - lastDist;

			//first apply graical rotation to move from last pos to new pos
			foreach (Transform t in turnTransforms)
				t.Rotate (Vector3.forward, grappleToTurnRatio * dif, Space.Self);

			foreach (Transform t in inverseTurnTransforms)
				t.Rotate (Vector3.forward, -inverseRatio * dif, Space.Self);

			lastDist = currentDist;
		}

		if (grapple.currentGrappleHead != null) {
			float dist = Vector3.Distance (grapple.currentGrappleHead.transform.position, chainOrigin.position);
			// The link count is rounded down, so a gap of 2.3 with links of 1 draws 2 links and
			// leaves a partial gap near the origin.
			int curNum = Mathf.Min((int)(dist / linkDistance), 1023);

			//alternate the orientation of chain segments

			//then draw chain meshes along the chain vector separated by distance
			Matrix4x4[] positions = new Matrix4x4[curNum];
			Vector3 dir = ((grapple.currentGrappleHead.transform.position) - chainOrigin.position).normalized;
			for (int i = 0; i < curNum; i++) {
				// Even links are rolled around transform.up and odd links around transform.right,
				// so neighbours sit crossed like real chain.
				if (i % 2 == 0) {
					positions [i].SetTRS ((grapple.currentGrappleHead.transform.position - (i) * linkDistance * dir), Quaternion.LookRotation (dir, transform.up), Vector3.one);
				} else {
					positions [i].SetTRS ((grapple.currentGrappleHead.transform.position - (i) * linkDistance * dir), Quaternion.LookRotation (dir, transform.right), Vector3.one);
				}
			}

			// DrawMeshInstanced is limited to 1023 instances per call, which caps the drawable
			// chain length.
			Graphics.DrawMeshInstanced (chainMesh, 0, chainMaterial, positions, curNum, null, UnityEngine.Rendering.ShadowCastingMode.Off, false);
		}
	}
}

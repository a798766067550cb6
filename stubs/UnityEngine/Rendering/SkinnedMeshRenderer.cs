// Stand-in for Unity's UnityEngine.SkinnedMeshRenderer: keeps mesh, bones and blend-shape weights; no skinning.
using System.Collections.Generic;

namespace UnityEngine {
	public class SkinnedMeshRenderer : Renderer {
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
		Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();

		/// <summary>
		/// Copies sharedMesh as is, ignoring bones and blend-shape weights, unlike Unity.
		/// </summary>
		public void BakeMesh(Mesh mesh) {
			if (sharedMesh != null)
				mesh.CopyFrom(sharedMesh);
		}

		public void SetBlendShapeWeight(int index, float value) {
			blendShapeWeights[index] = value;
		}

		public float GetBlendShapeWeight(int index) {
			float value;
			return blendShapeWeights.TryGetValue(index, out value) ? value : 0f;
		}
	}
}

// Stand-in for Unity's UnityEngine.Mesh: keeps the arrays and sub-meshes the game reads and writes; blank by default.
using System.Collections.Generic;

namespace UnityEngine {
	public struct BoneWeight {
		public int boneIndex0;
	}

	public class Mesh : Object {
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public BoneWeight[] boneWeights = new BoneWeight[0];
		public Matrix4x4[] bindposes = new Matrix4x4[0];
		int[][] subMeshes = new int[0][];

		public int vertexCount {
			get { return vertices.Length; }
		}

		public int subMeshCount {
			get { return subMeshes.Length; }
			set {
				int[][] resized = new int[value][];
				for (int i = 0; i < value; i++)
					resized[i] = i < subMeshes.Length ? subMeshes[i] : new int[0];
				subMeshes = resized;
			}
		}

		public int[] triangles {
			get {
				List<int> all = new List<int>();
				foreach (int[] tris in subMeshes)
					all.AddRange(tris);
				return all.ToArray();
			}
			set { subMeshes = new int[][] { (int[])value.Clone() }; }
		}

		public int[] GetTriangles(int submesh) {
			return (int[])subMeshes[submesh].Clone();
		}

		public void SetTriangles(int[] triangles, int submesh) {
			int[][] copy = (int[][])subMeshes.Clone();
			copy[submesh] = (int[])triangles.Clone();
			subMeshes = copy;
		}

		public void SetUVs(int channel, List<Vector3> uvs) { }

		public void UploadMeshData(bool markNoLongerReadable) { }

		internal void CopyFrom(Mesh other) {
			vertices = (Vector3[])other.vertices.Clone();
			normals = (Vector3[])other.normals.Clone();
			uv = (Vector2[])other.uv.Clone();
			boneWeights = (BoneWeight[])other.boneWeights.Clone();
			bindposes = (Matrix4x4[])other.bindposes.Clone();
			subMeshes = other.subMeshes;
		}
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh;

		public Mesh mesh {
			get { return sharedMesh; }
			set { sharedMesh = value; }
		}
	}
}

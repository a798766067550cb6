// Stand-in for Unity's UnityEngine.Mesh: keeps the arrays the game reads and writes; blank by default.
using System.Collections.Generic;

namespace UnityEngine {
	public class Mesh : Object {
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Matrix4x4[] bindposes = new Matrix4x4[0];
		public int[] triangles = new int[0];

		public int vertexCount {
			get { return vertices.Length; }
		}

		/// <summary>
		/// uvs is ignored here; Unity stores it in that channel.
		/// </summary>
		public void SetUVs(int channel, List<Vector3> uvs) { }

		public void UploadMeshData(bool markNoLongerReadable) { }

		internal void CopyFrom(Mesh other) {
			vertices = (Vector3[])other.vertices.Clone();
			normals = (Vector3[])other.normals.Clone();
			uv = (Vector2[])other.uv.Clone();
			bindposes = (Matrix4x4[])other.bindposes.Clone();
			triangles = (int[])other.triangles.Clone();
		}
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh;

		public Mesh mesh {
			// Returns the shared mesh itself; Unity's mesh getter gives the filter its own copy.
			get { return sharedMesh; }
			set { sharedMesh = value; }
		}
	}
}

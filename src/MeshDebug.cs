using UnityEngine;

public class MeshDebug : MonoBehaviour {
	
	private Mesh mesh;
	private Vector3[] normals;
	private Vector3[] verts;
	
	public bool drawNormals = false;
	public float normalLength = 1;
	
	void Start () {
	
	
	
	}
	
	void Update () {
	
	
		if (drawNormals) {
			
			// Skinned meshes are baked so the rays follow the current pose, into one mesh kept for
			// every bake.
			if (GetComponent<SkinnedMeshRenderer>() != null) {
				
				if (mesh == null) {
					mesh = new Mesh();
				}
				GetComponent<SkinnedMeshRenderer>().BakeMesh(mesh);
				
			} else {
				
				mesh = GetComponent<MeshFilter>().mesh;
				
			}

			normals = mesh.normals;
			verts = mesh.vertices;

			// One-shot: the flag clears itself and Debug.Break pauses the editor, so rays drawn
			// for a single frame stay visible.
			drawNormals = false;
			for (int i = 0; i < mesh.vertexCount; i++) {
				
				Debug.DrawRay(transform.TransformPoint(mesh.vertices[i]), transform.TransformDirection(mesh.normals[i]) * normalLength, Color.red);
				
			}
			Debug.Break();
		}
	}
}

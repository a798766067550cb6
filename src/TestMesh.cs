using UnityEngine;

public class TestMesh : MonoBehaviour
{
	public MeshFilter other;

	void Start()
	{
	
	}
	
	// Update is called once per frame
	void Update()
	{
		// Only reads the skinned mesh; the result is unused and the other field is never touched.
		Mesh mesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;
	}
}

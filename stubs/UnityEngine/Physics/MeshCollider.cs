// Stand-in for Unity's UnityEngine.MeshCollider: no mesh data here, so its bounds are the point at its transform.
namespace UnityEngine {
	public class MeshCollider : Collider {
	}
}

// Stand-in for Unity's UnityEngine.PhysicMaterial: a named friction material that colliders hold; no effect here.
namespace UnityEngine {
	public class PhysicMaterial : Object {
	}
}

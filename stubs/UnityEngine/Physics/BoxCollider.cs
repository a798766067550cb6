// Stand-in for Unity's UnityEngine.BoxCollider: a box given by centre and size in local space.
namespace UnityEngine {
	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;

		protected override void GetLocalBox(out Vector3 center, out Vector3 size) {
			center = this.center;
			size = this.size;
		}
	}
}

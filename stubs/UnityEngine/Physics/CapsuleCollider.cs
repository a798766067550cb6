// Stand-in for Unity's UnityEngine.CapsuleCollider: a capsule along a local axis (direction 0 = X, 1 = Y, 2 = Z).
namespace UnityEngine {
	public class CapsuleCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		protected override void GetLocalBox(out Vector3 center, out Vector3 size) {
			center = this.center;
			float d = radius * 2f;
			size = new Vector3(d, d, d);
			size[direction] = Mathf.Max(height, d);
		}
	}
}

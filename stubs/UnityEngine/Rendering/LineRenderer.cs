// Stand-in for Unity's UnityEngine.LineRenderer and TrailRenderer: keeps the points and the trail time; draws nothing.
namespace UnityEngine {
	public class LineRenderer : Renderer {
		Vector3[] points = new Vector3[0];

		public void SetPosition(int index, Vector3 position) {
			if (index >= points.Length)
				System.Array.Resize(ref points, index + 1);
			points[index] = position;
		}
	}

	public class TrailRenderer : Renderer {
		public float time = 5f;
	}
}

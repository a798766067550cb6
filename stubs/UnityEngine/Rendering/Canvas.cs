// Stand-in for Unity's UnityEngine.Canvas and RectTransform: fields only; no layout.
namespace UnityEngine {
	public class Canvas : Behaviour {
		public Camera worldCamera;
	}

	public class RectTransform : Transform {
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		public Rect rect {
			get { return new Rect(-sizeDelta.x * 0.5f, -sizeDelta.y * 0.5f, sizeDelta.x, sizeDelta.y); }
		}
	}
}

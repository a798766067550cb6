// Stand-in for Unity's UnityEngine.SpriteRenderer and Sprite: fields only.
namespace UnityEngine {
	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Sprite : Object { }
}

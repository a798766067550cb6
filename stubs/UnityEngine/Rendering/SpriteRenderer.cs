// Stand-in for Unity's UnityEngine.SpriteRenderer and Sprite: a renderer that draws nothing and a blank sprite asset.
namespace UnityEngine {
	public class SpriteRenderer : Renderer { }

	public class Sprite : Object { }
}

// Stand-in for Unity's UnityEngine.TextMesh: keeps the text and colour; draws nothing.
namespace UnityEngine {
	public class TextMesh : Component {
		public string text = "";
		public Color color = Color.white;
	}
}

// Stand-in for Unity's UnityEngine.TextMesh: keeps the text; draws nothing.
namespace UnityEngine {
	public class TextMesh : Component {
		public string text = "";
	}
}

// Stand-in for TextMesh Pro's TMPro.TextMeshProUGUI: keeps the text; draws nothing.
namespace TMPro {
	public class TextMeshProUGUI : UnityEngine.UI.Graphic {
		public string text = "";
		public bool enableWordWrapping = true;
	}
}

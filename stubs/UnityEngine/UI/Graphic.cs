// Stand-in for Unity's UnityEngine.UI graphics (Graphic, Text, Image): keep colour, text and fill; draw nothing.
namespace UnityEngine.UI {
	public class Graphic : MonoBehaviour {
		public Color color = Color.white;

		public RectTransform rectTransform {
			get {
				RectTransform rect = transform as RectTransform ?? GetComponent<RectTransform>();
				return rect != null ? rect : gameObject.AddComponent<RectTransform>();
			}
		}
	}

	public class Text : Graphic {
		public string text = "";
		public int fontSize = 14;
	}

	public class Image : Graphic {
		public Sprite sprite;
		public float fillAmount = 1f;
	}
}

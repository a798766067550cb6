// Stand-in for Unity's UnityEngine.UI.Slider: a value kept within the default 0..1 range.
namespace UnityEngine.UI {
	public class Slider : MonoBehaviour {
		float current;

		public float value {
			get { return current; }
			set { current = System.Math.Max(0f, System.Math.Min(1f, value)); }
		}
	}
}

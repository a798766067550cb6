// Stand-in for Unity's UnityEngine.Light: keeps the intensity, range, spot angle and shadows the game sets; lights nothing.
namespace UnityEngine {
	public enum LightShadows { None, Hard, Soft }

	public class Light : Behaviour {
		public float intensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
		public LightShadows shadows;
	}
}

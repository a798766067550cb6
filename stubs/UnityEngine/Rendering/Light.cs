// Stand-in for Unity's UnityEngine.Light: keeps the values the game sets; lights nothing.
namespace UnityEngine {
	public enum LightShadows { None, Hard, Soft }

	public class Light : Behaviour {
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
		public LightShadows shadows;
	}
}

// Stand-in for Unity's UnityEngine.Camera: view settings kept; Camera.main is the enabled camera tagged MainCamera.
namespace UnityEngine {
	public class Camera : Behaviour {
		public float fieldOfView = 60f;
		public int cullingMask = -1;

		public static Camera main {
			get {
				foreach (Camera camera in FindObjectsOfType<Camera>())
					if (camera.isActiveAndEnabled && camera.gameObject.tag == "MainCamera")
						return camera;
				return null;
			}
		}

		public Ray ScreenPointToRay(Vector3 position) {
			float tan = (float)System.Math.Tan(fieldOfView * System.Math.PI / 360.0);
			float x = (position.x / Screen.width * 2f - 1f) * tan * Screen.width / Screen.height;
			float y = (position.y / Screen.height * 2f - 1f) * tan;
			// The ray starts at the camera's position, not on the near clip plane as in Unity.
			return new Ray(transform.position, transform.TransformDirection(new Vector3(x, y, 1f)).normalized);
		}
	}
}

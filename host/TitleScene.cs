using UnityEngine;

namespace GameHost {
	public static class TitleScene {
		public static void Build() {
			GameData.CreateMetagameController();
			GameObject camera = GameHost.Build.Object("Camera", null, new Vector3(0f, 6f, -10f));
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			GameObject title = GameHost.Build.Object("TitleScreen", null);
			TitleScreenController controller = title.AddComponent<TitleScreenController>();
			controller.spotlight = GameHost.Build.Object("Spotlight", title.transform, new Vector3(-10f, 10f, 0f)).transform;
			controller.lightStartPos = GameHost.Build.Object("LightStart", title.transform, new Vector3(-10f, 10f, 0f)).transform;
			controller.lightEndPos = GameHost.Build.Object("LightEnd", title.transform, new Vector3(10f, 10f, 0f)).transform;
		}
	}
}

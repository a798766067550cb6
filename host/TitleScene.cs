/*
 * Builds the title scene: the metagame controller, a main camera 6 up and 10 back, a
 * TitleScreenController with a spotlight and light start and end markers, and two spawners that
 * copy one blood-drop template.
 */
using UnityEngine;

namespace GameHost {
	public static class TitleScene {
		public static void Build() {
			GameData.CreateMetagameController();
			// Written as GameHost.Build because, inside this class, Build would name the Build
			// method.
			GameObject camera = GameHost.Build.Object("Camera", null, new Vector3(0f, 6f, -10f));
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			GameObject title = GameHost.Build.Object("TitleScreen", null);
			TitleScreenController controller = title.AddComponent<TitleScreenController>();
			controller.spotlight = GameHost.Build.Object("Spotlight", title.transform, new Vector3(-10f, 10f, 0f)).transform;
			controller.lightStartPos = GameHost.Build.Object("LightStart", title.transform, new Vector3(-10f, 10f, 0f)).transform;
			controller.lightEndPos = GameHost.Build.Object("LightEnd", title.transform, new Vector3(10f, 10f, 0f)).transform;
			// The drop is a template made once by Engine.Prefab, so it gets no messages, and both
			// spawners share it.
			GameObject drop = Engine.Prefab("BloodDrop", root => {
				BloodDropTitle dropTitle = root.AddComponent<BloodDropTitle>();
				dropTitle.startSize = 0.05f;
				dropTitle.gravity = 30f;
				GameHost.Build.Visual(root, "Blood");
			});
			for (int i = 0; i < 2; i++) {
				// x = -4 + 8i puts the two spawners at x -4 and 4, both at y 9.
				TitleBloodDropSpawner spawner = GameHost.Build.Object("BloodDropSpawner", title.transform, new Vector3(-4f + 8f * i, 9f, 0f)).AddComponent<TitleBloodDropSpawner>();
				spawner.prefab = drop;
				spawner.frequency = 0.7f;
				spawner.growToSize = 0.6f;
				spawner.growSpeed = 1.5f;
			}
		}
	}
}

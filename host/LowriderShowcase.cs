using UnityEngine;

namespace GameHost {
	/// <summary>
	/// "Lowrider": the showcase stage of LowriderScene, a rider on a crab and a bouncing rapper under three spotlights
	/// that light in turn, and a camera across the stage that the gladiators take for their opponent.
	/// </summary>
	public static class LowriderShowcase {
		public static void Build() {
			GameObject camera = GameHost.Build.Object("Camera", null, new Vector3(0f, 12f, -30f));
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<FakeTarget>();

			GameObject floor = GameHost.Build.Object("Stage", null, new Vector3(0f, -1f, 0f));
			floor.layer = LayerMask.NameToLayer("Ground");
			GameHost.Build.Box(floor, new Vector3(80f, 2f, 80f));
			GameHost.Build.Visual(floor, "Stage");

			GameObject stage = GameHost.Build.Object("Lowrider", null);
			LowriderScene show = stage.AddComponent<LowriderScene>();
			// The rider comes before the crab: the crab's AI reads the target its jockey's AI has picked.
			Enemy gladiator = EnemyPrefab.Create();
			show.rider = Object.Instantiate(gladiator);
			show.rapper = Object.Instantiate(gladiator, new Vector3(-10f, 0f, 10f), Quaternion.Euler(0f, 180f, 0f));
			show.crab = Object.Instantiate(Prefabs.MakeCrab(), new Vector3(10f, 0f, 10f), Quaternion.Euler(0f, 180f, 0f));
			show.rider.transform.position = show.crab.seat.spawnPos.position;
			show.rider.transform.rotation = show.crab.seat.spawnPos.rotation;
			show.rapBounceSpeed = 4f;
			show.rapBounceHeight = 0.5f;
			show.lightSpeed = 0.5f;
			show.spotlights = new Light[3];
			for (int i = 0; i < show.spotlights.Length; i++) {
				show.spotlights[i] = GameHost.Build.Object("Spotlight" + i, stage.transform, new Vector3(-8f + i * 8f, 20f, 10f)).AddComponent<Light>();
				show.spotlights[i].enabled = false;
			}
		}
	}
}

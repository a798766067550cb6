/*
 * Registers each scene name with its build method in Engine. A new name's place in the
 * registration order becomes its build index, so CellScene JEM is 2 when nothing was registered
 * first. Several names share one builder.
 */
using UnityEngine;

namespace GameHost {
	/// <summary>
	/// The game's scenes, as the build settings would list them.
	/// </summary>
	public static class Scenes {
		public static void RegisterAll() {
			Engine.RegisterScene("Title", TitleScene.Build);
			Engine.RegisterScene("TitleHack 1", TitleScene.Build);
			Engine.RegisterScene("CellScene JEM", CellScene.Build);
			Engine.RegisterScene("CellScene_PartyModeLobby", PartyLobbyScene.Build);
			Engine.RegisterScene(MetagameController.STANDARD_ARENA, ArenaScene.Build);
			Engine.RegisterScene(MetagameController.STANDARD_ARENA_NIGHT, ArenaScene.Build);
			Engine.RegisterScene(MetagameController.GREAT_ARENA, ArenaScene.Build);
			Engine.RegisterScene(MetagameController.DEATH_PIT, ArenaScene.BuildDeathPit);
			Engine.RegisterScene("Lowrider", LowriderShowcase.Build);
		}
	}
}

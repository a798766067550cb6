/*
 * Drives whole scenes through the Play harness and the simulated Engine, Input and Physics, then
 * asserts on what a player or spectator would see and hear: the spectator, director, cell and
 * debug cameras, cutscene lookup, torches, blood, seagulls, breakable props, the springboard,
 * flail chains, despawning and the lowrider showcase. The helpers at the top start a trial round,
 * hold or tap keys for a set amount of simulated time, and read a camera's culling mask. Thrown
 * and Weapon build or spawn colliders to pass into simulated triggers and collisions. Every test
 * ends by requiring Engine.Exceptions to be empty, so a script error that is only logged still
 * fails it.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ViewsTests
{
	/// <summary>
	/// Title is loaded first and Trial2 is chosen before TestVR loads, so the level setup is
	/// already in place when the arena starts. The short run after loading lets the round's
	/// start-up scripts settle before any assertion.
	/// </summary>
	static void StartTrialRound(Play play)
	{
		play.Load("Title");
		GameController.currentLevelSetup = MetagameController.GetTrial("Trial2");
		play.Load("TestVR");
		play.Run(0.1f);
	}

	/// <summary>
	/// Keeps the key down for the given seconds of simulated time, then releases it and steps one
	/// more frame so scripts have seen the release before the caller asserts.
	/// </summary>
	static void Hold(KeyCode key, float seconds)
	{
		Input.SetKey(key, true);
		Engine.RunSeconds(seconds);
		Input.SetKey(key, false);
		Engine.Step();
	}

	/// <summary>
	/// A single press, followed by two frames so that scripts reading the key have acted on it
	/// before the next assertion.
	/// </summary>
	static void Tap(KeyCode key)
	{
		Input.TapKey(key);
		Engine.Run(2);
	}

	/// <summary>
	/// True when the camera's culling mask has the named layer's bit set; for example, a layer
	/// numbered 9 is tested against 1 &lt;&lt; 9 = 512.
	/// </summary>
	static bool Shows(Camera camera, string layer)
	{
		return (camera.cullingMask & (1 << LayerMask.NameToLayer(layer))) != 0;
	}

	[Fact]
	public void SpaceTurnsOnTheSpectatorCameraAndCyclesItsModes()
	{
		using (Play play = new Play())
		{
			StartTrialRound(play);
			Camera camera = Object.FindObjectOfType<GameController>().thirdpersonCamera;
			ThirdpersonCamera spectator = camera.GetComponent<ThirdpersonCamera>();
			Text text = camera.gameObject.GetComponentsInChildren<ThirdPersonCameraUI>(true)[0].mainText;
			// The spectator camera starts inactive. The first Space turns it on in first person,
			// and each later Space moves one step through ThirdPerson, FreeFocused, FreeMouseLook
			// and back to FirstPerson.
			Assert.False(spectator.gameObject.activeSelf);

			Tap(KeyCode.Space);
			Assert.True(spectator.gameObject.activeSelf);
			Assert.Equal("Press Space To Toggle Camera Mode", text.text);
			Assert.Equal(ThirdpersonCamera.Mode.FirstPerson, spectator.mode);
			// First person hides the Player layer and draws the OnlyFPCamera layer; third person
			// reverses both.
			Assert.False(Shows(camera, "Player"));
			Assert.True(Shows(camera, "OnlyFPCamera"));
			play.Run(2f);
			// After two seconds the first-person camera has caught up with the tracked head and
			// sits within a metre of it.
			Assert.True(Vector3.Distance(camera.transform.position, GameController.PlayerHead.position) < 1f);

			Tap(KeyCode.Space);
			Assert.Equal(ThirdpersonCamera.Mode.ThirdPerson, spectator.mode);
			Assert.Equal(71f, camera.fieldOfView);
			Assert.True(Shows(camera, "Player"));
			Assert.False(Shows(camera, "OnlyFPCamera"));
			Assert.StartsWith("Camera: Third Person", text.text);
			play.Run(2f);
			float behind = Vector3.Distance(camera.transform.position, GameController.PlayerHead.position);
			// Third person holds the camera more than 20 units back from the head.
			Assert.True(behind > 20f, "third person camera at " + behind);
			Hold(KeyCode.X, 1f);
			// Holding X for one second widens the field of view from 71 to between 80 and 82
			// degrees.
			Assert.InRange(camera.fieldOfView, 80f, 82f);

			Tap(KeyCode.Space);
			Assert.Equal(ThirdpersonCamera.Mode.FreeFocused, spectator.mode);
			Vector3 start = camera.transform.position;
			Hold(KeyCode.W, 1f);
			// One second of W in FreeFocused moves the camera about 20 units, anywhere from 19 to
			// 21.5.
			Assert.InRange(Vector3.Distance(start, camera.transform.position), 19f, 21.5f);

			Tap(KeyCode.Space);
			Assert.Equal(ThirdpersonCamera.Mode.FreeMouseLook, spectator.mode);
			Assert.StartsWith("Camera: Free with Mouselook", text.text);
			// The mode caption clears itself, and 3.6 seconds is long enough for it to be blank.
			play.Run(3.6f);
			Assert.Equal("", text.text);

			Tap(KeyCode.Space);
			Assert.Equal(ThirdpersonCamera.Mode.FirstPerson, spectator.mode);
			Assert.False(Shows(camera, "Player"));
			Assert.True(Shows(camera, "OnlyFPCamera"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void SpectatorCameraShowsThePlayersBodyFollowingTheHeadAndSteppingAsThePlayerWalks()
	{
		using (Play play = new Play())
		{
			StartTrialRound(play);
			Camera camera = Object.FindObjectOfType<GameController>().thirdpersonCamera;
			ThirdPersonPlayerAnimator body = Object.FindObjectOfType<ThirdPersonPlayerAnimator>();
			// Two taps: the first turns the spectator on in first person, the second switches to
			// third person, where the Player layer and the body on it are drawn.
			Tap(KeyCode.Space);
			Tap(KeyCode.Space);
			Assert.True(Shows(camera, "Player"));
			Assert.Equal(LayerMask.NameToLayer("Player"), body.body.gameObject.layer);

			Transform head = GameController.PlayerHead;
			float lift = 0f;
			// Sixty frames at 0.25 units each carry the head 15 units forward in z. The highest
			// foot height seen along the way is kept as the step lift, which must come out between
			// 1 and 2.
			for (int i = 0; i < 60; i++)
			{
				// The headset's tracking: the player walks forward.
				head.position += Vector3.forward * 0.25f;
				Engine.Step();
				lift = Mathf.Max(lift, body.leftFoot.position.y, body.rightFoot.position.y);
			}
			// While walking, the body trails the head by no more than 2 units in z.
			Assert.InRange(body.body.position.z, head.position.z - 2f, head.position.z);
			Assert.InRange(lift, 1f, 2f);
			play.Run(1f);
			// After a second to settle, both feet stand between 13 and 17 in z, around the 15
			// units walked.
			Assert.InRange(body.leftFoot.position.z, 13f, 17f);
			Assert.InRange(body.rightFoot.position.z, 13f, 17f);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void DirectorCameraFollowsThePlayerOrFliesFreeAndF11SavesItsSettings()
	{
		using (Play play = new Play())
		{
			StartTrialRound(play);
			Transform director = Object.FindObjectOfType<CameraSmoothFollow>().transform;
			string optionsFile = Path.Combine(play.SaveFolder, "Options.xml");

			// The first F11 opens the director settings and the sliders set both speeds. The
			// options file is then deleted, so its reappearance after the second F11 shows that
			// closing the settings writes it. In follow mode the cursor stays unlocked.
			Tap(KeyCode.F11);
			GUILayout.SetSlider("Follow Speed", 5f);
			GUILayout.SetSlider("Rotation Speed", 5f);
			Engine.Step();
			File.Delete(optionsFile);
			Tap(KeyCode.F11);
			Assert.True(File.Exists(optionsFile));
			Assert.Equal(CursorLockMode.None, Cursor.lockState);

			play.Run(3f);
			// With those speeds, three seconds bring the director to 10 units above the head,
			// looking straight down with a dot product against down above 0.99.
			Vector3 above = GameController.PlayerHead.position + Vector3.up * 10f;
			Assert.True(Vector3.Distance(above, director.position) < 0.5f, "director at " + director.position);
			Assert.True(Vector3.Dot(director.forward, Vector3.down) > 0.99f);
			// W held together with left shift for one second changes the follow, so three seconds
			// later the director rests more than 12.5 units from the head instead of the 10 it
			// held before.
			Input.SetKey(KeyCode.LeftShift, true);
			Hold(KeyCode.W, 1f);
			Input.SetKey(KeyCode.LeftShift, false);
			play.Run(3f);
			float distance = Vector3.Distance(GameController.PlayerHead.position, director.position);
			Assert.True(distance > 12.5f, "director " + distance + " from the head");

			Tap(KeyCode.F11);
			// Turning on Free Camera Mode and closing the settings locks the cursor.
			GUILayout.SetToggle("Free Camera Mode", true);
			Engine.Step();
			Tap(KeyCode.F11);
			Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
			Vector3 start = director.position;
			// W alone leaves the free camera exactly where it was. With left control held, one
			// second of W covers between 19 and 21.5 units.
			Hold(KeyCode.W, 0.5f);
			Assert.Equal(start, director.position);
			Input.SetKey(KeyCode.LeftControl, true);
			Hold(KeyCode.W, 1f);
			Input.SetKey(KeyCode.LeftControl, false);
			Assert.InRange(Vector3.Distance(start, director.position), 19f, 21.5f);

			Quaternion facing = director.rotation;
			// Holding the right mouse button with Mouse X at 2 for half a second turns the
			// director between 50 and 70 degrees.
			Input.SetAxis("Mouse X", 2f);
			Input.SetMouseButton(1, true);
			play.Run(0.5f);
			Input.SetMouseButton(1, false);
			Input.SetAxis("Mouse X", 0f);
			Assert.InRange(Quaternion.Angle(facing, director.rotation), 50f, 70f);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void GamepadPlayersDroppingInTakeOverTheSpectatorCamerasModes()
	{
		using (Play play = new Play())
		{
			// A custom battle is started from the cell scene, and the test waits up to one second
			// for the GameController to exist.
			play.Load("CellScene JEM");
			play.Run(0.5f);
			CellController.StartCustomBattle();
			Assert.True(play.RunUntil(() => Object.FindObjectOfType<GameController>() != null, 1f));
			play.Run(0.5f);
			Camera camera = Object.FindObjectOfType<GameController>().thirdpersonCamera;
			ThirdpersonCamera spectator = camera.GetComponent<ThirdpersonCamera>();

			// Holding Joy1 Start drops in one gamepad player within six seconds, and that alone
			// switches the spectator camera on.
			Input.SetJoystickNames("Pad 1", "Pad 2");
			Input.SetButton("Joy1 Start", true);
			Assert.True(play.RunUntil(() => GamepadPlayerController.ActivePlayerCount == 1, 6f));
			Input.SetButton("Joy1 Start", false);
			play.Run(0.1f);
			Assert.True(spectator.gameObject.activeSelf);

			// With one gamepad player, two Space taps both land on ThirdPerson.
			Tap(KeyCode.Space);
			Assert.Equal(ThirdpersonCamera.Mode.ThirdPerson, spectator.mode);
			Tap(KeyCode.Space);
			Assert.Equal(ThirdpersonCamera.Mode.ThirdPerson, spectator.mode);

			// Once a second player has dropped in, Space moves on to FreeFocused with the Player
			// layer drawn.
			Input.SetButton("Joy2 Start", true);
			Assert.True(play.RunUntil(() => GamepadPlayerController.ActivePlayerCount == 2, 6f));
			Tap(KeyCode.Space);
			Assert.Equal(ThirdpersonCamera.Mode.FreeFocused, spectator.mode);
			Assert.True(Shows(camera, "Player"));
			Assert.StartsWith("Camera: Focused Free", camera.gameObject.GetComponentsInChildren<ThirdPersonCameraUI>(true)[0].mainText.text);
			// The next tap is checked only to keep OnlyFPCamera hidden. After two seconds the
			// camera faces the head to within 5 degrees.
			Tap(KeyCode.Space);
			Assert.False(Shows(camera, "OnlyFPCamera"));
			play.Run(2f);
			Vector3 toHead = GameController.PlayerHead.position - camera.transform.position;
			Assert.True(Vector3.Angle(camera.transform.forward, toHead) < 5f);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TrialRoundOpensWithTheTrialsOwnCutscene()
	{
		using (Play play = new Play())
		{
			// Trial2 opens with its own intro text, and no cutscene lookup error is logged.
			StartTrialRound(play);
			Text emperorText = Object.FindObjectOfType<TutorialController>().text;
			Assert.Contains("Defeat an axeman and a maceman.", emperorText.text);
			Assert.DoesNotContain(Engine.LogLines, l => l.Contains("cutscene"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void CutscenesAreFoundByTrialNameInAnyCaseElseAGenericOneIsUsed()
	{
		using (Play play = new Play())
		{
			play.Load("CellScene JEM");
			play.Run(0.5f);
			CellController.StartCustomBattle();
			// A custom battle has no trial of its own, so it opens with the generic intro text and
			// logs nothing about cutscenes.
			Assert.True(play.RunUntil(() => Object.FindObjectOfType<TutorialController>() != null, 1f));
			play.Run(0.1f);
			Assert.Contains("Fight for the Emperor!", Object.FindObjectOfType<TutorialController>().text.text);
			Assert.DoesNotContain(Engine.LogLines, l => l.Contains("cutscene"));

			CutsceneDirectory directory = Object.FindObjectOfType<CutsceneDirectory>();
			Cutscene generic = directory.genericCutscenes[0].victoryCutscene;
			Cutscene trial2 = directory.campaignCutscenes.First(c => c.name == "Cutscene_Trial2").victoryCutscene;
			// The lookup ignores case, so TRIAL2 finds Cutscene_Trial2. A blank name gets the
			// generic victory cutscene without logging an error.
			Assert.Same(trial2, directory.GetVictoryCutscene("TRIAL2"));
			Assert.Same(generic, directory.GetVictoryCutscene(""));
			Assert.DoesNotContain(Engine.LogLines, l => l.Contains("cutscene"));

			// An unknown trial gets the generic intro and logs an error that names the trial.
			Assert.Same(directory.genericCutscenes[0].startCutscene, directory.GetIntroCutscene("Trial9"));
			Assert.Contains("Error: Could not find intro cutscene for Trial9", Engine.LogLines);

			// A campaign cutscene with no parts counts as not found, so the generic one is
			// returned and an error is logged for Trial2.
			trial2.parts = new CutscenePart[0];
			Assert.Same(generic, directory.GetVictoryCutscene("Trial2"));
			Assert.Contains("Error: Could not find victory cutscene for Trial2", Engine.LogLines);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void OculusPlatformIsNotSignedInWithoutSettings()
	{
		// With no platform settings there is no current party. InitializeInEditor throws about the
		// App ID first, and once an App ID is set it throws about standalone credentials instead.
		Assert.Null(Oculus.Platform.Parties.GetCurrent());

		Oculus.Platform.StandalonePlatform platform = new Oculus.Platform.StandalonePlatform();
		UnityException noAppId = Assert.Throws<UnityException>(() => platform.InitializeInEditor());
		Assert.Contains("App ID", noAppId.Message);
		Oculus.Platform.PlatformSettings.AppID = "1234";
		try
		{
			UnityException noToken = Assert.Throws<UnityException>(() => platform.InitializeInEditor());
			Assert.Contains("standalone credentials", noToken.Message);
		}
		finally
		{
			// Restored in finally so the App ID set here does not carry into later tests, even
			// when an assertion fails.
			Oculus.Platform.PlatformSettings.AppID = "";
		}
	}

	[Fact]
	public void CompletedTrialsTorchBurnsWithRisingFlamesAndAFlickeringLight()
	{
		using (Play play = new Play())
		{
			play.Load("Title");
			// Trial1 is marked completed before the cell scene loads, so its door's torch is lit.
			// Trial2's torch flame stays off and has no flame effects under it.
			MetagameController.RegisterTrialCompleted("Trial1");
			play.Load("CellScene JEM");
			play.Run(1f);
			TrialDoor[] doors = Object.FindObjectsOfType<TrialDoor>();
			GameObject lit = doors.First(d => d.trialName == "Trial1").trialCompleteTorch.flame;
			GameObject unlit = doors.First(d => d.trialName == "Trial2").trialCompleteTorch.flame;
			Assert.True(lit.activeInHierarchy);
			Assert.False(unlit.activeSelf);
			Assert.Empty(unlit.GetComponentsInChildren<FlameRiseEffect>(true));

			// Between 4 and 12 rising flames exist. The last one rises more than 0.3 units in 0.2
			// seconds and is destroyed within 0.6 seconds in total.
			FlameRiseEffect[] flames = lit.GetComponentsInChildren<FlameRiseEffect>();
			Assert.InRange(flames.Length, 4, 12);
			FlameRiseEffect newest = flames.Last();
			float height = newest.transform.position.y;
			play.Run(0.2f);
			Assert.True(newest.transform.position.y > height + 0.3f);
			play.Run(0.4f);
			Assert.True(newest == null);

			Light light = lit.GetComponent<Light>();
			// The light's intensity is sampled over 30 frames. It must vary by more than 0.2, with
			// a minimum between 0.9 and 1.8.
			float[] intensities = new float[30];
			for (int i = 0; i < intensities.Length; i++)
			{
				Engine.Step();
				intensities[i] = light.intensity;
			}
			Assert.True(light.enabled);
			Assert.True(intensities.Max() - intensities.Min() > 0.2f);
			Assert.InRange(intensities.Min(), 0.9f, 1.8f);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void BloodDropsSplashOnTheArenaSandAndVanish()
	{
		using (Play play = new Play())
		{
			StartTrialRound(play);
			BloodSprayableSurface sand = Object.FindObjectOfType<BloodSprayableSurface>();
			Assert.NotNull(sand);

			// Twelve drops are sprayed downward from 3 units up. The count shows all twelve, a
			// BloodDrop sound plays, and every drop is gone within two seconds without a
			// missing-surface warning.
			BloodController.SpawnBlood(new Vector3(0f, 3f, 5f), Vector3.down, 4f, 0.3f, 12, 1f, Vector3.zero);
			Assert.Equal(12, BloodController.BloodDropCount);
			Assert.True(play.RunUntil(() => Play.Sounded("BloodDrop"), 2f));
			Assert.True(play.RunUntil(() => BloodController.BloodDropCount == 0, 2f));
			Assert.DoesNotContain(Engine.LogLines, l => l.Contains("has no blood surface"));
			Assert.Empty(Engine.Exceptions);

			// With persistentBlood off, the reloaded arena has no sprayable sand, yet the drops
			// still clear within two seconds.
			Options.Instance.persistentBlood = false;
			StartTrialRound(play);
			Assert.Null(Object.FindObjectOfType<BloodSprayableSurface>());
			BloodController.SpawnBlood(new Vector3(0f, 3f, 5f), Vector3.down, 4f, 0.3f, 12, 1f, Vector3.zero);
			Assert.True(play.RunUntil(() => BloodController.BloodDropCount == 0, 2f));
			Assert.Empty(Engine.Exceptions);
		}
	}

	/// <summary>
	/// Builds an object at the given point with a body set to the given velocity and a sphere
	/// collider, and returns the collider for use as the other party in simulated triggers and
	/// collisions.
	/// </summary>
	static Collider Thrown(string name, Vector3 at, Vector3 velocity)
	{
		GameObject go = GameHost.Build.Object(name, null, at);
		GameHost.Build.Body(go, 1f).velocity = velocity;
		return GameHost.Build.Sphere(go, 0.2f);
	}

	[Fact]
	public void SeagullsStartledByAFastThrowFlyOffAndSettleBackButAWeaponKillsThem()
	{
		using (Play play = new Play())
		{
			StartTrialRound(play);
			Bird[] birds = Object.FindObjectOfType<Flock>().birds.ToArray();
			Vector3 perch = birds[0].transform.position;
			// The bird's second child collider is used as the zone that startles it.
			Collider zone = birds[0].GetComponentsInChildren<Collider>()[1];

			// A pebble at speed 2 leaves the bird resting. A rock at speed 10 makes it flock at
			// once and call out.
			Physics.SimulateTrigger(zone, Thrown("Pebble", perch, Vector3.right * 2f));
			play.Run(0.5f);
			Assert.Equal(BirdState.Resting, birds[0].currentstate);

			Physics.SimulateTrigger(zone, Thrown("Rock", perch, Vector3.right * 10f));
			Assert.Equal(BirdState.Flocking, birds[0].currentstate);
			Assert.True(Play.Sounded("SeagullSpeak"));
			play.Run(2f);
			// Two seconds later the bird is more than 5 units from its perch. It settles within 25
			// seconds and is back within 0.1 units one second after that.
			Assert.True(Vector3.Distance(perch, birds[0].transform.position) > 5f, "bird at " + birds[0].transform.position + " v " + birds[0].flockingVelocity + " " + birds[0].currentstate);
			Assert.True(play.RunUntil(() => birds[0].currentstate == BirdState.Resting, 25f), "bird never settled: " + birds[0].currentstate);
			play.Run(1f);
			Assert.True(Vector3.Distance(perch, birds[0].transform.position) < 0.1f);

			// A sword hitting bird 1 at speed 12 disables the bird together with all its renderers
			// and colliders and plays a splat, while bird 2 stays enabled.
			Collider sword = Weapon(h => h.swordPrefab, birds[1].transform.position + Vector3.left);
			sword.attachedRigidbody.velocity = Vector3.right * 12f;
			Physics.SimulateCollision(birds[1].GetComponent<Collider>(), sword, Vector3.right * 12f, birds[1].transform.position);
			Engine.Step();
			Assert.False(birds[1].enabled);
			Assert.All(birds[1].GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
			Assert.All(birds[1].GetComponentsInChildren<Collider>(), c => Assert.False(c.enabled));
			Assert.True(Play.Sounded("SeagullSplat"));
			Assert.True(birds[2].enabled);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ASeagullFlyingHomeLeavesTheRestOfTheStartledFlockHeadingForTheSky()
	{
		using (Play play = new Play())
		{
			StartTrialRound(play);
			Bird[] birds = Object.FindObjectOfType<Flock>().birds.ToArray();
			Physics.SimulateTrigger(birds[0].GetComponentsInChildren<Collider>()[1], Thrown("Rock", birds[0].transform.position, Vector3.right * 10f));
			// Bird 0 is startled and left until it is heading back to its perch.
			Assert.True(play.RunUntil(() => birds[0].currentstate == BirdState.ReturningToPosition, 10f));

			Vector3 perch = birds[2].transform.position;
			// Startling bird 2 afterwards does not pull bird 0 out of its return, and two seconds
			// later bird 2 is more than 10 units above its perch.
			Physics.SimulateTrigger(birds[2].GetComponentsInChildren<Collider>()[1], Thrown("Rock", perch, Vector3.right * 10f));
			play.Run(2f);
			Assert.Equal(BirdState.ReturningToPosition, birds[0].currentstate);
			Assert.True(birds[2].transform.position.y > perch.y + 10f, "bird at " + birds[2].transform.position);
			Assert.Empty(Engine.Exceptions);
		}
	}

	static Collider Weapon(System.Func<PrefabHolder, WeaponBase> pick, Vector3 at)
	{
		// Spawns the prefab that pick chooses from the scene's PrefabHolder at the given point,
		// unrotated, and returns its collider.
		return Object.Instantiate(pick(Object.FindObjectOfType<PrefabHolder>()), at, Quaternion.identity).GetComponent<Collider>();
	}

	[Fact]
	public void CratesBreakUnderHardHitsAndBouldersYieldOnlyToHeavyWeapons()
	{
		using (Play play = new Play())
		{
			StartTrialRound(play);
			BreakableProp prop = Object.FindObjectOfType<BreakableProp>();
			Collider crate = prop.GetComponent<Collider>();
			Vector3 at = prop.transform.position;

			// A rock hitting the crate at speed 10 plays the break sound but leaves the crate
			// standing.
			Collider rock = Thrown("Rock", at + Vector3.back * 2f, Vector3.forward * 10f);
			Physics.SimulateCollision(crate, rock, Vector3.forward * 10f, at + Vector3.back);
			Engine.Step();
			Assert.True(prop != null);
			Assert.True(Play.Sounded("DoorBreak"));

			// Hits at 20 and 5 within the same frame destroy the crate. They leave a single broken
			// crate in its place, with at least one piece moving faster than 0.1.
			Physics.SimulateCollision(crate, rock, Vector3.forward * 20f, at + Vector3.back);
			Physics.SimulateCollision(crate, rock, Vector3.forward * 5f, at + Vector3.back);
			Engine.Step();
			Assert.True(prop == null);
			GameObject broken = Assert.Single(Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == "BrokenCrate(Clone)"));
			Assert.Equal(at, broken.transform.position);
			Assert.Contains(broken.GetComponentsInChildren<Rigidbody>(), r => r.velocity.magnitude > 0.1f);

			Rigidbody boulder = Object.Instantiate(Object.FindObjectOfType<PrefabHolder>().boulderPrefab, new Vector3(-5f, 2f, 5f), Quaternion.identity).GetComponent<Rigidbody>();
			Collider sword = Weapon(h => h.swordPrefab, new Vector3(-7f, 2f, 5f));
			// A sword at speed 30 leaves the boulder still. An armor breaker at 15 pushes it more
			// than 1 along x with no impact sound, and only the hit at 40 plays RockImpact.
			Physics.SimulateCollision(boulder.GetComponent<Collider>(), sword, Vector3.right * 30f, new Vector3(-6f, 2f, 5f));
			Engine.Step();
			Assert.Equal(Vector3.zero, boulder.velocity);

			Collider armorBreaker = Weapon(h => h.armorBreakerPrefab, new Vector3(-7f, 2f, 5f));
			Physics.SimulateCollision(boulder.GetComponent<Collider>(), armorBreaker, Vector3.right * 15f, new Vector3(-6f, 2f, 5f));
			Engine.Step();
			Assert.True(boulder.velocity.x > 1f);
			Assert.False(Play.Sounded("RockImpact"));
			Physics.SimulateCollision(boulder.GetComponent<Collider>(), armorBreaker, Vector3.right * 40f, new Vector3(-6f, 2f, 5f));
			Engine.Step();
			Assert.True(Play.Sounded("RockImpact"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void SpringboardFiresOnceFromItsPadThenResetsAndTheDeathPitsFloorKillsAFighter()
	{
		using (Play play = new Play())
		{
			play.Load("Title");
			GameController.currentLevelSetup = MetagameController.GetTrial("Trial2");
			play.Load(MetagameController.DEATH_PIT);
			play.Run(0.1f);
			SpringBoard spring = Object.FindObjectOfType<SpringBoard>();
			Collider pad = spring.triggerCollider;
			Vector3 top = pad.transform.position;

			// The crate first strikes one of the spring's colliders other than the pad, then hits
			// the pad. While its body is kinematic the hit leaves the joint target at zero.
			Collider crate = Thrown("Crate", top + Vector3.up, Vector3.down * 3f);
			Physics.SimulateCollision(spring.GetComponentsInChildren<Collider>().First(c => c != pad), crate, Vector3.down * 3f, top + Vector3.down * 0.5f);
			crate.attachedRigidbody.isKinematic = true;
			Physics.SimulateCollision(pad, crate, Vector3.down * 3f, top);
			Engine.Step();
			Assert.Equal(Vector3.zero, spring.joint.targetPosition);

			// Once the crate is no longer kinematic, the same pad hit fires the spring and sets
			// the joint target to (0, 0, -10).
			crate.attachedRigidbody.isKinematic = false;
			Physics.SimulateCollision(pad, crate, Vector3.down * 3f, top);
			Engine.Step();
			Assert.Equal(new Vector3(0f, 0f, -10f), spring.joint.targetPosition);

			// A sword fighter spawned 6 units ahead has its first severable limb hit the pad, and
			// the pad stuns the fighter.
			Enemy fighter = GameController.instance.GetComponent<EnemySpawner>().SpawnEnemy(new EnemySetupInfo { rightHandWeapon = EnemyWeaponType.Sword, leftHandWeapon = EnemyWeaponType.None, difficulty = 1 }, top + Vector3.forward * 6f, Quaternion.identity, null);
			play.Run(0.5f);
			Collider foot = fighter.GetComponentsInChildren<SeverableLimb>().First().GetComponent<Collider>();
			Physics.SimulateCollision(pad, foot, Vector3.down * 3f, top);
			Engine.Step();
			Assert.True(fighter.IsStunned);

			// Two seconds later the spring has begun to reset. Within another 1.2 seconds its
			// target is back at zero, and the crate can fire it again.
			play.Run(2f);
			Assert.NotEqual(new Vector3(0f, 0f, -10f), spring.joint.targetPosition);
			Assert.True(play.RunUntil(() => spring.joint.targetPosition == Vector3.zero, 1.2f));
			Physics.SimulateCollision(pad, crate, Vector3.down * 3f, top);
			Engine.Step();
			Assert.Equal(new Vector3(0f, 0f, -10f), spring.joint.targetPosition);

			Collider pitFloor = Object.FindObjectOfType<OutOfBoundsGladiatorKiller>().GetComponent<Collider>();
			// After three more seconds, the fighter's limb striking the pit floor kills the
			// fighter.
			play.Run(3f);
			Physics.SimulateCollision(pitFloor, foot, Vector3.down * 10f, foot.transform.position);
			Engine.Step();
			Assert.True(fighter.dead);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void ChainedWeaponsLinksTinkleAsTheyMove()
	{
		using (Play play = new Play())
		{
			play.Load("Title");
			GameController.currentLevelSetup = MetagameController.GetTrial("Trial2");
			// The first player weapon is swapped for a morning star before TestVR loads, so the
			// round is equipped with one.
			GameController.currentLevelSetup.playerWeapons[0] = PlayerInventoryItem.MorningStar;
			play.Load("TestVR");
			play.Run(0.1f);
			WeaponBase morningstar = Object.FindObjectsOfType<WeaponBase>().First(w => w.type == WeaponType.Morningstar);
			Assert.NotNull(morningstar.GetComponentInChildren<ChainLinkSoundPlayer>());
			// A morning star left resting for half a second makes no chain sound. Moving it 4
			// units to the right makes one within 0.1 seconds.
			play.Run(0.5f);
			Assert.False(Play.Sounded("ChainTingle"));

			morningstar.transform.position += Vector3.right * 4f;
			play.Run(0.1f);
			Assert.True(Play.Sounded("ChainTingle"));
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void FlailLinksLieBetweenGripAndHeadAndFollowTheSwungHead()
	{
		using (Play play = new Play())
		{
			play.Load("Title");
			GameController.currentLevelSetup = MetagameController.GetTrial("Trial2");
			GameController.currentLevelSetup.playerWeapons[0] = PlayerInventoryItem.MorningStar;
			// A giant flail is added alongside the morning star so both chained weapons go through
			// the same check.
			GameController.currentLevelSetup.playerWeapons.Add(PlayerInventoryItem.GiantFlail);
			play.Load("TestVR");
			play.Run(0.1f);
			foreach (WeaponType type in new[] { WeaponType.Morningstar, WeaponType.GiantFlail })
			{
				WeaponBase flail = Object.FindObjectsOfType<WeaponBase>().First(w => w.type == type);
				Transform head = flail.addForceToRigidbodyIfWieldedByEnemy.transform;
				Transform[] links = flail.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("ChainLink")).ToArray();
				// The physics engine's part: the swung head swings out to the side on its chain.
				head.position += flail.transform.right * 3f;
				play.Run(0.05f);
				// Positions are taken in the flail's own space. Every chain link must lie between
				// the grip at zero and the moved head in both x and z, and the fourth link must be
				// more than 0.5 out along x.
				Vector3 end = flail.transform.InverseTransformPoint(head.position);
				foreach (Transform link in links)
				{
					Vector3 at = flail.transform.InverseTransformPoint(link.position);
					Assert.InRange(at.z, 0f, end.z);
					Assert.InRange(at.x, 0f, end.x);
				}
				Assert.True(flail.transform.InverseTransformPoint(links[3].position).x > 0.5f);
			}
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void LeftoversDespawnInAPuffOnlyWhenFarFromThePlayer()
	{
		using (Play play = new Play())
		{
			StartTrialRound(play);
			// Both leftovers get a one-second despawn delay, one placed 5 units and the other 40
			// units ahead of the head.
			GameObject near = Thrown("NearBolt", GameController.PlayerHead.position + Vector3.forward * 5f, Vector3.zero).gameObject;
			GameObject far = Thrown("FarBolt", GameController.PlayerHead.position + Vector3.forward * 40f, Vector3.zero).gameObject;
			near.AddComponent<DespawnTracker>().despawnDelay = 1f;
			far.AddComponent<DespawnTracker>().despawnDelay = 1f;
			play.Run(0.9f);
			// The far one still exists at 0.9 seconds and is gone by 1.1 seconds with a puff
			// sound. The near one is still there after more than four seconds.
			Assert.True(far != null);
			play.Run(0.2f);
			Assert.True(far == null);
			Assert.True(Play.Sounded("WeaponDisappearPuff"));
			play.Run(3f);
			Assert.True(near != null);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void CellCameraSwitchesOnFollowsTheHeadAndZHidesItsOverlay()
	{
		using (Play play = new Play())
		{
			play.Load("CellScene JEM");
			CellCamera follow = Object.FindObjectOfType<CellCamera>();
			Camera camera = follow.GetComponent<Camera>();
			// The cell camera is still off at 0.2 seconds and on by 0.4. Two seconds later it sits
			// within 0.5 units of the player's head.
			play.Run(0.2f);
			Assert.False(camera.enabled);
			play.Run(0.2f);
			Assert.True(camera.enabled);
			Assert.True(follow.enabled);
			play.Run(2f);
			Assert.True(Vector3.Distance(follow.transform.position, follow.playerHead.position) < 0.5f);

			// Z hides the overlay canvas, and a second Z shows it again.
			Tap(KeyCode.Z);
			Assert.False(follow.hackHideCanvas.gameObject.activeSelf);
			Tap(KeyCode.Z);
			Assert.True(follow.hackHideCanvas.gameObject.activeSelf);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void DebugFlyCameraMovesWithKeysPushesWhatIsUnderTheCursorAndFires()
	{
		using (Play play = new Play())
		{
			play.Load("CellScene JEM");
			play.Run(0.5f);
			SimpleCameraMoveAndPush fly = Object.FindObjectOfType<CellCamera>().GetComponent<SimpleCameraMoveAndPush>();
			Assert.False(fly.enabled);
			// What CellCamera.EnableCamera does in the editor:
			fly.GetComponent<CellCamera>().enabled = false;
			fly.enabled = true;
			Rigidbody lever = Object.FindObjectOfType<CellController>().startFightSwitch.GetComponent<Rigidbody>();
			Transform camera = fly.transform;
			// The fly camera is placed 20 units behind the lever's sphere, facing +z toward it.
			camera.position = lever.GetComponentInChildren<SphereCollider>().bounds.center + Vector3.back * 20f;
			camera.rotation = Quaternion.identity;
			float start = camera.position.z;

			Hold(KeyCode.W, 1f);
			// One second of W moves it between 5.8 and 6.2 units forward.
			Assert.InRange(camera.position.z - start, 5.8f, 6.2f);

			// Holding the left button for half a second with the cursor at the screen centre
			// pushes the lever to a z velocity between 10 and 15.
			Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
			Input.SetMouseButton(0, true);
			play.Run(0.5f);
			Input.SetMouseButton(0, false);
			Engine.Step();
			Assert.InRange(lever.velocity.z, 10f, 15f);
			lever.velocity = Vector3.zero;
			// A right-button tap sets the lever's z velocity to 5.
			Tap(KeyCode.Mouse1);
			Assert.Equal(5f, lever.velocity.z, 3);

			// Space fires a DebugRock that starts 5 units ahead of the camera and moves at 30
			// along z.
			Tap(KeyCode.Space);
			Rigidbody fired = Object.FindObjectsOfType<Rigidbody>().Single(r => r.name == "DebugRock(Clone)");
			Assert.Equal(30f, fired.velocity.z, 3);
			Assert.Equal(camera.position.z + 5f, fired.transform.position.z, 3);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void DebugFlyCameraHighlightsTheGrabbableUnderTheCursorAndHidesTheLightOffIt()
	{
		using (Play play = new Play())
		{
			play.Load("CellScene JEM");
			play.Run(0.5f);
			SimpleCameraMoveAndPush fly = Object.FindObjectOfType<CellCamera>().GetComponent<SimpleCameraMoveAndPush>();
			Light light = fly.highlighter.highlightLight;
			Assert.False(light.gameObject.activeInHierarchy);
			// What CellCamera.EnableCamera does in the editor:
			fly.GetComponent<CellCamera>().enabled = false;
			fly.enabled = true;
			Transform lever = Object.FindObjectOfType<CellController>().startFightSwitch.transform;
			// The cursor is read through the main camera, the headset's eye: its tracking faces the lever.
			Transform eye = Camera.main.transform;
			// The eye is placed 20 units behind the lever and faces it. With the cursor at the
			// centre, the highlighter moves onto the lever within 0.2 seconds and its light turns
			// on, aimed at the lever.
			eye.position = lever.GetComponentInChildren<SphereCollider>().bounds.center + Vector3.back * 20f;
			eye.rotation = Quaternion.identity;
			Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
			play.Run(0.2f);
			Assert.True(light.gameObject.activeInHierarchy);
			Assert.Equal(lever.position, fly.highlighter.transform.position);
			Assert.True(Vector3.Dot(light.transform.forward, (lever.position - light.transform.position).normalized) > 0.99f);

			// Turning the eye round by 180 degrees takes the lever out from under the cursor, and
			// the highlighter and its light are hidden.
			eye.rotation = Quaternion.Euler(0f, 180f, 0f);
			play.Run(0.2f);
			Assert.False(fly.highlighter.gameObject.activeSelf);
			Assert.False(light.gameObject.activeInHierarchy);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void LowriderShowcaseMountsTheRiderCyclesSpotlightsAndAnswersItsKeys()
	{
		using (Play play = new Play())
		{
			play.Load("Lowrider");
			LowriderScene show = Object.FindObjectOfType<LowriderScene>();
			play.Run(0.1f);

			// At start the rider and the crab point to each other, and the first spotlight is on.
			// After half a second only the second spotlight is lit.
			Assert.Same(show.crab, show.rider.MountedToCrab);
			Assert.Same(show.rider, show.crab.jockey);
			Assert.True(show.spotlights[0].enabled);
			play.Run(0.5f);
			Assert.Equal(new[] { false, true, false }, show.spotlights.Select(l => l.enabled).ToArray());

			CharacterMaintainHeight bounce = show.rapper.pelvis.GetComponent<CharacterMaintainHeight>();
			// Across 20 frames the rapper's bonus height stays between 1.5 and 2.5 and varies by
			// more than 0.2.
			float[] heights = new float[20];
			for (int i = 0; i < heights.Length; i++)
			{
				Engine.Step();
				heights[i] = bounce.bonusHeight;
			}
			Assert.InRange(heights.Min(), 1.5f, 2.5f);
			Assert.InRange(heights.Max(), 1.5f, 2.5f);
			Assert.True(heights.Max() - heights.Min() > 0.2f);

			bool bouncing = show.crab.bouncing;
			// Space flips the crab's bouncing. F1 switches between half speed and normal speed,
			// and F6 loads TitleHack 1 with its title controller.
			Tap(KeyCode.Space);
			Assert.NotEqual(bouncing, show.crab.bouncing);
			Tap(KeyCode.F1);
			Assert.Equal(0.5f, Time.timeScale);
			Tap(KeyCode.F1);
			Assert.Equal(1f, Time.timeScale);
			Tap(KeyCode.F6);
			Assert.Equal("TitleHack 1", Play.Scene);
			Assert.NotNull(Object.FindObjectOfType<TitleScreenController>());
			Assert.Empty(Engine.Exceptions);
		}
	}
}

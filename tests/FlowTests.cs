/*
 * Drives scenes through the Play harness in game time and checks three things: the title screen's
 * animations, the switch from the title to the cell, and that each listed scene loads cleanly.
 * Every test disposes its Play and ends by requiring Engine.Exceptions to be empty.
 */
using UnityEngine;
using Xunit;

public class FlowTests
{
	[Fact]
	public void TitleSweepsTheSpotlightThenLoadsTheCell()
	{
		using (Play play = new Play())
		{
			play.Load("Title");
			Transform spotlight = Object.FindObjectOfType<TitleScreenController>().spotlight;
			// Read before any time runs, so a greater x after 1.5 seconds proves the spotlight
			// moved rightward.
			float start = spotlight.position.x;
			play.Run(1.5f);
			Assert.True(spotlight.position.x > start);
			Assert.Equal("Title", Play.Scene);

			Assert.True(play.RunUntil(() => Play.Scene == "CellScene JEM", 3f));
			Assert.NotNull(Object.FindObjectOfType<CellController>());
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Fact]
	public void TitleDripsBloodDropsThatGrowPauseAndFall()
	{
		using (Play play = new Play())
		{
			play.Load("Title");
			Assert.True(play.RunUntil(() => Object.FindObjectOfType<BloodDropTitle>() != null, 1f));
			BloodDropTitle drop = Object.FindObjectOfType<BloodDropTitle>();
			float top = drop.transform.position.y;
			play.Run(0.2f);
			Assert.True(drop.transform.localScale.x > drop.startSize);
			// The drop is still at its first height after 0.2 seconds, so it grows in place before
			// it falls.
			Assert.Equal(top, drop.transform.position.y);

			play.Run(0.5f);
			Assert.Equal(drop.growToSize, drop.transform.localScale.x, 1);
			Assert.True(drop.transform.position.y < top - 0.5f);
			Assert.Equal("Title", Play.Scene);
			Assert.Empty(Engine.Exceptions);
		}
	}

	[Theory]
	[InlineData("Title")]
	[InlineData("CellScene JEM")]
	[InlineData("CellScene_PartyModeLobby")]
	[InlineData("TestVR")]
	[InlineData("TestVR_Night")]
	[InlineData("TestVR Enviro 02")]
	[InlineData("Test DeathPit")]
	[InlineData("Lowrider")]
	public void EverySceneLoadsAndRunsWithoutAnErrorLine(string scene)
	{
		using (Play play = new Play())
		{
			// Options are saved and the game restarted before each scene, so every case loads
			// after a fresh restart.
			FileIO.SaveOptions();
			play.Restart();
			play.Load(scene);
			play.Run(1f);
			Assert.Equal(scene, Play.Scene);
			Assert.DoesNotContain(Engine.LogLines, l => l.StartsWith("Error"));
			Assert.Empty(Engine.Exceptions);
		}
	}
}

using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SavingTests : System.IDisposable
{
	readonly string folder = Path.Combine(Path.GetTempPath(), "saving-" + System.Guid.NewGuid().ToString("N"));

	public SavingTests()
	{
		Engine.Reset(folder);
		ForgetLoadedOptions();
	}

	public void Dispose()
	{
		ForgetLoadedOptions();
		if (Directory.Exists(folder))
			Directory.Delete(folder, true);
	}

	static void ForgetLoadedOptions()
	{
		typeof(Options).GetField("options", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	[Fact]
	public void OptionsSavedAreReadBackByAFreshLoad()
	{
		Options.Instance.pinataMode = true;
		Options.Instance.difficulty = GameDifficulty.Nightmare;
		Options.Instance.ShittyOptions.arena = Arena.DeathPit;
		Options.Instance.playerPresets[1].gravity = 0.9f;
		FileIO.SaveOptions();

		ForgetLoadedOptions();

		Assert.True(Options.Instance.pinataMode);
		Assert.Equal(GameDifficulty.Nightmare, Options.Instance.difficulty);
		Assert.Equal(Arena.DeathPit, Options.Instance.ShittyOptions.arena);
		Assert.Equal(0.9f, Options.Instance.playerPresets[1].gravity);
	}

	[Fact]
	public void MissingOptionsFileGivesDefaults()
	{
		Assert.False(Options.Instance.pinataMode);
		Assert.False(Options.Instance.strictChaperone);
		Assert.True(Options.Instance.armorShatters);
		Assert.Equal(3, Options.Instance.playerPresets.Count);
	}

	[Fact]
	public void BrokenOptionsFileGivesDefaultsAndAnErrorLine()
	{
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "Options.xml"), "<Options><pinataMode>tru");

		Assert.False(Options.Instance.pinataMode);
		Assert.Equal(3, Options.Instance.playerPresets.Count);
		Assert.Contains(Engine.LogLines, l => l.Contains("options loading failed!"));
	}

	[Fact]
	public void ProgressSavedIsReadBack()
	{
		Assert.Null(FileIO.LoadProgress());
		PlayerProgress progress = new PlayerProgress();
		progress.completedTrials.Add("Trial1");
		progress.defeatedChampions.Add(ChampionType.Berserker);
		progress.endlessTopScore = 17;
		FileIO.SaveProgress(progress);

		PlayerProgress loaded = FileIO.LoadProgress();

		Assert.True(loaded.HaveCompletedTrial("TRIAL1"));
		Assert.False(loaded.HaveCompletedTrial("Trial2"));
		Assert.Equal(new[] { ChampionType.Berserker }, loaded.defeatedChampions.ToArray());
		Assert.Equal(2, loaded.RankInt);
		Assert.Equal(17, loaded.endlessTopScore);
	}
}

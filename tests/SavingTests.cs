/*
 * Checks that Options.Instance falls back to its defaults when the options file is missing or
 * malformed, and that a malformed file writes an error line to the log. Each test gets its own
 * temporary folder through Engine.Reset, and the cached options are cleared when the test starts
 * and when it is disposed. Parallel test runs are turned off for the whole assembly because Engine
 * and Options hold static state that these tests share.
 */
using System.IO;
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
		// Sets the private static options field to null, so the next Options.Instance read cannot
		// reuse options loaded under another test's folder.
		typeof(Options).GetField("options", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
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
		// The XML is cut off mid-element, so parsing fails and only the defaults can remain.
		File.WriteAllText(Path.Combine(folder, "Options.xml"), "<Options><pinataMode>tru");

		Assert.False(Options.Instance.pinataMode);
		Assert.Equal(3, Options.Instance.playerPresets.Count);
		Assert.Contains(Engine.LogLines, l => l.Contains("options loading failed!"));
	}
}

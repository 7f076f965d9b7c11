/*
 * Tests three parts of the dynamic music code: how a numeric threat value maps to a
 * ThreatLevelType, that ConfigSet.Cleanup empties the shared registry without replacing it, and
 * that the day-time and play-arbiter test runners keep one test object while printing the world
 * clock. The last test sends Console.Out to a StringWriter and restores it in finally.
 */
using System;
using System.IO;
using System.Reflection;
using DynamicMusic;
using DynamicMusic.ObjectModel;
using DynamicMusic.Tests;
using MusicUtils.Enums;
using Xunit;

public class DynamicMusicTests
{
	/// <summary>
	/// Each boundary value is the lowest in its band. 0.2499 is still Exploration while 0.25 is
	/// already Suspense, so a comparison that puts a threshold in the lower band fails.
	/// </summary>
	[Theory]
	[InlineData(0.2499f, ThreatLevelType.Exploration)]
	[InlineData(0.25f, ThreatLevelType.Suspense)]
	[InlineData(0.5f, ThreatLevelType.CombatReady)]
	[InlineData(0.75f, ThreatLevelType.Combat)]
	public void EachThresholdBelongsToTheHigherLevel(float _numeric, ThreatLevelType _expected)
	{
		ThreatLevel level = new ThreatLevel { Numeric = _numeric };
		Assert.Equal(_expected, level.Category);
	}

	[Fact]
	public void CleanupEmptiesTheRegistryAndKeepsIt()
	{
		var registry = ConfigSet.AllConfigSets;
		registry[1] = new ConfigSet();
		ConfigSet.Cleanup();
		Assert.Same(registry, ConfigSet.AllConfigSets);
		Assert.Empty(registry);
	}

	[Fact]
	public void TestRunnersKeepOneObjectAndLogItsStateAsWorldTimeMoves()
	{
		TestScene.Reset();
		GameManager gameManager = Scene.CreateGameManager();
		gameManager.SetWorld(new World { worldTime = 1000 });
		StringWriter output = new StringWriter();
		TextWriter old = Console.Out;
		Console.SetOut(output);
		try
		{
			DayTimeTrackerTest.RunTest();
			DayTimeTracker first = DayTimeTrackerTest.testObject;
			// One full day of 24000 ticks plus 5000 is expected to print as day 2, hour 5.
			// Likewise the first run at 1000 prints day 1, hour 1, and 3 * 24000 + 13000 prints
			// day 4, hour 13.
			gameManager.World.worldTime = 24000 + 5000;
			DayTimeTrackerTest.RunTest();
			Assert.Same(first, DayTimeTrackerTest.testObject);

			MusicPlayArbiterTest.RunTest();
			// The lookup uses BindingFlags.NonPublic, so testObject must be a non-public static
			// field. Its value is compared before and after the second run.
			FieldInfo field = typeof(MusicPlayArbiterTest).GetField("testObject", BindingFlags.NonPublic | BindingFlags.Static);
			object arbiter = field.GetValue(null);
			gameManager.World.worldTime = 3 * 24000 + 13000;
			MusicPlayArbiterTest.RunTest();
			Assert.Same(arbiter, field.GetValue(null));
		}
		finally
		{
			Console.SetOut(old);
		}
		string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
		Assert.Contains("day 1, hour 1", lines[0]);
		Assert.Contains("day 2, hour 5", lines[1]);
		Assert.Contains("day 4, hour 13", lines[3]);
	}
}

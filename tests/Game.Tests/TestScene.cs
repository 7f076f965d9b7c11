using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Helpers that every scene test shares: a fresh scene, and frames run for a while of game time.</summary>
public static class TestScene
{
	/// <summary>A fresh scene and freshly loaded rules, as in a new run of the program.</summary>
	public static void Reset()
	{
		EngineLoop.ResetScene();
		WorldStaticData.Cleanup();
		GameStats.Set(EnumGameStats.ShowWindow, null);
		GameStats.Set(EnumGameStats.EnemyCount, 0);
	}

	public static void RunFor(float _seconds)
	{
		float end = Time.time + _seconds;
		while (Time.time < end)
		{
			EngineLoop.RunFrame();
		}
	}
}

using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Helpers that every scene test shares: a fresh scene, and frames run for a while of game time.</summary>
public static class TestScene
{
	public static void Reset()
	{
		EngineLoop.ResetScene();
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

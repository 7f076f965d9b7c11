using System;
using System.Collections.Generic;
using System.Xml.Linq;
using LibNoise;
using WorldGenerationEngine;
using WorldGenerationEngine.Input;

/// <summary>Small worlds for the generation tests, made from given height and biome maps.</summary>
public static class TestWorld
{
	/// <summary>
	/// The mixer's rules with generators that read the given maps (heights in world units, biome
	/// ids), run through GenerationManager's socket pass, and with towns and wilderness as asked.
	/// </summary>
	public static GenerationManager Generate(int _size, Func<int, int, float> _height, Func<int, int, byte> _biome, int _waterLevel, bool _towns = false)
	{
		UnityEngine.EngineLoop.ResetScene();
		GameManager.IsDedicatedServer = true;
		WorldStaticData.Reset("rwgmixer");
		float[,] heights = new float[_size, _size];
		float[,] biomes = new float[_size, _size];
		for (int x = 0; x < _size; x++)
		{
			for (int y = 0; y < _size; y++)
			{
				heights[x, y] = _height(x, y) / 255f;
				biomes[x, y] = _biome(x, y);
			}
		}
		StampManager.AllStamps = new Dictionary<string, StampManager.StampData>
		{
			{ "heights", new StampManager.StampData(heights) },
			{ "biomes", new StampManager.StampData(biomes) }
		};
		WorldGenerationRules rules = WorldGenerationRules.Instance;
		rules.TerrainGenerators["vanilla"] = new TGMCustom(XElement.Parse("<terrain water_level='" + _waterLevel + "'><stamp_input StampNames='heights'/></terrain>"));
		rules.BiomeGenerators["vanilla"] = new TGMCustom(XElement.Parse("<biome><stamp_input StampNames='biomes'/></biome>"));
		rules.RulesetName = "vanillaSmall";
		GenerationManager manager = new GenerationManager();
		GenerationRules.Instance = new GenerationRules("test", _size);
		GenerationRules.Instance.GenerateHubs = _towns;
		GenerationRules.Instance.GenerateWilderness = _towns;
		foreach (TGMCustom g in new[] { rules.CurrentTerrainGenerator, rules.CurrentBiomeGenerator })
		{
			g.WorldSize = _size;
			g.SetSeed(GenerationRules.Instance.Seed);
		}
		manager.GenerateWorld(null);
		return manager;
	}

	/// <summary>A grid of sockets read from the maps at once, with no generation pass.</summary>
	public static void Grid(int _size, Func<int, int, float> _height, Func<int, int, byte> _biome)
	{
		GenerationRules.Instance = new GenerationRules("grid", _size);
		GenerationRules.Instance.HeightData = new float[_size, _size];
		GenerationRules.Instance.BiomeData = new byte[_size, _size];
		for (int x = 0; x < _size; x++)
		{
			for (int y = 0; y < _size; y++)
			{
				GenerationRules.Instance.HeightData[x, y] = _height(x, y);
				GenerationRules.Instance.BiomeData[x, y] = _biome(x, y);
			}
		}
		for (int i = 0; i < _size / 8; i++)
		{
			for (int j = 0; j < _size / 8; j++)
			{
				GenerationRules.Instance.Sockets[i, j] = new Socket(i, j, false);
			}
		}
		GenerationManager.SNOW = 1;
		GenerationManager.PINE_FOREST = 3;
		GenerationManager.DESERT = 5;
		GenerationManager.WASTELAND = 8;
		GenerationManager.BURNT_FOREST = 9;
	}
}

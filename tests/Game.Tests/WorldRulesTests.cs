/*
 * Checks the inputs to world generation. These are the rules loaded from the rwgmixer file, the
 * seeded picks among cell, hub, wilderness and prefab spawn rules, and the noise modules that turn
 * stamps and other modules into height and biome values. Module tests feed Field, a module built
 * from a lambda, so each expected value can be worked out by hand. Stamp tests first replace
 * StampManager.AllStamps with tiny arrays. Tests that need loaded rules call WorldStaticData.Reset
 * or Cleanup first, because the rules sit in static instances shared across tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LibNoise;
using UnityEngine;
using WorldGenerationEngine.Input;
using Xunit;

public class WorldRulesTests
{
	/// <summary>A module whose value is a function of x and z.</summary>
	private class Field : IModule
	{
		private readonly Func<double, double, double> f;

		public Field(Func<double, double, double> _f)
		{
			f = _f;
		}

		/// <summary>
		/// The y coordinate is dropped, so only x and z reach the function.
		/// </summary>
		public double GetValue(double x, double y, double z) => f(x, z);
	}

	private static TGMCustom generator(Dictionary<string, TGMCustom> _generators, int _seed)
	{
		// Loads the stamps, sizes and seeds the vanilla generator, and runs its stamp cache
		// coroutine to completion before returning.
		StampManager.LoadStamps();
		TGMCustom g = _generators["vanilla"];
		g.WorldSize = 2048;
		g.SetSeed(_seed);
		ThreadManager.RunCoroutineSync(g.InitializeStampCache());
		return g;
	}

	[Fact]
	public void RulesLoadFromTheMixerAndAMissingFileIsNamed()
	{
		// Cleanup drops the loaded rules, and Instance is then expected to load them again from
		// the mixer file.
		WorldStaticData.Cleanup();
		WorldGenerationRules rules = WorldGenerationRules.Instance;
		// The keys must come back in exactly this order.
		Assert.Equal(new[] { "vanillaSmall", "vanillaMedium", "vanillaLarge" }, rules.Rulesets.Keys);
		Assert.Equal("+FF[XY]", rules.HubRules["city"].StreetGenData.Rules["X"]);
		Assert.Equal("town", rules.HubRules["town"].TownshipType);
		Assert.True(rules.PrefabSpawnRules["wilderness_pois"].prefabs[1].FilteredList);
		Assert.Equal(30, rules.TerrainGenerators["vanilla"].WaterLevel);

		InvalidDataException e = Assert.Throws<InvalidDataException>(() => WorldStaticData.Reset("no_such_rules"));
		// The exception message must name the missing file.
		Assert.Contains("no_such_rules.xml", e.Message);
	}

	[Fact]
	public void SeededPicksRepeatFollowTheWeightsAndAreNullWhereTheyGiveNothing()
	{
		WorldStaticData.Reset("rwgmixer");
		WorldGenerationRules rules = WorldGenerationRules.Instance;
		Ruleset large = rules.Rulesets["vanillaLarge"];
		// Same seed, different positions, different cell rules, so the position takes part in the
		// pick.
		Assert.Equal("rural", large.GetRandomCellRule(new Vector2i(3, 3), 99).Name);
		Assert.Equal("plains", large.GetRandomCellRule(new Vector2i(5, 3), 99).Name);
		Ruleset small = rules.Rulesets["vanillaSmall"];
		// Asking again for the same twenty positions must repeat every pick, and the small
		// ruleset's picks cover only plains and rural.
		List<string> picks = Enumerable.Range(0, 20).Select(i => small.GetRandomCellRule(new Vector2i(i, 2), 7).Name).ToList();
		Assert.Equal(picks, Enumerable.Range(0, 20).Select(i => small.GetRandomCellRule(new Vector2i(i, 2), 7).Name));
		Assert.Equal(new[] { "plains", "rural" }, picks.Distinct().OrderBy(n => n));
		// third is added to the shared cell rules so that the new ruleset can resolve the name.
		rules.CellRules["third"] = new CellRule { Name = "third" };
		// Three equally weighted rules over 300 positions give about 100 picks each; the range 80
		// to 120 leaves room for chance.
		Ruleset even = new Ruleset { CellRules = new[] { "plains", "rural", "third" }.ToDictionary(n => n, n => new FilterData()) };
		Dictionary<string, int> counts = Enumerable.Range(0, 300).GroupBy(i => even.GetRandomCellRule(new Vector2i(i, 0), 7).Name).ToDictionary(g => g.Key, g => g.Count());
		Assert.All(counts.Values, c => Assert.InRange(c, 80, 120));

		CellRule plains = rules.CellRules["plains"];
		Assert.Equal(plains.GetRandomHubRule(new Vector2(10, 20), 5).Name, plains.GetRandomHubRule(new Vector2(10, 20), 5).Name);
		// A new CellRule yields wilderness while that is the only wilderness rule. Once other is
		// added, the same call is expected to return null.
		Assert.Equal("wilderness", new CellRule().GetRandomWildernessRule(Vector2.zero, 1).Name);
		rules.WildernessRules["other"] = new WildernessRule { Name = "other" };
		Assert.Null(new CellRule().GetRandomWildernessRule(Vector2.zero, 1));
		// A weight of 0 gives null rather than a fallback pick, and so does a probability of 0
		// below.
		Assert.Null(new CellRule { HubRules = new Dictionary<string, float> { { "city", 0f } } }.GetRandomHubRule(Vector2.zero, 1));

		Assert.Equal("town_lots", rules.HubRules["city"].GetRandomPrefabSpawnRule(new Vector2(3, 4), 1).Name);
		Assert.Equal("wilderness_pois", rules.WildernessRules["wilderness"].GetRandomPrefabSpawnRule(new Vector2(3, 4), 1).Name);
		Assert.Null(new WildernessRule { PrefabSpawnRules = new Dictionary<string, FilterData> { { "farms", new FilterData { Probability = 0f } } } }.GetRandomPrefabSpawnRule(Vector2.zero, 1));
	}

	[Fact]
	public void TerrainVariesOverTheMapAndRepeatsForTheSameSeed()
	{
		WorldStaticData.Reset("rwgmixer");
		TGMCustom terrain = generator(WorldGenerationRules.Instance.TerrainGenerators, 1);
		List<float> heights = new List<float>();
		// Samples a 16 by 16 lattice every 128 units, starting 16 units in.
		for (int x = 16; x < 2048; x += 128)
		{
			for (int y = 16; y < 2048; y += 128)
			{
				heights.Add(terrain.GetValue(x, y));
			}
		}
		// The map must vary by more than 20 units, reach water level somewhere, and stay within 0
		// to 255.
		Assert.True(heights.Max() - heights.Min() > 20);
		Assert.Contains(heights, h => h <= terrain.WaterLevel);
		Assert.All(heights, h => Assert.InRange(h, 0f, 255f));
		TGMCustom again = generator(WorldGenerationRules.Instance.TerrainGenerators, 1);
		// y runs in the inner loop, so index 37 = 2 × 16 + 5 is x index 2 and y index 5, that is
		// (16 + 256, 16 + 640). A fresh generator with seed 1 must give the same value there.
		Assert.Equal(heights[37], again.GetValue(16 + 2 * 128, 16 + 5 * 128));
	}

	[Fact]
	public void BiomesAreOnlyListedIds()
	{
		WorldStaticData.Reset("rwgmixer");
		TGMCustom biomes = generator(WorldGenerationRules.Instance.BiomeGenerators, 42);
		HashSet<byte> ids = new HashSet<byte>();
		// Samples a 64 by 64 lattice every 32 units. Every id found must be one of the five listed
		// biomes, and at least three of them must appear.
		for (int x = 0; x < 2048; x += 32)
		{
			for (int y = 0; y < 2048; y += 32)
			{
				ids.Add((byte)biomes.GetValue(x, y, 1));
			}
		}
		Assert.Subset(new HashSet<byte> { 1, 3, 5, 8, 9 }, ids);
		Assert.True(ids.Count >= 3);
	}

	[Fact]
	public void BlenderMapsItsControlBetweenTheBounds()
	{
		// With bounds -1 and 1, the weight is (x + 1) / 2. At x = 0 that is 0.5, giving 5, and at
		// x = 1 it is 1, giving 10.
		Blender blender = new Blender { ControlModule = new Field((x, z) => x), SourceModuleLower = new Field((x, z) => 0), SourceModuleUpper = new Field((x, z) => 10), LowerBound = -1, UpperBound = 1 };
		Assert.Equal(5, blender.GetValue(0, 0, 0), 3);
		Assert.Equal(10, blender.GetValue(1, 0, 0), 3);
		blender.SmoothStep = true;
		// At x = -0.5 the weight is 0.25, and smoothstep gives 3 × 0.0625 - 2 × 0.015625 =
		// 0.15625, which scales to 1.5625.
		Assert.Equal(1.5625, blender.GetValue(-0.5, 0, 0), 3);
		// With equal bounds, the expected 2.5 is the control value 0.25 used directly as the
		// weight.
		Assert.Equal(2.5, new Blender { ControlModule = new Field((x, z) => 0.25), SourceModuleLower = new Field((x, z) => 0), SourceModuleUpper = new Field((x, z) => 10), LowerBound = 1, UpperBound = 1 }.GetValue(0, 0, 0), 3);
	}

	[Fact]
	public void BlurAveragesEveryEighthUnitInsideTheWorld()
	{
		Blur blur = new Blur { SourceModule = new Field((x, z) => x), BlurRadius = 16, WorldSize = 100 };
		// The source is x itself, so samples spread evenly around x = 50, all inside the world,
		// average back to 50.
		Assert.Equal(50, blur.GetValue(50, 0, 50), 3);
		Assert.Equal(5, blur.GetValue(2, 0, 50), 3);
		Assert.Equal(1, new Blur { SourceModule = new Field((x, z) => x), WorldSize = 100 }.GetValue(0, 0, 0), 3);
	}

	[Fact]
	public void NoiseCacheHoldsTheInsideOfTheWorldOnly()
	{
		NoiseCache cache = new NoiseCache { Input = new Field((x, z) => x * 10 + z), WorldSize = 4 };
		// CacheData samples the input over the 4 by 4 world. (3, 2) reads 3 × 10 + 2 = 32 and (0,
		// 2) reads 2, while x = 4 lies outside the world and reads 0.
		cache.CacheData();
		Assert.Equal(32, cache.GetValue(3, 0, 2));
		Assert.Equal(2, cache.GetValue(0, 0, 2));
		Assert.Equal(0, cache.GetValue(4, 0, 2));
	}

	[Fact]
	public void StampInputFlipsAndIsZeroOutside()
	{
		StampManager.AllStamps = new Dictionary<string, StampManager.StampData> { { "t", new StampManager.StampData(new float[,] { { 1, 2, 3 }, { 4, 5, 6 }, { 7, 8, 9 } }) } };
		StampHeightInput input = new StampHeightInput { StampNames = new[] { "t" } };
		input.SetSeed(1);
		// The stamp's first index follows x and its second follows z, so (0, 1) reads row 0,
		// column 1, which is 2. Positions outside the 3 by 3 stamp read 0.
		Assert.Equal(2, input.GetValue(0, 0, 1));
		Assert.Equal(0, input.GetValue(-1, 0, 1));
		Assert.Equal(0, input.GetValue(3, 0, 1));
		StampHeightInput flipped = new StampHeightInput { StampNames = new[] { "t" }, XFlip = NoiseFromStamp.FlipOption.Yes };
		flipped.SetSeed(1);
		// Flipping x reads row 2 instead, giving 8. Setting No and seeding again reads 2 once
		// more.
		Assert.Equal(8, flipped.GetValue(0, 0, 1));
		flipped.XFlip = NoiseFromStamp.FlipOption.No;
		flipped.SetSeed(1);
		Assert.Equal(2, flipped.GetValue(0, 0, 1));

		StampManager.AllStamps["u"] = new StampManager.StampData(new float[,] { { 7 } });
		StampHeightInput either = new StampHeightInput { StampNames = new[] { "t", "u" } };
		// With two stamps, some seed from 0 to 19 is expected to pick the single-cell stamp u,
		// whose value is 7.
		Assert.Contains(7.0, Enumerable.Range(0, 20).Select(seed => { either.SetSeed(seed); return either.GetValue(0, 0, 0); }));
	}

	[Fact]
	public void BlurredStampInputFollowsTheStampPickedAndCoversNonSquareStamps()
	{
		StampManager.AllStamps = new Dictionary<string, StampManager.StampData>
		{
			{ "a", new StampManager.StampData(new float[,] { { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 } }) },
			{ "b", new StampManager.StampData(new float[,] { { 5, 5, 5 }, { 5, 5, 5 }, { 5, 5, 5 } }) },
			{ "wide", new StampManager.StampData(new float[,] { { 2, 2 }, { 2, 2 }, { 2, 2 }, { 2, 2 } }) }
		};
		StampHeightInput input = new StampHeightInput { StampNames = new[] { "a" }, BlurRadius = 1 };
		// There is no SetSeed call here. Changing StampNames alone must switch the stamp that is
		// read, and blurring a uniform stamp keeps its value.
		Assert.Equal(1, input.GetValue(1, 0, 1), 3);
		input.StampNames = new[] { "b" };
		Assert.Equal(5, input.GetValue(1, 0, 1), 3);
		input.StampNames = new[] { "missing" };
		Assert.Equal(0, input.GetValue(1, 0, 1));
		input.StampNames = new[] { "wide" };
		// The wide stamp has four rows of two, so x = 3 reads its last row, and the blur must
		// still cover it.
		Assert.Equal(2, input.GetValue(3, 0, 1), 3);
	}

	[Fact]
	public void MaxValueTakesTheLarger()
	{
		MaxValue max = new MaxValue { SourceModule1 = new Field((x, z) => x), SourceModule2 = new Field((x, z) => z) };
		// Reads x from the first source and z from the second and returns the larger.
		Assert.Equal(3, max.GetValue(1, 0, 3));
		Assert.Equal(4, max.GetValue(4, 0, -2));
	}

	[Fact]
	public void BiomeMapperBandsAreHalfOpenAndTheFirstListWins()
	{
		BiomeOutputMapper mapper = new BiomeOutputMapper(new Field((x, z) => x))
		{
			BiomeRanges = new List<BiomeMapperNode.BiomeRange>
			{
				new BiomeMapperNode.BiomeRange { ID = BiomeOutputMapper.BiomeRange.BiomeIDs.Snow, Range = new Vector2(0, 0.5f) },
				new BiomeMapperNode.BiomeRange { ID = BiomeOutputMapper.BiomeRange.BiomeIDs.Desert, Range = new Vector2(0.5f, 1) }
			},
			BiomeRanges2 = new List<BiomeOutputMapper.BiomeRange> { new BiomeOutputMapper.BiomeRange { ID = BiomeOutputMapper.BiomeRange.BiomeIDs.Wasteland, Range = new Vector2(-5, 5) } }
		};
		// 0.25 falls in snow's band [0, 0.5). 0.5 is excluded from that band and falls in desert's
		// band [0.5, 1).
		Assert.Equal(1, mapper.GetValue(0.25, 0, 0));
		Assert.Equal(5, mapper.GetValue(0.5, 0, 0));
		// 2 lies outside every band of the first list, which still wins over the second list's
		// wasteland band and gives 0. Only with the first list null does wasteland (8) appear.
		Assert.Equal(0, mapper.GetValue(2, 0, 0));
		mapper.BiomeRanges = null;
		Assert.Equal(8, mapper.GetValue(2, 0, 0));
	}

	[Theory]
	[InlineData(NoiseFromStamp.StampIntersectBlendMode.Max, 0.4)]
	[InlineData(NoiseFromStamp.StampIntersectBlendMode.Add, 1)]
	[InlineData(NoiseFromStamp.StampIntersectBlendMode.Subtract, 0)]
	[InlineData(NoiseFromStamp.StampIntersectBlendMode.Multiply, 0.0256)]
	public void OverlappingStampsBlendByTheirMode(NoiseFromStamp.StampIntersectBlendMode _mode, double _expected)
	{
		// Every placed stamp is the uniform 0.4 stamp, so the modes differ only in how overlapping
		// values combine; 0.0256 is 0.4 to the fourth power.
		StampManager.AllStamps = new Dictionary<string, StampManager.StampData> { { "flat", new StampManager.StampData(new float[,] { { 0.4f, 0.4f }, { 0.4f, 0.4f } }) } };
		NoiseFromStamp stamp = new NoiseFromStamp { StampNames = new[] { "flat" }, Frequency = 2, MinScale = 2, MaxScale = 2, Upscale = NoiseFromStamp.UpscaleStyle.None, BlendMode = _mode };
		stamp.SetSeed(0);
		Assert.Equal(_expected, stamp.GetValue(1000, 0, 1000), 3);
	}

	[Fact]
	public void StampBlurKeepsAFlatStampFlatRunsAgainOnAFreshCopyAndNeedsAStamp()
	{
		StampManager.AllStamps = new Dictionary<string, StampManager.StampData>
		{
			{ "peak", new StampManager.StampData(new float[,] { { 0, 0, 0 }, { 0, 0.9f, 0 }, { 0, 0, 0 } }) },
			{ "flat", new StampManager.StampData(new float[,] { { 0.4f, 0.4f, 0.4f }, { 0.4f, 0.4f, 0.4f }, { 0.4f, 0.4f, 0.4f } }) }
		};
		NoiseFromStamp flat = new NoiseFromStamp { StampNames = new[] { "flat" }, MinScale = 1, MaxScale = 1, Upscale = NoiseFromStamp.UpscaleStyle.None, BlurRadius = 1 };
		flat.SetSeed(0);
		// Blurring a uniform stamp averages equal values, so 0.4 stays 0.4.
		Assert.Equal(0.4, flat.GetValue(4096, 0, 4096), 3);

		NoiseFromStamp stamp = new NoiseFromStamp { StampNames = new[] { "peak" }, MinScale = 1, MaxScale = 1, Upscale = NoiseFromStamp.UpscaleStyle.None, BlurRadius = 2 };
		stamp.SetSeed(0);
		double blurred = stamp.GetValue(4096, 0, 4096);
		// Spreading the 0.9 peak with radius 2 must bring it below 0.5. Seeding again must give
		// the same value, so each seed blurs the stamp afresh rather than blurring the already
		// blurred result.
		Assert.True(blurred < 0.5);
		stamp.SetSeed(1);
		Assert.Equal(blurred, stamp.GetValue(4096, 0, 4096), 5);

		NoiseFromStamp missing = new NoiseFromStamp { StampNames = new[] { "missing" }, BlurRadius = 2 };
		missing.SetSeed(0);
		// With the stamp name missing, the blur still runs and the value reads 0.
		Assert.Equal(0, missing.GetValue(4096, 0, 4096));
	}
}

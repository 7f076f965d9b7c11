/*
 * Checks the socket layer of world generation. TestWorld builds a small world from height and
 * biome functions, and each test then asserts what the socket pass, the lookup methods or a socket
 * rule left in the sockets that GenerationRules.Instance holds. Tests that run a single rule build
 * a bare grid with TestWorld.Grid and hand the rule to a RuleBasedSocketDataGenerator for one run.
 * Every test that reads sockets first replaces GenerationRules.Instance, so it starts from its own
 * world.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using WorldGenerationEngine;
using Xunit;

public class SocketTests
{
	/// <summary>
	/// Reads whatever grid GenerationRules.Instance holds when called, so it reflects the world
	/// built by the latest Generate or Grid call.
	/// </summary>
	private static Socket socket(int _x, int _y) => GenerationRules.Instance.Sockets[_x, _y];

	/// <summary>Water left of x 64, then a slope up along x of half a unit a socket, with a 5 unit cliff at socket 40.</summary>
	private static float slope(int _x, int _y) => _x < 64 ? 5f : 20f + (_x / 8 - 8) * 0.5f + (_x / 8 >= 40 ? 5f : 0f);

	[Fact]
	public void SocketPassReadsHeightsWaterFlowSmoothnessAndRadiation()
	{
		// Water level 10 lies above the height 5 of the strip left of x 64 and below the whole
		// slope. Biomes split at y 256, with 5 below and 3 above.
		TestWorld.Generate(512, slope, (x, y) => (byte)(y < 256 ? 5 : 3), 10);

		// Socket 20 spans x 160 to 167 at eight units a socket, so slope gives 20 + (20 - 8) × 0.5
		// = 26.
		Assert.Equal(26f, socket(20, 30).Height);
		// Socket row 10 covers y 80 to 87, which is below 256, so it gets biome 5. Row 40 starts
		// at y 320 and gets 3.
		Assert.Equal(5, socket(20, 10).Biome);
		Assert.Equal(3, socket(20, 40).Biome);
		// Socket 3 covers x 24 to 31, inside the height 5 strip. Socket 8 starts exactly at x 64,
		// where the slope begins.
		Assert.True(socket(3, 30).HasFlag(Socket.TypeFlags.Water));
		Assert.False(socket(8, 30).HasFlag(Socket.TypeFlags.Water));
		// Heights fall toward smaller x, so the expected flow points one socket in the negative x
		// direction.
		Assert.Equal(new Vector2i(-1, 0), socket(20, 30).DownhillFlowVector);
		// Neighbouring sockets here differ by only half a unit.
		Assert.Equal(255, socket(20, 30).Smoothness);
		// Socket 39 sits at 35.5 and socket 40 at 41, because the cliff adds 5 to the half-unit
		// step. The expected value, 5/8 of 255, is 159 after the byte cast.
		Assert.Equal((byte)(5f / 8f * 255f), socket(40, 30).Smoothness);

		// The radiation map is expected to hold 3 in x cells 0 to 3 of row 15 and 0 from cell 4
		// on, along the y 0 edge and in the far corner.
		byte[,] radiation = GenerationRules.Instance.RadiationData;
		Assert.Equal(3, radiation[0, 15]);
		Assert.Equal(3, radiation[3, 15]);
		Assert.Equal(0, radiation[4, 15]);
		Assert.Equal(0, radiation[15, 0]);
		Assert.Equal(0, radiation[31, 31]);
	}

	[Fact]
	public void RoadSearchQueueHandsOutTheCheapestNodeFirst()
	{
		// Costs go in as 5, 3 and 4 and must come out ascending, so order of insertion plays no
		// part. The third constructor argument is the cost read back as pathCost.
		SocketUtils.MinHeap queue = new SocketUtils.MinHeap();
		SocketUtils.PathNode start = new SocketUtils.PathNode(Vector2.zero, 0, 0, null);
		queue.Add(new SocketUtils.PathNode(new Vector2(1, 1), 1, 5, start));
		queue.Add(new SocketUtils.PathNode(new Vector2(1, 0), 1, 3, start));
		queue.Add(new SocketUtils.PathNode(new Vector2(0, 1), 1, 4, start));
		Assert.Equal(new[] { 3, 4, 5 }, new[] { queue.ExtractFirst().pathCost, queue.ExtractFirst().pathCost, queue.ExtractFirst().pathCost });
	}

	[Fact]
	public void SocketsAreFoundByGridAndWorldPositionInsideTheGridOnly()
	{
		// 512 units at eight per socket give a 64 by 64 grid, so valid indices run from 0 to 63.
		TestWorld.Grid(512, (x, y) => 20f, (x, y) => 3);
		GenerationRules rules = GenerationRules.Instance;
		Assert.True(rules.TryGetSocketByGridPos(63, 63, out Socket s) && s.Index == new Vector2i(63, 63));
		Assert.False(rules.TryGetSocketByGridPos(64, 0, out s));
		Assert.False(rules.TryGetSocketByGridPos(0, -1, out s));
		// World positions are divided by 8: (511, 8) falls in socket (63, 1), and 512 is one past
		// the edge.
		Assert.True(rules.TryGetSocketByWorldPos(511, 8, out s) && s.Index == new Vector2i(63, 1));
		Assert.False(rules.TryGetSocketByWorldPos(512, 0, out s));
		// A small negative x such as -7 is expected to land in socket 0 instead of being refused.
		Assert.True(rules.TryGetSocketByWorldPos(-7, 3, out s) && s.Index == Vector2i.zero);
		// With the last argument true, positions count from the map centre. Adding 256 turns (0,
		// 0) into (256, 256), which is socket (32, 32), and turns (-256, 255) into (0, 511), which
		// is socket (0, 63).
		Assert.True(rules.TryGetSocketByWorldPos(0, 0, out s, true) && s.Index == new Vector2i(32, 32));
		Assert.True(rules.TryGetSocketByWorldPos(-256, 255, out s, true) && s.Index == new Vector2i(0, 63));
	}

	[Fact]
	public void GrowthFillsEveryCellNearTheWeightsWithSnowSeededAwayFromDesert()
	{
		// 1024 units give 128 by 128 sockets. All of them start as pine forest, and growth is
		// expected to overwrite every cell.
		TestWorld.Grid(1024, (x, y) => 20f, (x, y) => 3);
		BiomeRuleGrowBiomes growth = new BiomeRuleGrowBiomes();
		new RuleBasedSocketDataGenerator(new List<SocketRule> { growth }).Run(1);

		List<byte> biomes = GenerationRules.Instance.Sockets.Cast<Socket>().Select(s => s.Biome).ToList();
		// 255 marks a cell that no biome reached.
		Assert.DoesNotContain((byte)255, biomes);
		Assert.Equal(5, biomes.Distinct().Count());
		// Snow, desert and pine forest grow to their shares of the weights (0.9, 0.9 and 1.1 of
		// 3.65); cells that growth leaves go to the first biome still under its share.
		Assert.InRange(biomes.Count(b => b == 1) / (float)biomes.Count, 0.9f / 3.65f - 0.05f, 0.9f / 3.65f + 0.05f);
		Assert.InRange(biomes.Count(b => b == 5) / (float)biomes.Count, 0.9f / 3.65f - 0.05f, 0.9f / 3.65f + 0.05f);
		Assert.InRange(biomes.Count(b => b == 3) / (float)biomes.Count, 1.1f / 3.65f - 0.05f, 1.1f / 3.65f + 0.05f);
		// Reads the private seed positions by reflection. Snow's seed must lie at row 64 or above,
		// and desert's seed below row 64.
		var seeds = (Dictionary<byte, Vector2Int>)typeof(BiomeRuleGrowBiomes).GetField("CoreBiomePositions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(growth);
		Assert.True(seeds[1].y >= 64 && seeds[5].y < 64);
	}

	[Fact]
	public void SmoothingFillsGapsAndTurnsSnowNearDesertAndLoneCellsToTheirSurroundings()
	{
		TestWorld.Grid(512, (x, y) => 20f, (x, y) => 3);
		// Sets up one socket left at 255 with a desert beside it, a lone wasteland cell, two lone
		// snow cells and a lone desert cell, all surrounded by pine forest.
		socket(5, 5).Biome = 255;
		socket(5, 6).Biome = 5;
		socket(20, 20).Biome = 8;
		socket(40, 40).Biome = 1;
		socket(50, 50).Biome = 5;
		socket(60, 10).Biome = 1;
		new RuleBasedSocketDataGenerator(new List<SocketRule> { new CeullularAutomataBiomeRule() }).Run(1);
		// The gap takes the id of its desert neighbour.
		Assert.Equal(5, socket(5, 5).Biome);
		// Lone cells take the id 3 of the surrounding pine forest.
		Assert.Equal(3, socket(20, 20).Biome);
		Assert.Equal(3, socket(40, 40).Biome);
		Assert.Equal(3, socket(60, 10).Biome);
	}

	[Fact]
	public void TownHeightRuleEvensSmallStepsOnlyAndLeavesLots()
	{
		TestWorld.Grid(512, (x, y) => 20f, (x, y) => 3);
		socket(10, 10).Height = 23;
		socket(20, 20).Height = 26;
		socket(30, 30).Height = 23;
		socket(30, 30).AddFlag(Socket.TypeFlags.Lot);
		socket(50, 50).Height = 23;
		SocketTownHeightRule rule = new SocketTownHeightRule();
		// Only sockets inside this 40 by 40 socket area are in scope for the rule.
		rule.SetSocketArea(new RectInt(0, 0, 40, 40));
		new RuleBasedSocketDataGenerator(new List<SocketRule> { rule }).Run(1);
		// A 3 unit bump is levelled to its neighbours' 20, while the 6 unit one at (20, 20) stays.
		// The lot at (30, 30) and the socket at (50, 50), which lies outside the area, both keep
		// 23.
		Assert.Equal(20f, socket(10, 10).Height);
		Assert.Equal(26f, socket(20, 20).Height);
		Assert.Equal(23f, socket(30, 30).Height);
		Assert.Equal(23f, socket(50, 50).Height);
	}
}

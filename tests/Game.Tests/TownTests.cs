/*
 * Builds towns, highways, bridges and POI lots on generated worlds and checks where they put
 * streets, lots and flags; it also checks prefab filtering and the generated county name. Most
 * tests start from flatWorld, which calls TestWorld.Generate and so replaces
 * GenerationRules.Instance. Builders and SocketUtils then write flags into the sockets that the
 * socket helper reads back. The prefab filter test uses a bare grid instead, and the name tests
 * need no world at all.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WorldGenerationEngine;
using WorldGenerationEngine.Input;
using Xunit;

public class TownTests
{
	private static Socket socket(int _x, int _y) => GenerationRules.Instance.Sockets[_x, _y];

	private static GenerationManager flatWorld()
	{
		// At eight units a socket this gives 128 by 128 sockets. All are pine forest (id 3) at
		// height 40, well above water level 10.
		return TestWorld.Generate(1024, (x, y) => 40f, (x, y) => 3, 10);
	}

	[Fact]
	public void TownLaysStreetsInsideItsBoundsAndLotsBesideThem()
	{
		GenerationManager manager = flatWorld();
		// Both vectors are (64, 64), and the test expects socket (64, 64), the middle of the grid,
		// to become the hub.
		SocketTownBuilder town = new SocketTownBuilder(new Vector2i(64, 64), new Vector2i(64, 64), WorldGenerationRules.Instance.HubRules["town"], "town");
		Assert.True(town.GenerateTownLayout(40f));
		List<Socket> streets = town.getPaths().SelectMany(p => p.SocketPath).ToList();
		Assert.NotEmpty(streets);
		// Every street socket's centre must lie within townBounds and carry the Street flag.
		Assert.All(streets, s => Assert.True(town.townBounds.Contains(s.Area.center) && s.HasFlag(Socket.TypeFlags.Street)));
		Assert.True(socket(64, 64).HasFlag(Socket.TypeFlags.Hub | Socket.TypeFlags.Downtown));

		town.GenerateLots();
		List<Lot> lots = town.getLots();
		Assert.NotEmpty(lots);
		foreach (Lot lot in lots)
		{
			Assert.All(lot.UsedSockets, s => Assert.True(s.HasFlag(Socket.TypeFlags.Lot)));
			Socket spawn = socket(lot.SpawnSocketIndex.x, lot.SpawnSocketIndex.y);
			// Checks that a street lies beside the lot. i and j walk a rectangle one socket larger
			// than the lot on every side, starting one socket before the spawn socket, and d
			// shifts that rectangle by any of the eight neighbour offsets or by none. Positions
			// outside the grid fail TryGetSocketByGridPos and are skipped.
			Assert.Contains(Socket.NeighborsEightWay.Concat(new[] { Vector2i.zero }), d =>
				Enumerable.Range(0, lot.SizeInSockets.x + 2).Any(i => Enumerable.Range(0, lot.SizeInSockets.y + 2).Any(j =>
					GenerationRules.Instance.TryGetSocketByGridPos(spawn.IndexX + i - 1 + d.x, spawn.IndexY + j - 1 + d.y, out Socket s) && s.HasFlag(Socket.TypeFlags.Street))));
		}
		// Without hub rules the layout is expected to return false rather than throw.
		Assert.False(new SocketTownBuilder(new Vector2i(64, 64), new Vector2i(64, 64), null, "town").GenerateTownLayout(40f));
	}

	[Fact]
	public void TwoTownsGetAHighway()
	{
		GenerationManager manager = flatWorld();
		// The two towns sit 70 sockets apart in x and 60 in y.
		SocketTownBuilder a = new SocketTownBuilder(new Vector2i(30, 30), new Vector2i(32, 32), WorldGenerationRules.Instance.HubRules["town"], "town");
		SocketTownBuilder b = new SocketTownBuilder(new Vector2i(100, 90), new Vector2i(32, 32), WorldGenerationRules.Instance.HubRules["town"], "town");
		manager.TownBuilders.Add(a);
		manager.TownBuilders.Add(b);
		Assert.True(a.GenerateTownLayout(40f) && b.GenerateTownLayout(40f));
		// Running the highway from a yields one path. Running it from b afterwards yields none, so
		// the pair is expected to be linked only once.
		List<Path> highways = a.RunHighway();
		Assert.Single(highways);
		Assert.Empty(b.RunHighway());
		Assert.True(highways[0].SocketPath.Count > 20);
		Assert.Contains(highways[0].SocketPath, s => s.HasFlag(Socket.TypeFlags.Highway));
	}

	[Fact]
	public void POIIsRefusedOnWaterRoadLotAndSteepSitesAndMarksItsSockets()
	{
		GenerationManager manager = flatWorld();
		int seed = GenerationRules.Instance.Seed;
		// Each of these four sockets breaks one placement condition: water, road, an existing lot,
		// or height 46 against the 40 passed in.
		socket(40, 40).AddFlag(Socket.TypeFlags.Water);
		socket(60, 40).AddFlag(Socket.TypeFlags.Road);
		socket(80, 40).AddFlag(Socket.TypeFlags.Lot);
		socket(100, 40).Height = 46f;
		foreach (int x in new[] { 40, 60, 80, 100 })
		{
			Assert.Null(SocketUtils.PlaceRandomPOI(socket(x, 40), seed, null, 0, "wilderness", "", true, 40f));
		}
		// A road is placed on the row next to (20, 80). The POI placed there must leave that road
		// socket out of its lot.
		socket(20, 81).AddFlag(Socket.TypeFlags.Road);
		Lot lot = SocketUtils.PlaceRandomPOI(socket(20, 80), seed, null, 0, "wilderness", "", true, 40.5f);
		Assert.NotNull(lot);
		Assert.Contains(lot.PrefabInstance.name, new[] { "cabin_01", "farm_01" });
		Assert.Equal(lot.SizeInSockets.x * lot.SizeInSockets.y, lot.UsedSockets.Count);
		// Each used socket must be flagged Lot and UseSocketHeight, with a height of 41 for the
		// 40.5 passed in.
		Assert.All(lot.UsedSockets, s => Assert.True(s.HasFlag(Socket.TypeFlags.Lot | Socket.TypeFlags.UseSocketHeight) && s.Height == 41f));
		Assert.False(socket(20, 81).HasFlag(Socket.TypeFlags.Lot));

		// With the ruleset's cell rules emptied, placement is expected to return null.
		WorldGenerationRules.Instance.CurrentRuleset.CellRules.Clear();
		Assert.Null(SocketUtils.PlaceRandomPOI(socket(60, 80), seed, null, 0, "wilderness", "", true, 40f));
	}

	private static PrefabSpawnRule rule(params string[] _names)
	{
		// Every prefab gets probability 1, at most 10 copies and 100 units between copies, so only
		// the filter under test decides which names come back.
		return new PrefabSpawnRule { Name = "r", prefabs = _names.Select(n => new PrefabInfo { Name = n, Prob = 1, MaxCount = 10, MinRepeatDistance = 100 }).ToList() };
	}

	private static string[] names(List<PrefabInfo> _infos) => _infos.Select(i => i.Name).ToArray();

	[Fact]
	public void PrefabFiltersTakeTownshipZoneBiomeSizeHeightCountDistanceAndTradersFirst()
	{
		TestWorld.Grid(512, (x, y) => 20f, (x, y) => 3);
		PrefabSpawnRule all = rule("house_01", "factory_01", "cabin_01", "farm_01", "store_01");
		// Township type, zone, biome, lot size and the last number each narrow the same five
		// prefabs differently.
		Assert.Equal(new[] { "cabin_01", "farm_01" }, names(all.GetPrefabs("wilderness", "", "", Vector2.zero, 255)));
		Assert.Equal(new[] { "factory_01" }, names(all.GetPrefabs("city", "Industrial", "", Vector2.zero, 255)));
		Assert.Equal(new[] { "farm_01" }, names(all.GetPrefabs("wilderness", "", "desert", Vector2.zero, 255)));
		Assert.Equal(new[] { "house_01", "cabin_01" }, names(all.GetPrefabs("", "", "", new Vector2(16, 16), 255)));
		Assert.Equal(new[] { "cabin_01" }, names(all.GetPrefabs("", "", "", Vector2.zero, 7)));

		// A MaxCount of 0 removes house_01 from a residential town pick.
		all.prefabs[0].MaxCount = 0;
		Assert.DoesNotContain("house_01", names(all.GetPrefabs("town", "residential", "", Vector2.zero, 255)));

		List<Lot> lots = new List<Lot> { new Lot(new PrefabInstance(0, "cabin_01", new Vector3i(0, 0, 0), 0, GenerationRules.Instance.PrefabDecorator.GetPrefab("cabin_01", false, false, true), 0)) { WorldSpawnCenter = new Vector2(100, 100) } };
		// An existing cabin sits at (100, 100). A candidate 50 units away is within the 100 unit
		// MinRepeatDistance and gets nothing; one 150 units away is allowed.
		Assert.Empty(rule("cabin_01").GetPrefabs("wilderness", "", "", Vector2.zero, 255, lots, new Vector2(150, 100)));
		Assert.Single(rule("cabin_01").GetPrefabs("wilderness", "", "", Vector2.zero, 255, lots, new Vector2(250, 100)));

		// The trader in the list is expected to win over the others for a commercial town lot.
		Assert.Equal("trader_01", rule("house_01", "store_01", "trader_01").GetRandomPrefab(new Vector2(3, 3), 1, "town", "commercial").Name);
		PrefabSpawnRule four = rule("house_01", "store_01", "factory_01", "office_01");
		Assert.All(Enumerable.Range(0, 20), i => Assert.NotNull(four.GetRandomPrefab(new Vector2(i, 3), 1)));
	}

	[Fact]
	public void HighwayLaysABridgeOverWater()
	{
		// Socket s gets height 2 × |s - 32| - 4, clamped to 4 through 20. Socket 32 gives -4,
		// which is clamped to 4, and socket 10 gives 40, which is clamped to 20. Sockets 26 to 38
		// fall below water level 10, so the road from 10 to 54 must cross water.
		GenerationManager manager = TestWorld.Generate(512, (x, y) => Mathf.Clamp(2 * Mathf.Abs(x / 8 - 32) - 4, 4, 20), (x, y) => 3, 10);
		Path highway = new Path(socket(10, 32), socket(54, 32), 4, Socket.TypeFlags.Highway);
		Assert.Contains(highway.SocketPath, s => s.HasFlag(Socket.TypeFlags.Bridge));
		// The bridge pieces are expected among the manager's lots as prefab instances.
		List<string> pieces = manager.lots.Select(l => l.PrefabInstance.name).ToList();
		Assert.Contains("rwg_bridge_end_01", pieces);
		Assert.Contains("rwg_bridge_tile_01", pieces);
	}

	[Fact]
	public void CountyNameFollowsSeedAndSize()
	{
		string name = GenerationRules.GetGeneratedWorldName("Pinecone", 2048);
		Assert.EndsWith(" County", name);
		Assert.Equal(name, GenerationRules.GetGeneratedWorldName("Pinecone", 2048));
		GenerationRules rules = new GenerationRules("Pinecone", 2048);
		Assert.Equal(name, rules.WorldName);

		// ResetRules must destroy the old terrain texture. Unity carries out Destroy at the end of
		// a frame, so one frame runs before the check, and a destroyed object compares as false.
		Texture2D terrain = rules.TerrainMap;
		rules.ResetRules("Pinecone", 1024);
		EngineLoop.RunFrame();
		Assert.False(terrain);
	}

	[Fact]
	public void DifferentSeedsOfOneSizeRarelyShareACountyName()
	{
		// At least 40 of the 50 seeds must give distinct names, which leaves room for a few
		// collisions.
		int names = Enumerable.Range(0, 50).Select(i => GenerationRules.GetGeneratedWorldName("seed" + i, 2048)).Distinct().Count();
		Assert.True(names >= 40, names + " names for 50 seeds");
	}
}

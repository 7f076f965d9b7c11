/*
 * Runs the random world generator end to end: once through Program.Main with rwg arguments, and
 * once through the GenerationManager.Generate coroutine driven frame by frame. The first test
 * checks that each exported file is non-empty and spot-checks the prefabs, height map, biome
 * colours, radiation map size and splat map. It then runs again on the same folder and expects the
 * world to be loaded, not rewritten. Each test writes to a new Guid-named temp folder and deletes
 * it at the end.
 */
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using System.Threading;
using UnityEngine;
using WorldGenerationEngine;
using Xunit;

public class GenerationTests
{
	/// <summary>
	/// Starts from a 1x1 texture that LoadImage fills from the file's bytes. The assert stops the
	/// test if the file doesn't load.
	/// </summary>
	private static Texture2D png(string _path)
	{
		Texture2D tex = new Texture2D(1, 1);
		Assert.True(tex.LoadImage(File.ReadAllBytes(_path)));
		return tex;
	}

	[Fact]
	public void RwgStartWritesAWorldAndASecondRunLoadsIt()
	{
		TestScene.Reset();
		string folder = Path.Combine(Path.GetTempPath(), "rwg-" + System.Guid.NewGuid().ToString("N"));
		Assert.Equal(0, Program.Main(new[] { "rwg", "Testing", "2048", folder }));
		string world = Path.Combine(folder, "GeneratedWorlds", GenerationRules.GetGeneratedWorldName("Testing", 2048));
		foreach (string file in new[] { "dtm.raw", "biomes.png", "radiation.png", "splat3.png", "prefabs.xml", "water_info.xml", "spawnpoints.xml", "main.ttw", "map_info.xml", "GenerationInfo.txt" })
		{
			Assert.True(new FileInfo(Path.Combine(world, file)).Length > 0, file);
		}

		string prefabs = File.ReadAllText(Path.Combine(world, "prefabs.xml"));
		Assert.Contains("\"house_01\"", prefabs);
		Assert.Contains("\"trader_01\"", prefabs);
		Assert.Matches("\"(cabin|farm)_01\"", prefabs);

		float[,] heights = Utils.LoadHeightMapRAWAsStampData(Path.Combine(world, "dtm.raw"));
		Assert.Equal(2048, heights.GetLength(0));
		// A step of 97 samples 22 points along the anti-diagonal (i, 2047 - i). Each RAW value is
		// multiplied by 255 and compared with HeightData to one decimal place.
		for (int i = 0; i < 2048; i += 97)
		{
			Assert.Equal(GenerationRules.Instance.HeightData[i, 2047 - i], heights[i, 2047 - i] * 255f, 1);
		}

		Texture2D biomes = png(Path.Combine(world, "biomes.png"));
		Assert.Equal(2048, biomes.width);
		// Each sampled pixel is packed as 0xRRGGBB and compared with BiomeColors for indices 1, 3,
		// 5, 8 and 9. A pixel of any other colour fails.
		HashSet<uint> colors = new HashSet<uint>(new byte[] { 1, 3, 5, 8, 9 }.Select(b => BiomeDefinition.BiomeColors[b]));
		for (int i = 0; i < 2048; i += 61)
		{
			Color32 c = biomes.GetPixel(i, i);
			Assert.Contains((uint)(c.r << 16 | c.g << 8 | c.b), colors);
		}
		Assert.Equal(128, png(Path.Combine(world, "radiation.png")).height);
		Color[] splat = png(Path.Combine(world, "splat3.png")).GetPixels();
		Assert.Equal(2048 * 2048, splat.Length);
		// At least one splat pixel must be pure red with no green.
		Assert.Contains(splat, c => c.r == 1f && c.g == 0f);

		// The second run must leave dtm.raw's write time unchanged and must have
		// ExportDataAutomatically off. Together these show the existing world was loaded, not
		// generated again.
		System.DateTime written = File.GetLastWriteTimeUtc(Path.Combine(world, "dtm.raw"));
		TestScene.Reset();
		Assert.Equal(0, Program.Main(new[] { "rwg", "Testing", "2048", folder }));
		Assert.False(GenerationRules.Instance.ExportDataAutomatically);
		Assert.Equal(written, File.GetLastWriteTimeUtc(Path.Combine(world, "dtm.raw")));
		Directory.Delete(folder, true);
	}

	[Fact]
	public void ClientPathShowsProgressInTheProgressWindowAndClosesIt()
	{
		TestScene.Reset();
		string folder = Path.Combine(Path.GetTempPath(), "rwg-" + System.Guid.NewGuid().ToString("N"));
		GamePrefs.Set(EnumGamePrefs.UserDataFolder, folder);
		Scene scene = Scene.CreateClient();
		scene.GameManager.StartCoroutine(GenerationManager.Generate("Client", 1024));
		Assert.True(XUiC_ProgressWindow.IsWindowOpen());
		Assert.StartsWith("Generating county", XUiC_ProgressWindow.Text);
		// Frames are pumped until the map is ready or GenerationManager.Instance becomes null. If
		// the instance goes away, the loop ends and the next assert fails, so the test does not
		// hang.
		while (!GenerationManager.IsMapReadyToLoad && GenerationManager.Instance != null)
		{
			EngineLoop.RunFrame();
			Thread.Sleep(1);
		}
		Assert.True(GenerationManager.IsMapReadyToLoad);
		Assert.False(XUiC_ProgressWindow.IsWindowOpen());
		Assert.False(scene.PlayerUI.windowManager.IsWindowOpen(XUiC_ProgressWindow.ID));
		Assert.Equal("Generation Finished", XUiC_ProgressWindow.Text);

		// A second generation with the same name must report within ten seconds of frames that the
		// world already exists and is being loaded.
		scene.GameManager.StartCoroutine(GenerationManager.Generate("Client", 1024));
		TestScene.RunFor(10);
		Assert.True(GenerationManager.IsMapReadyToLoad);
		Assert.EndsWith("already exists, loading world data.", XUiC_ProgressWindow.Text);
		Directory.Delete(folder, true);
	}
}

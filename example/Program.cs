// The engine's part: it makes the game objects a scene would hold, runs the frame loop and hands
// typed lines to the game's console.
using System;
using System.Threading;
using UnityEngine;
using WorldGenerationEngine;

public static class Program
{
	public static int Main(string[] _args)
	{
		if (_args.Length >= 3 && _args[0] == "rwg")
		{
			return GenerateWorld(_args[1], int.Parse(_args[2]), _args.Length >= 4 ? _args[3] : "UserData");
		}
		return RunClient();
	}

	/// <summary>Generates a world as a dedicated server does, with no progress window.</summary>
	private static int GenerateWorld(string _seed, int _size, string _folder)
	{
		GameManager.IsDedicatedServer = true;
		GamePrefs.Set(EnumGamePrefs.UserDataFolder, _folder);
		GameManager gameManager = Scene.CreateGameManager();
		gameManager.StartCoroutine(GenerationManager.Generate(_seed, _size));
		// The generation clears its Instance when it ends, and sets IsMapReadyToLoad only on success.
		while (!GenerationManager.IsMapReadyToLoad && GenerationManager.Instance != null)
		{
			EngineLoop.RunFrame();
			Thread.Sleep(2);
		}
		if (!GenerationManager.IsMapReadyToLoad)
		{
			Console.Error.WriteLine("World generation failed.");
			return 1;
		}
		Console.WriteLine("World: " + System.IO.Path.GetFullPath(_folder + "/GeneratedWorlds/" + GenerationRules.Instance.WorldName));
		return 0;
	}

	/// <summary>The client scene: each line typed runs through the game's console, between frames.</summary>
	private static int RunClient()
	{
		Scene scene = Scene.CreateClient();
		for (int i = 0; i < 10; i++)
		{
			EngineLoop.RunFrame();
		}
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			foreach (string output in scene.Console.ExecuteSync(line, new CommandSenderInfo { IsLocalGame = true }))
			{
				Console.WriteLine(output);
			}
			EngineLoop.RunFrame();
		}
		return 0;
	}
}

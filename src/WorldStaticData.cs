using System.Collections;
using WorldGenerationEngine.Input;

/// <summary>Loads the game's static data from Data/Config.</summary>
public static class WorldStaticData
{
	public static void Reset(string _name)
	{
		WorldGenerationRules.Instance = new WorldGenerationRules();
	}

	public static void Cleanup()
	{
		WorldGenerationRules.Instance = null;
	}

	public static IEnumerator LoadAllXmlsCo()
	{
		Reset("rwgmixer");
		yield break;
	}
}

// Plain stand-ins for game subsystems that only the HUD's debug panels and the tooltip's sound
// touch: memory pools, the selection boxes, the light and weather managers, audio, the path
// finder thread, the world origin, the editor's block tool and sleeper volume window.
using UnityEngine;

public class MemoryPools
{
	public static string GetDebugInfo() => "pools: none";

	public static string GetDebugInfoEx() => "pools: none";
}

public class SelectionBoxManager
{
	public static SelectionBoxManager Instance = new SelectionBoxManager();

	public bool GetSelected(out string _name, out string _category)
	{
		_name = null;
		_category = null;
		return false;
	}

	public Vector3i GetScale(string _name, string _category) => new Vector3i(1, 1, 1);
}

public class LightManager
{
	public static float GetStealthLightLevel(EntityAlive _entity, out float _blockLight)
	{
		_blockLight = 0f;
		return 0f;
	}
}

public class WeatherManager
{
	public static int BaseTemperature = 70;
}

public class Origin
{
	public static Vector3 position;
}

public class BlockTool
{
	public string GetDebugOutput() => "";
}

public class XUiC_WoPropsSleeperVolume
{
	public struct VolumeStats
	{
		public int index;

		public Vector3i pos;

		public Vector3i size;

		public string groupName;

		public bool isPriority;

		public bool isBoss;

		public int sleeperCount;

		public int spawnCountMin;

		public int spawnCountMax;
	}

	public static bool GetSelectedVolumeStats(out VolumeStats _stats)
	{
		_stats = new VolumeStats();
		return false;
	}
}

namespace Audio
{
	/// <summary>Sounds are not played; the last one asked for is kept.</summary>
	public class Manager
	{
		public static string lastPlayed;

		public static void PlayInsidePlayerHead(string _sound, int _i, float _f, bool _b1, bool _b2)
		{
			lastPlayed = _sound;
		}
	}
}

namespace GamePath
{
	public class PathFinderThread
	{
		public static PathFinderThread Instance;

		public int GetWaitQueueCount() => 0;

		public int GetFinishedPathsCount() => 0;
	}
}

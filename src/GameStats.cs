/*
 * A static, untyped store of game statistics keyed by enum; unlike GamePrefs, it raises no change
 * events.
 */
using System.Collections.Generic;

/// <summary>The running game's statistics and switches, by name.</summary>
public static class GameStats
{
	private static readonly Dictionary<EnumGameStats, object> values = new Dictionary<EnumGameStats, object>
	{
		{ EnumGameStats.GameState, (int)EnumGameState.Game },
		{ EnumGameStats.ShowZombieCounter, true }
	};

	public static void Set(EnumGameStats _stat, object _value)
	{
		values[_stat] = _value;
	}

	private static T Get<T>(EnumGameStats _stat)
	{
		object value;
		return values.TryGetValue(_stat, out value) && value is T ? (T)value : default(T);
	}

	/// <summary>
	/// Unlike GamePrefs.GetString, a missing or non-string value returns null here, not an empty
	/// string.
	/// </summary>
	public static string GetString(EnumGameStats _stat) => Get<string>(_stat);

	public static int GetInt(EnumGameStats _stat) => Get<int>(_stat);

	public static bool GetBool(EnumGameStats _stat) => Get<bool>(_stat);
}

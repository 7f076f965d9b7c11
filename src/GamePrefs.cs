/*
 * A static store of preferences keyed by enum and boxed as objects, seeded with defaults; each Set
 * notifies OnGamePrefChanged listeners with the key that changed.
 */
using System;
using System.Collections.Generic;

/// <summary>The player's preferences, by name; a change is announced through OnGamePrefChanged.</summary>
public static class GamePrefs
{
	private static readonly Dictionary<EnumGamePrefs, object> values = new Dictionary<EnumGamePrefs, object>
	{
		{ EnumGamePrefs.OptionsJournalPopup, true },
		{ EnumGamePrefs.OptionsVoiceChatEnabled, true },
		{ EnumGamePrefs.OptionsDynamicMusicEnabled, true },
		{ EnumGamePrefs.OptionsScreenBoundsValue, 1 },
		{ EnumGamePrefs.GameName, "MyGame" },
		{ EnumGamePrefs.GameNameClient, "MyGame" },
		{ EnumGamePrefs.GameWorld, "Navezgane" },
		{ EnumGamePrefs.UserDataFolder, "UserData" }
	};

	public static event Action<EnumGamePrefs> OnGamePrefChanged;

	public static void Set(EnumGamePrefs _pref, object _value)
	{
		values[_pref] = _value;
		// Listeners run after the value is stored, so they read the new value; the event fires
		// even when the value did not change.
		OnGamePrefChanged?.Invoke(_pref);
	}

	private static T Get<T>(EnumGamePrefs _pref)
	{
		object value;
		// A missing key or a value of another type gives the default, so after Set(pref, 1)
		// GetBool(pref) returns false, because a boxed int is not a bool.
		return values.TryGetValue(_pref, out value) && value is T ? (T)value : default(T);
	}

	public static bool GetBool(EnumGamePrefs _pref) => Get<bool>(_pref);

	public static int GetInt(EnumGamePrefs _pref) => Get<int>(_pref);

	public static string GetString(EnumGamePrefs _pref) => Get<string>(_pref) ?? "";
}

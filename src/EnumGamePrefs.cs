/// <summary>
/// Keys of GamePrefs; UserDataFolder is set from the command line during world generation.
/// </summary>
public enum EnumGamePrefs
{
	OptionsJournalPopup,
	DebugMenuEnabled,
	OptionsScreenBoundsValue,
	OptionsVoiceChatEnabled,
	OptionsDynamicMusicEnabled,
	SelectionOperationMode,
	GameName,
	GameNameClient,
	GameWorld,
	UserDataFolder
}

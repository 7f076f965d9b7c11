using System;

/// <summary>Announces changes of the local players and of the split screen layout.</summary>
public static class LocalPlayerManager
{
	public static event Action OnLocalPlayersChanged;

	public static event Action<SplitScreenMode> OnSplitScreenModeChanged;
}

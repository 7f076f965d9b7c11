/*
 * One shared set of five named actions.
 */
using InControl;

/// <summary>The actions that work in every game state.</summary>
public class PlayerActionsGlobal : PlayerActionSet
{
	private static PlayerActionsGlobal instance;

	/// <summary>
	/// The first read of Instance creates the set and stores it in the field, and every later read
	/// returns that same set.
	/// </summary>
	public static PlayerActionsGlobal Instance => instance ?? (instance = new PlayerActionsGlobal());

	public PlayerAction ShowDebugData = new PlayerAction("ShowDebugData");

	public PlayerAction SwitchView = new PlayerAction("SwitchView");

	public PlayerAction DebugSpawn = new PlayerAction("DebugSpawn");

	public PlayerAction SwitchHUD = new PlayerAction("SwitchHUD");

	public PlayerAction ShowFPS = new PlayerAction("ShowFPS");
}

/// <summary>
/// Game states; GameStats stores GameState as an int, with Game (2) as the default.
/// </summary>
public enum EnumGameState
{
	None,
	MainMenu,
	Game
}

/// <summary>Tells whether a game has been started.</summary>
public class GameStateManager
{
	public bool bGameStarted;

	public bool IsGameStarted()
	{
		return bGameStarted;
	}
}

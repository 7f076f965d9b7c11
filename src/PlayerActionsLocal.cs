using InControl;

/// <summary>A local player's input.</summary>
public class PlayerActionsLocal : PlayerActionSet
{
	public PlayerActionsPermanent PermanentActions { get; } = new PlayerActionsPermanent();
}

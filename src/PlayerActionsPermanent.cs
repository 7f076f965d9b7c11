using InControl;

/// <summary>The local player's actions that stay bound while windows are open.</summary>
public class PlayerActionsPermanent : PlayerActionSet
{
	public PlayerAction PushToTalk = new PlayerAction("PushToTalk");
}

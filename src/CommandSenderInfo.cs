/// <summary>Who typed a console command; IsLocalGame is true for the local console.</summary>
public struct CommandSenderInfo
{
	public bool IsLocalGame;
}

using System.Collections.Generic;

/// <summary>A console command: the names it answers to, its description, help and what it does.</summary>
public abstract class ConsoleCmdAbstract
{
	public abstract string[] GetCommands();

	public abstract string GetDescription();

	public virtual string GetHelp()
	{
		return null;
	}

	public abstract void Execute(List<string> _params, CommandSenderInfo _senderInfo);
}

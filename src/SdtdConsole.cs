using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The game's console. It finds every ConsoleCmdAbstract of the game, runs a typed line through the
/// command of its first word, and collects what the command outputs.
/// </summary>
public class SdtdConsole : SingletonMonoBehaviour<SdtdConsole>
{
	private readonly Dictionary<string, ConsoleCmdAbstract> commands = new Dictionary<string, ConsoleCmdAbstract>(StringComparer.OrdinalIgnoreCase);

	private List<string> currentOutput;

	protected override void Awake()
	{
		base.Awake();
		foreach (Type type in typeof(SdtdConsole).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(ConsoleCmdAbstract)) && !t.IsAbstract))
		{
			ConsoleCmdAbstract command = (ConsoleCmdAbstract)Activator.CreateInstance(type);
			foreach (string name in command.GetCommands())
			{
				commands[name] = command;
			}
		}
	}

	public void Output(string _line)
	{
		if (currentOutput != null)
		{
			currentOutput.Add(_line);
		}
	}

	/// <summary>Runs a typed line and gives back the lines it output.</summary>
	public List<string> ExecuteSync(string _line, CommandSenderInfo _senderInfo)
	{
		List<string> output = new List<string>();
		List<string> words = _line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
		if (words.Count == 0)
		{
			return output;
		}
		ConsoleCmdAbstract command;
		if (!commands.TryGetValue(words[0], out command))
		{
			output.Add("*** ERROR: unknown command '" + words[0] + "'");
			return output;
		}
		currentOutput = output;
		try
		{
			command.Execute(words.Skip(1).ToList(), _senderInfo);
		}
		catch (Exception e)
		{
			output.Add("*** ERROR: Executing command '" + words[0] + "' failed: " + e.Message);
		}
		finally
		{
			currentOutput = null;
		}
		return output;
	}
}

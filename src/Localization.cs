using System.Collections.Generic;
using System.IO;

/// <summary>
/// The game's texts by key, read from Data/Config/Localization.txt (lines of "key,text"). A key
/// that is not found comes back as it is.
/// </summary>
public static class Localization
{
	public const string QuestPrefix = "quest_";

	private static Dictionary<string, string> texts;

	private static Dictionary<string, string> Texts
	{
		get
		{
			if (texts == null)
			{
				Dictionary<string, string> loaded = new Dictionary<string, string>();
				foreach (string line in File.ReadAllLines(Utils.GetGameDir("Data/Config/Localization.txt")))
				{
					int comma = line.IndexOf(',');
					if (comma > 0)
					{
						loaded[line.Substring(0, comma)] = line.Substring(comma + 1);
					}
				}
				texts = loaded;
			}
			return texts;
		}
	}

	public static bool Exists(string _key)
	{
		return Texts.ContainsKey(_key);
	}

	/// <summary>The text of _key, else of _prefix followed by _key, else _key itself.</summary>
	public static string Get(string _key, string _prefix = null)
	{
		string text;
		if (Texts.TryGetValue(_key, out text) || (_prefix != null && Texts.TryGetValue(_prefix + _key, out text)))
		{
			return text;
		}
		return _key;
	}
}

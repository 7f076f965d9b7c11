using System.Collections.Generic;
using System.IO;

/// <summary>Finds named folders (such as worlds) in a list of search folders.</summary>
public class PathAbstractions
{
	public enum EAbstractedLocationType
	{
		None,
		UserDataPath
	}

	public struct AbstractedLocation
	{
		public EAbstractedLocationType Type;

		public string Path;
	}

	/// <summary>Folders, each given as a function so that it follows the preferences.</summary>
	public class SearchPaths
	{
		public readonly List<System.Func<string>> Folders = new List<System.Func<string>>();
	}

	public static SearchPaths WorldsSearchPaths = makeWorldsSearchPaths();

	private static SearchPaths makeWorldsSearchPaths()
	{
		SearchPaths paths = new SearchPaths();
		paths.Folders.Add(() => GamePrefs.GetString(EnumGamePrefs.UserDataFolder) + "/GeneratedWorlds");
		return paths;
	}

	/// <summary>The first folder named _name below a search folder that holds a main.ttw.</summary>
	public static AbstractedLocation GetLocation(SearchPaths _paths, string _name)
	{
		foreach (System.Func<string> folder in _paths.Folders)
		{
			string path = folder() + "/" + _name;
			if (File.Exists(path + "/main.ttw"))
			{
				return new AbstractedLocation { Type = EAbstractedLocationType.UserDataPath, Path = path };
			}
		}
		return new AbstractedLocation { Type = EAbstractedLocationType.None };
	}
}

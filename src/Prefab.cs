/*
 * Loads a prefab definition from an XML file of name and value property elements, and keeps its
 * size, offsets, allowed zones, townships and biomes, and block counts. Load reads every property
 * into a dictionary first. It then fills each field through two helpers: list splits
 * comma-separated text, and number parses integers. A missing property gives an empty array or
 * zero. The getters return the stored arrays themselves, so a caller that changes one changes the
 * prefab.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// A prefab's definition, read from Data/Prefabs/NAME.xml: its size, y offset, the rotation that
/// makes it face north, where it may be placed and its block statistics. Each value is a
/// &lt;property name="..." value="..."/&gt; of the root element.
/// </summary>
public class Prefab
{
	public struct BlockStatistics
	{
		public int cntBlockEntities;

		public int cntBlockModels;

		public int cntWindows;
	}

	public string filename;

	public Vector3i size;

	public int rotationToFaceNorth;

	public int yOffset;

	private string[] allowedZones = new string[0];

	private string[] allowedTownships = new string[0];

	private string[] allowedBiomes = new string[0];

	private BlockStatistics statistics;

	public Prefab prefab => this;

	public bool Load(string _name, bool _applyMapping = false, bool _fixChildblocks = false, bool _allowMissingBlocks = true)
	{
		string path = Utils.GetGameDir("Data/Prefabs/" + _name + ".xml");
		if (!File.Exists(path))
		{
			return false;
		}
		// A property name that appears twice makes ToDictionary throw, and so does an element with
		// no name attribute, because its key is null.
		Dictionary<string, string> properties = XDocument.Load(path).Root.Elements("property").ToDictionary(e => (string)e.Attribute("name"), e => (string)e.Attribute("value"));
		// filename is set before parsing the rest, so an exception below leaves the object partly
		// updated.
		filename = _name;
		// PrefabSize needs at least three integers, e.g. "10, 5, 12" gives size (10, 5, 12); a
		// missing PrefabSize gives an empty array, and dims[0] throws.
		int[] dims = list(properties, "PrefabSize").Select(int.Parse).ToArray();
		size = new Vector3i(dims[0], dims[1], dims[2]);
		yOffset = number(properties, "YOffset");
		rotationToFaceNorth = number(properties, "RotationToFaceNorth");
		allowedZones = list(properties, "Zoning");
		allowedTownships = list(properties, "AllowedTownships");
		allowedBiomes = list(properties, "AllowedBiomes");
		statistics = new BlockStatistics
		{
			cntBlockEntities = number(properties, "BlockEntities"),
			cntBlockModels = number(properties, "BlockModels"),
			cntWindows = number(properties, "Windows")
		};
		return true;
	}

	private static string[] list(Dictionary<string, string> _properties, string _name)
	{
		string value;
		// Items are trimmed and empty items are dropped, e.g. "a,,b " gives {"a", "b"}.
		return _properties.TryGetValue(_name, out value) ? value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray() : new string[0];
	}

	private static int number(Dictionary<string, string> _properties, string _name)
	{
		string value;
		return _properties.TryGetValue(_name, out value) ? int.Parse(value) : 0;
	}

	public string[] GetAllowedZones()
	{
		return allowedZones;
	}

	public string[] GetAllowedTownships()
	{
		return allowedTownships;
	}

	public string[] GetAllowedBiomes()
	{
		return allowedBiomes;
	}

	public BlockStatistics GetBlockStatistics()
	{
		return statistics;
	}
}

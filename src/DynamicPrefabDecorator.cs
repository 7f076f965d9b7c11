using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>Holds the world's placed prefabs and the prefab definitions loaded so far.</summary>
public class DynamicPrefabDecorator
{
	private readonly Dictionary<string, Prefab> prefabCache = new Dictionary<string, Prefab>();

	private readonly List<PrefabInstance> dynamicPrefabs = new List<PrefabInstance>();

	private int nextId;

	public PrefabInstance ActivePrefab;

	/// <summary>The prefab of that name, loaded once and then kept; null when there is none.</summary>
	public Prefab GetPrefab(string _name, bool _applyMapping, bool _fixChildblocks, bool _allowMissingBlocks)
	{
		lock (prefabCache)
		{
			Prefab prefab;
			if (!prefabCache.TryGetValue(_name, out prefab))
			{
				prefab = new Prefab();
				if (!prefab.Load(_name, _applyMapping, _fixChildblocks, _allowMissingBlocks))
				{
					prefab = null;
				}
				prefabCache[_name] = prefab;
			}
			return prefab;
		}
	}

	public int GetNextId()
	{
		return nextId++;
	}

	public List<PrefabInstance> GetDynamicPrefabs()
	{
		return dynamicPrefabs;
	}

	/// <summary>Writes prefabs.xml into the folder _path: one decoration per placed prefab.</summary>
	public void Save(string _path)
	{
		XElement root = new XElement("prefabs");
		foreach (PrefabInstance pi in dynamicPrefabs)
		{
			root.Add(new XElement("decoration",
				new XAttribute("type", "model"),
				new XAttribute("name", pi.filename),
				new XAttribute("position", pi.boundingBoxPosition.x + "," + pi.boundingBoxPosition.y + "," + pi.boundingBoxPosition.z),
				new XAttribute("rotation", pi.rotation)));
		}
		new XDocument(root).Save(System.IO.Path.Combine(_path, "prefabs.xml"));
	}
}

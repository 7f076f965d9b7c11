using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;
using WorldGenerationEngine.Input;

/// <summary>
/// Loads the game's static data from Data/Config: Reset("rwgmixer") reads the world generation
/// rules of rwgmixer.xml into a new WorldGenerationRules.Instance.
/// </summary>
public static class WorldStaticData
{
	public static void Reset(string _name)
	{
		// The path is resolved under the game directory, e.g. "rwgmixer" reads
		// Data/Config/rwgmixer.xml.
		string path = Utils.GetGameDir("Data/Config/" + _name + ".xml");
		XElement root;
		try
		{
			root = XDocument.Load(path).Root;
		}
		catch (Exception e) when (e is IOException || e is XmlException)
		{
			throw new InvalidDataException("Cannot load " + path + ": " + e.Message, e);
		}
		// Everything fills a new object that becomes Instance only at the end, so any parse error
		// leaves the previous Instance in place.
		WorldGenerationRules rules = new WorldGenerationRules();
		foreach (XElement e in root.Elements("ruleset"))
		{
			// A repeated name replaces the earlier entry. A missing name gives a null key, and the
			// indexer throws. Generators default to "vanilla".
			rules.Rulesets[name(e)] = new Ruleset
			{
				Name = name(e),
				CellCacheSize = (int?)e.Attribute("cell_cache_size") ?? 0,
				CellSize = (int?)e.Attribute("cell_size") ?? 0,
				CellOffset = number(e, "cell_offset", 0f),
				TerrainGenerator = (string)e.Attribute("terrain") ?? "vanilla",
				BiomeGenerator = (string)e.Attribute("biome") ?? "vanilla",
				CellRules = filters(e, "cell_rule")
			};
		}
		foreach (XElement e in root.Elements("cell_rule"))
		{
			// Hub and wilderness rules are referred to by name only. Those names are not checked
			// against the rules read below.
			rules.CellRules[name(e)] = new CellRule
			{
				Name = name(e),
				CavesMinMax = vector(e, "caves"),
				PathMaterial = new BlockValue { type = (int?)e.Attribute("path_material") ?? 0 },
				PathRadius = (int?)e.Attribute("path_radius") ?? 0,
				HubRules = weights(e, "hub_rule"),
				WildernessRules = weights(e, "wilderness_rule")
			};
		}
		foreach (XElement e in root.Elements("hub_rule"))
		{
			XElement streets = e.Element("street_gen");
			rules.HubRules[name(e)] = new HubRule
			{
				Name = name(e),
				WidthMinMax = vector(e, "width"),
				HeightMinMax = vector(e, "height"),
				PathMaterial = new BlockValue { type = (int?)e.Attribute("path_material") ?? 0 },
				PathRadius = (int?)e.Attribute("path_radius") ?? 0,
				TownshipType = (string)e.Attribute("township") ?? "city",
				DowntownZoningPerc = number(e, "downtown_zoning", 0.35f),
				HubLayoutName = (string)e.Attribute("layout"),
				PrefabSpawnRules = filters(e, "prefab_rule"),
				StreetGenData = streets == null ? null : new StreetGenerationData
				{
					Level = (int?)streets.Attribute("level") ?? 1,
					LengthMultiplier = (int?)streets.Attribute("length_multiplier") ?? 1,
					Axiom = (string)streets.Attribute("axiom") ?? "",
					AltCommands = ((string)streets.Attribute("alt_commands") ?? "").Split(','),
					Rules = streets.Elements("rule").ToDictionary(r => name(r), r => (string)r.Attribute("value"))
				}
			};
		}
		foreach (XElement e in root.Elements("wilderness_rule"))
		{
			rules.WildernessRules[name(e)] = new WildernessRule
			{
				Name = name(e),
				SpawnMinMax = vector(e, "spawn"),
				PathMaterial = new BlockValue { type = (int?)e.Attribute("path_material") ?? 0 },
				PathRadius = (int?)e.Attribute("path_radius") ?? 0,
				PrefabSpawnRules = filters(e, "prefab_rule")
			};
		}
		foreach (XElement e in root.Elements("prefab_rule"))
		{
			rules.PrefabSpawnRules[name(e)] = new PrefabSpawnRule
			{
				Name = name(e),
				prefabs = e.Elements().Where(p => p.Name == "prefab" || p.Name == "prefab_rule").Select(p => new PrefabInfo
				{
					Name = name(p),
					Prob = number(p, "prob", 1f),
					FilteredList = p.Name == "prefab_rule",
					MinCount = (int?)p.Attribute("min_count") ?? 0,
					MaxCount = (int?)p.Attribute("max_count") ?? 1,
					MinRepeatDistance = (int?)p.Attribute("min_repeat_distance") ?? 600,
					Biome = (string)p.Attribute("biome")
				}).ToList()
			};
		}
		foreach (XElement e in root.Elements("terrain"))
		{
			// The constructor only stores the element; the noise tree is built later, by SetSeed.
			rules.TerrainGenerators[name(e)] = new TGMCustom(e);
		}
		foreach (XElement e in root.Elements("biome"))
		{
			rules.BiomeGenerators[name(e)] = new TGMCustom(e);
		}
		WorldGenerationRules.Instance = rules;
	}

	public static void Cleanup()
	{
		WorldGenerationRules.Instance = null;
	}

	/// <summary>
	/// As an iterator, this runs Reset on the first MoveNext and not at the call.
	/// </summary>
	public static IEnumerator LoadAllXmlsCo()
	{
		Reset("rwgmixer");
		yield break;
	}

	private static string name(XElement _e)
	{
		return (string)_e.Attribute("name");
	}

	private static float number(XElement _e, string _attribute, float _default)
	{
		XAttribute a = _e.Attribute(_attribute);
		// A present attribute must parse with the invariant culture; otherwise it throws
		// FormatException.
		return a == null ? _default : float.Parse(a.Value, CultureInfo.InvariantCulture);
	}

	private static Vector2 vector(XElement _e, string _attribute)
	{
		// A missing attribute reads as (0, 0). A present one needs "a,b", or the indexing below
		// throws.
		XAttribute a = _e.Attribute(_attribute);
		if (a == null)
		{
			return Vector2.zero;
		}
		string[] parts = a.Value.Split(',');
		return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
	}

	/// <summary>Child elements as rule names with a probability, or pinned to a grid position.</summary>
	private static Dictionary<string, FilterData> filters(XElement _e, string _child)
	{
		Dictionary<string, FilterData> result = new Dictionary<string, FilterData>();
		foreach (XElement c in _e.Elements(_child))
		{
			// By default a rule gets probability 1.
			FilterData data = new FilterData { Probability = number(c, "prob", 1f) };
			if (c.Attribute("grid_position") != null)
			{
				data.HasGridPosition = true;
				data.GridPosition = vector(c, "grid_position");
				// A rule pinned to a grid position defaults to probability 0 instead, e.g.
				// grid_position alone gives 0.
				data.Probability = number(c, "prob", 0f);
			}
			// A repeated name overwrites the earlier entry.
			result[name(c)] = data;
		}
		return result;
	}

	private static Dictionary<string, float> weights(XElement _e, string _child)
	{
		// Unlike filters, a repeated name throws here, because ToDictionary rejects duplicate
		// keys.
		return _e.Elements(_child).ToDictionary(c => name(c), c => number(c, "prob", 1f));
	}
}

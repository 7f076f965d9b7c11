/*
 * Holds world-generation rule data in keyed tables reached through one static instance, and makes
 * weighted random picks from those tables. A ruleset picks a cell rule for each grid cell, a cell
 * rule picks hub and wilderness rules, and those pick prefab spawn rules, which then pick prefab
 * entries; each level looks up its result in WorldGenerationRules.Instance by key. Each chooser
 * reseeds its own generator from the seed plus a hash of the position text, so a pick depends on
 * those inputs and not on earlier calls. A prefab entry can be a filtered list that expands into
 * the spawn rule with the same name, and spawn counters limit how often an entry is offered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UniLinq;
using WorldGenerationEngine;
using WorldGenerationEngine.Utils;
using UnityEngine;

namespace WorldGenerationEngine.Input
{
    public class WorldGenerationRules
    {
        /// <summary>
        /// Backing field for Instance. It is written only through the Instance setter.
        /// </summary>
        private static WorldGenerationRules instance;
        
        public string RulesetName;
        public Dictionary<string, Ruleset> Rulesets;
        public Dictionary<string, CellRule> CellRules;
        public Dictionary<string, HubRule> HubRules;
        public Dictionary<string, WildernessRule> WildernessRules;
        public Dictionary<string, PrefabSpawnRule> PrefabSpawnRules;
        public Dictionary<string, PrefabInfo> Prefabs;
        public Dictionary<string, BiomeSpawnRule> BiomeSpawnRules;
        public Dictionary<string, HubLayout> HubLayouts;

        public Dictionary<string, TGMCustom> TerrainGenerators;
        public Dictionary<string, TGMCustom> BiomeGenerators;

        public static WorldGenerationRules Instance
        {
            get
            {
                // When no instance is set, the getter calls WorldStaticData.Reset with "rwgmixer"
                // and then returns the field as it stands after that call, so the result can still
                // be null.
                if (instance != null)
                    return instance;
                WorldStaticData.Reset("rwgmixer");
                return instance;
            }
            set
            {
                WorldGenerationRules.instance = value;
            }
        }

        /// <summary>
        /// A null RulesetName is replaced by "vanilla" and stored, so the first read changes the
        /// field. A missing table or an unknown name gives null rather than an exception.
        /// </summary>
        public Ruleset CurrentRuleset
        {
            get
            {
                if (this.RulesetName == null)
                    this.RulesetName = "vanilla";
                if (this.Rulesets == null)
                    return null;
                if (!this.Rulesets.ContainsKey(this.RulesetName))
                    return null;
                return this.Rulesets[this.RulesetName];
            }
        }

        /// <summary>
        /// A null generator name on the current ruleset is set to "vanilla" in place before the
        /// lookup. A missing ruleset, a missing table or an unknown key gives null.
        /// </summary>
        public TGMCustom CurrentTerrainGenerator
        {
            get
            {
                if (this.CurrentRuleset == null)
                    return null;
                if (this.CurrentRuleset.TerrainGenerator == null)
                    this.CurrentRuleset.TerrainGenerator = "vanilla";
                if (this.TerrainGenerators == null)
                    return null;
                if (!this.TerrainGenerators.ContainsKey(this.CurrentRuleset.TerrainGenerator))
                    return null;
                return this.TerrainGenerators[this.CurrentRuleset.TerrainGenerator];
            }
        }

        /// <summary>
        /// Follows the same steps as CurrentTerrainGenerator, but uses the ruleset's BiomeGenerator
        /// name and the BiomeGenerators table.
        /// </summary>
        public TGMCustom CurrentBiomeGenerator
        {
            get
            {
                if (this.CurrentRuleset == null)
                    return null;
                if (this.CurrentRuleset.BiomeGenerator == null)
                    this.CurrentRuleset.BiomeGenerator = "vanilla";
                if (this.BiomeGenerators == null)
                    return null;
                if (!this.BiomeGenerators.ContainsKey(this.CurrentRuleset.BiomeGenerator))
                    return null;
                return this.BiomeGenerators[this.CurrentRuleset.BiomeGenerator];
            }
        }

        /// <summary>
        /// Every table starts empty, so Count and ContainsKey lookups work before any rules are
        /// added. RulesetName stays null until CurrentRuleset falls back to "vanilla".
        /// </summary>
        public WorldGenerationRules()
        {
            this.Rulesets = new Dictionary<string, Ruleset>();
            this.CellRules = new Dictionary<string, CellRule>();
            this.HubRules = new Dictionary<string, HubRule>();
            this.WildernessRules = new Dictionary<string, WildernessRule>();
            this.PrefabSpawnRules = new Dictionary<string, PrefabSpawnRule>();
            this.Prefabs = new Dictionary<string, PrefabInfo>();
            this.BiomeSpawnRules = new Dictionary<string, BiomeSpawnRule>();
            this.HubLayouts = new Dictionary<string, HubLayout>();
            this.TerrainGenerators = new Dictionary<string, TGMCustom>();
            this.BiomeGenerators = new Dictionary<string, TGMCustom>();
        }
    }

    /// <summary>
    /// A per-entry weight with an optional fixed grid cell. Because Probability starts at 1, an
    /// entry with no explicit weight counts as 1 in every weighted sum.
    /// </summary>
    public class FilterData
    {
        public bool HasGridPosition;
        public Vector2 GridPosition;
        public float Probability = 1f;
    }

    public class Ruleset
    {
        public string Name;
        public int CellCacheSize;
        public int CellSize;
        public float CellOffset;
        public Dictionary<string, FilterData> CellRules;
        public string TerrainGenerator = "vanilla";
        public string BiomeGenerator = "vanilla";
        RandomNumberGenerator random;
        /// <summary>
        /// The first pass returns at once when an entry is pinned to this exact cell. That lookup
        /// has no ContainsKey check, so a pinned key that is missing from the global table throws.
        /// Otherwise the pass sums the weights for the draw that follows.
        /// </summary>
        public CellRule GetRandomCellRule(Vector2i _gridPos, int _seed)
        {
            // The generator is created once per ruleset and then reseeded on every call, so the
            // pick for a cell depends only on the seed and the text of the grid position.
            if (this.random == null)
                this.random = new WorldGenerationEngine.Utils.RandomNumberGenerator(_seed + _gridPos.ToString().GetHashCode());
            else
                this.random.SetSeed(_seed + _gridPos.ToString().GetHashCode());
            Vector2 gridPos = new Vector2(_gridPos.x, _gridPos.y);
            double totalWeight = 0.0;
            foreach(KeyValuePair<string, FilterData> cellRule in this.CellRules)
            {
                FilterData data = cellRule.Value;
                if (data.HasGridPosition && data.GridPosition == gridPos)
                    return WorldGenerationRules.Instance.CellRules[cellRule.Key];
                totalWeight += data.Probability;
            }
            // An empty table, or weights that sum to zero, gives null. This also keeps the
            // division below from dividing by zero.
            if (totalWeight == 0.0)
                return null;
            double cumulativeWeight = 0.0;
            double draw = this.random.NextDouble();
            foreach (KeyValuePair<string, FilterData> cellRule in this.CellRules)
            {
                FilterData data = cellRule.Value;
                // A cumulative weighted pick with one random number for the whole walk. For
                // example, weights 1 and 1 give cumulative bounds 0.5 and 1.0.
                cumulativeWeight += data.Probability / totalWeight;
                // A key missing from the global CellRules table is skipped, and since later bounds
                // only grow, the next existing key is returned. For example, with missing A and
                // existing B weighted 1 and 1, a draw of 0.3 skips A and returns B at bound 1.0.
                if (draw < cumulativeWeight && WorldGenerationRules.Instance.CellRules.ContainsKey(cellRule.Key))
                    return WorldGenerationRules.Instance.CellRules[cellRule.Key];
            }
            return null;
        }
    }

    public class CellRule
    {
        public string Name;
        public Vector2 CavesMinMax;
        public BlockValue PathMaterial;
        public int PathRadius;
        public Dictionary<string, float> HubRules;
        public Dictionary<string, float> WildernessRules;
        RandomNumberGenerator random;
        

        /// <summary>
        /// Uses the same cumulative weighted walk as GetRandomCellRule, with the float values as
        /// weights and no pinned positions. The seed mixes in the position's culture-invariant
        /// text.
        /// </summary>
        public HubRule GetRandomHubRule(Vector2 _pos, int _seed)
        {
            if (this.random == null)
                this.random = new WorldGenerationEngine.Utils.RandomNumberGenerator(_seed + _pos.ToCultureInvariantString().GetHashCode());
            else
                this.random.SetSeed(_seed + _pos.ToCultureInvariantString().GetHashCode());
            double totalWeight = 0.0;
            foreach (KeyValuePair<string, float> hubRule in this.HubRules)
                totalWeight += hubRule.Value;
            if (totalWeight == 0.0)
                return null;
            double cumulativeWeight = 0.0;
            double draw = this.random.NextDouble();
            foreach (KeyValuePair<string, float> hubRule in this.HubRules)
            {
                cumulativeWeight += hubRule.Value / totalWeight;
                if (draw < cumulativeWeight && WorldGenerationRules.Instance.HubRules.ContainsKey(hubRule.Key))
                    return WorldGenerationRules.Instance.HubRules[hubRule.Key];
            }
            return null;
        }

        public WildernessRule GetRandomWildernessRule(Vector2 _pos, int _seed)
        {
            // When the global table holds exactly one wilderness rule, that rule is returned at
            // once, even if this cell lists no weight for it.
            if(WorldGenerationRules.Instance.WildernessRules.Count == 1)
                foreach(KeyValuePair<string, WildernessRule> kvp in WorldGenerationRules.Instance.WildernessRules)
                    return kvp.Value;

            // A null or empty local map gives null before the generator is touched, so such a call
            // leaves the generator's seed as it was.
            if (this.WildernessRules == null || this.WildernessRules.Count==0)
                return null;

            if (this.random == null)
                this.random = new WorldGenerationEngine.Utils.RandomNumberGenerator(_seed + _pos.ToCultureInvariantString().GetHashCode());
            else
                this.random.SetSeed(_seed + _pos.ToCultureInvariantString().GetHashCode());
            // From here the weighted walk matches GetRandomHubRule: missing keys are skipped, and
            // a zero total gives null.
            double totalWeight = 0.0;
            foreach (KeyValuePair<string, float> wildernessRule in this.WildernessRules)
                totalWeight += wildernessRule.Value;
            if (totalWeight == 0.0)
                return null;
            double cumulativeWeight = 0.0;
            double draw = this.random.NextDouble();
            foreach (KeyValuePair<string, float> wildernessRule in this.WildernessRules)
            {
                cumulativeWeight += wildernessRule.Value / totalWeight;
                if (draw < cumulativeWeight && WorldGenerationRules.Instance.WildernessRules.ContainsKey(wildernessRule.Key))
                    return WorldGenerationRules.Instance.WildernessRules[wildernessRule.Key];
            }
            return null;
        }
    }


    public class StreetGenerationData
    {
        public int Level;
        public int LengthMultiplier;
        public string Axiom;
        public Dictionary<string, string> Rules;
        public string[] AltCommands;
    }
    
    public class HubRule
    {
        public string Name;
        public Vector2 WidthMinMax;
        public Vector2 HeightMinMax;
        public BlockValue PathMaterial;
        public int PathRadius;
        public StreetGenerationData StreetGenData;
        public string HubLayoutName = null;
        public string TownshipType = "city";
        public float DowntownZoningPerc = 0.35f;

        RandomNumberGenerator random;

        /// <summary>
        /// Both a null name and an empty name count as having no layout.
        /// </summary>
        public bool HasHubLayout
        {
            get
            {
                return this.HubLayoutName != null && this.HubLayoutName.Length > 0;
            }
        }

        public Dictionary<string, FilterData> PrefabSpawnRules;

        /// <summary>
        /// Draws a spawn rule by FilterData.Probability in a cumulative walk. GridPosition is
        /// ignored at this level, and keys missing from the global PrefabSpawnRules table are
        /// passed over.
        /// </summary>
        public PrefabSpawnRule GetRandomPrefabSpawnRule(Vector2 _pos, int _seed)
        {
            if (this.random == null)
                this.random = new WorldGenerationEngine.Utils.RandomNumberGenerator(_seed + _pos.ToCultureInvariantString().GetHashCode());
            else
                this.random.SetSeed(_seed + _pos.ToCultureInvariantString().GetHashCode());
            double totalWeight = 0.0;
            foreach (KeyValuePair<string, FilterData> prefabSpawnRule in this.PrefabSpawnRules)
                totalWeight += prefabSpawnRule.Value.Probability;
            if (totalWeight == 0.0)
                return null;
            double cumulativeWeight = 0.0;
            double draw = this.random.NextDouble();
            foreach (KeyValuePair<string, FilterData> prefabSpawnRule in this.PrefabSpawnRules)
            {
                cumulativeWeight += prefabSpawnRule.Value.Probability / totalWeight;
                if (draw < cumulativeWeight && WorldGenerationRules.Instance.PrefabSpawnRules.ContainsKey(prefabSpawnRule.Key))
                    return WorldGenerationRules.Instance.PrefabSpawnRules[prefabSpawnRule.Key];
            }
            return null;
        }
    }

    public class WildernessRule
    {
        public string Name;
        public Vector2 SpawnMinMax;
        public BlockValue PathMaterial;
        public int PathRadius;
        public Dictionary<string, FilterData> PrefabSpawnRules;
        RandomNumberGenerator random;

        /// <summary>
        /// Behaves the same as HubRule.GetRandomPrefabSpawnRule, with this wilderness rule's own
        /// generator and weight table.
        /// </summary>
        public PrefabSpawnRule GetRandomPrefabSpawnRule(Vector2 _pos, int _seed)
        {
            if (this.random == null)
                this.random = new WorldGenerationEngine.Utils.RandomNumberGenerator(_seed + _pos.ToCultureInvariantString().GetHashCode());
            else
                this.random.SetSeed(_seed + _pos.ToCultureInvariantString().GetHashCode());
            double totalWeight = 0.0;
            foreach (KeyValuePair<string, FilterData> prefabSpawnRule in this.PrefabSpawnRules)
                totalWeight += prefabSpawnRule.Value.Probability;
            if (totalWeight == 0.0)
                return null;
            double cumulativeWeight = 0.0;
            double draw = this.random.NextDouble();
            foreach (KeyValuePair<string, FilterData> prefabSpawnRule in this.PrefabSpawnRules)
            {
                cumulativeWeight += prefabSpawnRule.Value.Probability / totalWeight;
                if(draw < cumulativeWeight && WorldGenerationRules.Instance.PrefabSpawnRules.ContainsKey(prefabSpawnRule.Key))
                    return WorldGenerationRules.Instance.PrefabSpawnRules[prefabSpawnRule.Key];
            }
            return null;
        }
    }

    public class PrefabSpawnRule
    {
        public string Name;
        public List<PrefabInfo> prefabs;
        RandomNumberGenerator random;

        /// <summary>
        /// Clears the counter on every entry. A filtered entry also clears the entries of the spawn
        /// rule that shares its name.
        /// </summary>
        public void ResetPrefabCounters()
        {
            for (int i = 0; i < prefabs.Count; i++)
                prefabs[i].ResetCounters();
        }

        /// <summary>
        /// The generator is reseeded here before the candidate list is built, and the draw in
        /// getRandomPrefabFromList uses that generator. All filter arguments are passed on
        /// unchanged.
        /// </summary>
        public PrefabInfo GetRandomPrefab(Vector2 _pos, int _seed, string township="", string lotType="", string biomeName="", Vector2 lotSize = default(Vector2), int maxHeight=255, List<Lot> lots = null)
        {
            if (this.random == null)
                this.random = new WorldGenerationEngine.Utils.RandomNumberGenerator(_seed + _pos.ToCultureInvariantString().GetHashCode());
            else
                this.random.SetSeed(_seed + _pos.ToCultureInvariantString().GetHashCode());

            return this.getRandomPrefabFromList(GetPrefabs(township, lotType, biomeName, lotSize, maxHeight, lots, _pos), _pos, _seed, township, lotType, biomeName, lotSize, maxHeight, lots);
        }

        PrefabInfo getRandomPrefabFromList(List<PrefabInfo> validPrefabs, Vector2 pos, int seed, string township, string lotType, string biomeName, Vector2 lotSize, int maxHeight = 255, List<Lot> lots = null)
        {
            // Weights become whole hundredths, truncated. For example, Prob 0.333 adds 33 and Prob
            // 0.004 adds nothing, so such an entry can be chosen only by the trader rule below.
            int totalProb = 0;
            PrefabInfo pi = null;
            foreach (PrefabInfo prefab in validPrefabs)
            {
                totalProb += (int)(prefab.Prob * 100);
            }
            // OrderBy is a stable sort, so entries whose names contain "trader" move to the front
            // while the rest keep their order. The total computed above does not change with
            // order.
            validPrefabs = validPrefabs.OrderBy(x => x.Name.Contains("trader") ? 0 : 1).ToList();
            int draw = this.random.NextInt(0, totalProb);
            int cumulativeProb = 0;
            foreach (PrefabInfo prefab in validPrefabs)
            {
                cumulativeProb += (int)(prefab.Prob * 100);
                // One draw from 0 to totalProb walks the cumulative weights. With weights 0.5 and
                // 0.3, totalProb is 80, and the first entry takes draws 0 to 49.
                if (draw < cumulativeProb || prefab.Name.Contains("trader"))
                {
                    // A plain entry returns itself here. A filtered entry draws again among the
                    // entries of its own spawn rule. An empty candidate list never enters the
                    // loop, so the method returns null.
                    pi = prefab.GetRandomPrefab(pos, seed, township, lotType, biomeName, lotSize, maxHeight, lots);
                    break;
                }
            }
            return pi;
        }

        /// <summary>
        /// Entries that have reached MaxCount are left out. Each remaining entry adds what its own
        /// GetPrefabs returns: itself if it passes the filters, or, for a filtered list, its
        /// matching sub-entries.
        /// </summary>
        public List<PrefabInfo> GetPrefabs(string _township, string _lotType, string _biomeName, Vector2 _lotSize, int _maxHeight, List<Lot> _lots = null, Vector2 _pos = default(Vector2))
        {
            List<PrefabInfo> validPrefabs = new List<PrefabInfo>();
            foreach (PrefabInfo prefab in prefabs)
            {
                if (prefab.SpawnedCount < prefab.MaxCount)
                {
                    validPrefabs.AddRange(prefab.GetPrefabs(_township, _lotType, _biomeName, _lotSize, _maxHeight, _lots, _pos));
                }
            }
            return validPrefabs;
        }
    }

    public struct PrefabGroup
    {
        public LotData[] Lots;
        public PathData[] Paths;
        public Rect Area;
       
        public class LotData
        {
            public string Name;
            public Rect Area;
            public int RotationToRoad;
        }

        public class PathData
        {
            public Vector2 PointA;
            public Vector2 PointB;
            public float Radius;
            public string Material;
        }
    }

    public class PrefabInfo
    {
        public string Name;
        public float Prob;
        int spawnedCount = 0;
        /// <summary>
        /// A filtered list always reports 0 and ignores writes, so counts live on the entries it
        /// expands to. Its own MaxCount check passes whenever MaxCount is above zero.
        /// </summary>
        public int SpawnedCount
        {
            get
            {
                if (FilteredList)
                    return 0;
                else
                    return spawnedCount;
            }
            set
            {
                if (!FilteredList)
                    spawnedCount = value;
            }
        }
        /// <summary>
        /// Compared below as a squared distance, so the default means 600 × 600 = 360000.
        /// </summary>
        public int MinRepeatDistance = 600;
        public bool FilteredList;
        public bool IsPrefabGroup = false;
        public string Biome;
        public int MinCount;
        public int MaxCount;
        RandomNumberGenerator random;
        Prefab p;

        /// <summary>
        /// For a filtered entry, the spawn rule with the same Name is indexed directly, so that
        /// rule must exist in the global table.
        /// </summary>
        public void ResetCounters()
        {
            if (FilteredList)
            {
                spawnedCount = 0;
                for (int i = 0; i < WorldGenerationRules.Instance.PrefabSpawnRules[Name].prefabs.Count; i++)
                    WorldGenerationRules.Instance.PrefabSpawnRules[Name].prefabs[i].ResetCounters();
            }
            else
                spawnedCount = 0;
        }

        /// <summary>
        /// The cached prefab is cleared first, so p holds only what this call loads.
        /// </summary>
        public List<PrefabInfo> GetPrefabs(string _township, string _lotType, string _biomeName, Vector2 _lotSize, int _maxHeight, List<Lot> _lots = null, Vector2 _pos = default(Vector2))
        {
            List<PrefabInfo> validPrefabs = new List<PrefabInfo>();
            this.p = null;
            if (FilteredList)
            {
                foreach (PrefabInfo prefab in WorldGenerationRules.Instance.PrefabSpawnRules[Name].prefabs)
                {
                    if(prefab.SpawnedCount<prefab.MaxCount)
                        validPrefabs.AddRange(prefab.GetPrefabs(_township, _lotType, _biomeName, _lotSize, _maxHeight, _lots, _pos));
                }
                // The least spawned prefabs come first.
                validPrefabs = validPrefabs.OrderBy(x => x.SpawnedCount).ToList();
                return validPrefabs;
            }
            else
            {
                // The MaxCount limit applies everywhere except in the "wilderness" township, where
                // only names containing "trader" stay limited. For example, in the wilderness an
                // entry named "cabin" with count 5 and max 2 passes, but "trader_x" is excluded.
                if (this.SpawnedCount >= this.MaxCount && (_township!="wilderness" || this.Name.Contains("trader")))
                    return validPrefabs;

                // If the prefab decorator finds no prefab under this name, the entry is excluded.
                this.p = GenerationRules.Instance.PrefabDecorator.GetPrefab(this.Name, false, false, true);
                if (p == null)
                    return validPrefabs;
                // The township, zone and biome filters each apply only when the argument is
                // non-empty and the prefab lists at least one allowed value. Only the argument is
                // lowercased; for example, "City" must appear as "city".
                if (!string.IsNullOrEmpty(_township) && this.p.GetAllowedTownships().Length > 0 && !this.p.GetAllowedTownships().Contains(_township.ToLower()))
                    return validPrefabs;
                if (!string.IsNullOrEmpty(_lotType) && this.p.GetAllowedZones().Length > 0 && !this.p.GetAllowedZones().Contains(_lotType.ToLower()))
                    return validPrefabs;
                if (!string.IsNullOrEmpty(_biomeName) && this.p.GetAllowedBiomes().Length > 0 && !this.p.GetAllowedBiomes().Contains(_biomeName.ToLower()))
                    return validPrefabs;
                // A zero lot size turns off the size check. Both footprint sides, x and z, must
                // fit within both lot sides, so a 30 by 60 lot accepts a 25 by 28 prefab but
                // rejects 25 by 40.
                if (_lotSize != new Vector2())
                {
                    if (this.p.size.x > _lotSize.x || this.p.size.x > _lotSize.y || this.p.size.z > _lotSize.x || this.p.size.z > _lotSize.y)
                        return validPrefabs;
                }
                // Height is checked against _maxHeight, which defaults to 255 in the callers.
                if (this.p.size.y > _maxHeight)
                    return validPrefabs;
                // The repeat-distance check runs only when both a lot list and a non-zero position
                // are given.
                if (_lots != null)
                {
                    if (_pos != new Vector2())
                    {
                        for (int index = 0; index < _lots.Count; ++index)
                        {
                            string lotPrefabName = _lots[index].PrefabInstance.filename.ToLower();
                            // The lowercased lot filename is compared with Name as stored. Any
                            // trader lot counts against any trader entry.
                            if (lotPrefabName.Equals(this.Name) || (this.Name.Contains("trader") && lotPrefabName.Contains("trader")))
                            {
                                // Squared distance avoids a square root. A same-name lot 500 away
                                // gives 250000, which is below 360000, so the entry is rejected.
                                float dist = _pos.DistanceSqr(_lots[index].WorldSpawnCenter);
                                if (dist < this.MinRepeatDistance * this.MinRepeatDistance)
                                {
                                    return validPrefabs;
                                }
                            }
                        }
                    }
                }
            }
            // Only an entry that passes every check offers itself as a candidate.
            validPrefabs.Add(this);
            return validPrefabs;
        }

        /// <summary>
        /// A plain entry returns itself without running any filter. A filtered entry gives null
        /// when no spawn rule has its name; otherwise it draws among that rule's filtered entries.
        /// </summary>
        public PrefabInfo GetRandomPrefab(Vector2 pos, int seed, string township = "", string lotType = "", string biomeName = "", Vector2 lotSize = default(Vector2), int _maxHeight = 255, List<Lot> lots = null)
        {
            if (!this.FilteredList)
                return this;
            else
            {
                if (!WorldGenerationRules.Instance.PrefabSpawnRules.ContainsKey(this.Name))
                    return null;
                return this.getRandomPrefabFromList(this.GetPrefabs(township, lotType, biomeName, lotSize, _maxHeight, lots, pos), pos, seed, township, lotType, biomeName, lotSize, _maxHeight, lots);
            }
        }

        PrefabInfo getRandomPrefabFromList(List<PrefabInfo> validPrefabs, Vector2 pos, int seed, string township, string lotType, string biomeName, Vector2 lotSize, int maxHeight, List<Lot> lots = null)
        {
            // The entry's name joins the seed and position, so this nested draw does not repeat the
            // caller's sequence of random numbers.
            if (this.random == null)
                this.random = new WorldGenerationEngine.Utils.RandomNumberGenerator(seed + (this.Name + pos.ToCultureInvariantString()).GetHashCode());
            else
                this.random.SetSeed(seed + (this.Name + pos.ToCultureInvariantString()).GetHashCode());

            // The weighting and the trader-first walk below match
            // PrefabSpawnRule.getRandomPrefabFromList. The stable sort keeps the
            // least-spawned-first order within the trader and non-trader groups.
            int totalProb = 0;
            PrefabInfo pi = null;
            foreach (PrefabInfo prefab in validPrefabs)
            {
                totalProb += (int)(prefab.Prob * 100);
            }
            validPrefabs = validPrefabs.OrderBy(x => x.Name.Contains("trader") ? 0 : 1).ToList();
            int draw = this.random.NextInt(0, totalProb);
            int cumulativeProb = 0;
            foreach (PrefabInfo prefab in validPrefabs)
            {
                cumulativeProb += (int)(prefab.Prob * 100);
                if (draw < cumulativeProb || prefab.Name.Contains("trader"))
                {
                    // Recursing through GetRandomPrefab lets a chosen entry that is itself a
                    // filtered list expand once more.
                    pi = prefab.GetRandomPrefab(pos, seed, township, lotType, biomeName, lotSize, maxHeight, lots);
                    break;
                }
            }
            return pi;
        }
    }

    public class BiomeSpawnRule
    {
        public string Name;
        public List<UnityEngine.Vector2> BiomeGenRanges;
        public List<UnityEngine.Vector2> DistanceFromCenterRanges;
        public List<UnityEngine.Vector2> TerrainGenRanges;
        public float probability;
    }

    public class HubLayout
    {
        public string Name;
        public string TownshipType;
        public List<StreetInfo> Streets;
        public List<LotInfo> Lots;

        public struct LotInfo
        {
            public string Name;
            public Vector2 Position;
            public Vector2 Size;
            public int RotationFromNorth;
            public string PrefabName;
            public string Zoning;
            public string Condition;
            public string Age;
        }

        public struct StreetInfo
        {
            public string Name;
            public Vector2 StartPoint;
            public Vector2 EndPoint;            
            public BlockValue PathMaterial;
            public int PathRadius;
        }
    }

    public class PrefabLoader
    {
        List<Prefab> AllPrefabs = new List<Prefab>();

        public PrefabLoader()
        {
            {
                List<string> ext = new List<string>() { ".xml" };
                // Only the top level of Data/Prefabs is scanned. The extension must equal ".xml"
                // exactly by default string comparison, so a file ending ".XML" is skipped.
                List<string> files = Directory.GetFiles(global::Utils.GetGameDir("Data/Prefabs"), "*.*", SearchOption.TopDirectoryOnly).Where(s => ext.Contains(System.IO.Path.GetExtension(s))).ToList();
                for (int i = 0; i < files.Count; i++)
                {
                    string name = System.IO.Path.GetFileName(files[i]);
                    // The name is cut at the first dot, so "house.v2.xml" loads as "house".
                    name = name.Remove(name.IndexOf('.'));
                    Prefab p = new Prefab();
                    p.Load(name, false, false, true);
                    // A prefab is kept only if it lists at least one allowed zone and none of
                    // those zones is NavOnly, BiomeOnly or DevOnly.
                    if (p.GetAllowedZones().Length > 0 && !p.GetAllowedZones().Contains("NavOnly") && !p.GetAllowedZones().Contains("BiomeOnly") && !p.GetAllowedZones().Contains("DevOnly"))
                    {
                        AllPrefabs.Add(p);
                        
                    }
                }
            }
        }
    }
}

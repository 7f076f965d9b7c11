/*
 * Builds a tree of noise modules from XML by reflection and samples it. SetSeed must run before
 * any GetValue, because it builds the tree: build maps each element name to a module type, creates
 * the module, sets each attribute on the public field or property of that name, and builds each
 * child element into a module-valued member. After each module's members are set, prepare passes
 * it the seed and world size and records stamps and caches. InitializeStampCache then loads the
 * recorded stamps and fills the caches, one item per step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using LibNoise;
using UnityEngine;

namespace WorldGenerationEngine.Input
{
    /// <summary>
    /// A terrain or biome generator: a tree of noise modules read from an element of rwgmixer.xml.
    /// An element is a module, an attribute sets the module field of that name, and a child named
    /// after a module field holds the module for that field. SetSeed builds the tree for the seed
    /// and world size. Terrain values (0..1) come out as heights of 0..255 world units; a biome
    /// generator's values are biome ids.
    /// </summary>
    public class TGMCustom
    {
        /// <summary>
        /// Only these element names are accepted by build; any other name throws a FormatException
        /// that names the generator.
        /// </summary>
        private static readonly Dictionary<string, Type> moduleTypes = new Dictionary<string, Type>
        {
            { "stamp", typeof(NoiseFromStamp) },
            { "stamp_input", typeof(StampHeightInput) },
            { "blur", typeof(Blur) },
            { "blender", typeof(Blender) },
            { "max", typeof(MaxValue) },
            { "cache", typeof(NoiseCache) },
            { "biome_mapper", typeof(BiomeOutputMapper) },
            { "fast_noise", typeof(FastNoise) }
        };

        private readonly XElement definition;

        /// <summary>
        /// Emptied and refilled at each SetSeed, so a reseed keeps no modules from the old tree.
        /// </summary>
        private readonly List<NoiseFromStamp> stamps = new List<NoiseFromStamp>();

        private readonly List<NoiseCache> caches = new List<NoiseCache>();

        /// <summary>
        /// Null until SetSeed runs, so GetValue before then throws a NullReferenceException.
        /// </summary>
        private IModule root;

        private int seed;

        public int WaterLevel;

        /// <summary>
        /// Read only by prepare, so a change takes effect at the next SetSeed.
        /// </summary>
        public int WorldSize = 8192;

        /// <summary>
        /// True from the first step of InitializeStampCache until its last step.
        /// </summary>
        public bool CACHINGDATA;

        public TGMCustom(XElement _definition)
        {
            definition = _definition;
            // A missing water_level attribute gives 0; a value that is not an integer throws here.
            WaterLevel = (int?)_definition.Attribute("water_level") ?? 0;
        }

        /// <summary>Height in world units at world (x, y).</summary>
        public float GetValue(int _x, int _y)
        {
            // Scales the root value from 0..1 to 0..255 and clamps it, e.g. 0.5 gives 127.5 and
            // 1.2 gives 255. World y goes to the module's z axis, and the sample height is 0.
            return Mathf.Clamp((float)root.GetValue(_x, 0, _y) * 255f, 0f, 255f);
        }

        /// <summary>The value at world (x, y); _z is the height the modules sample at.</summary>
        public double GetValue(int _x, int _y, int _z)
        {
            // World y feeds the module's z and _z feeds its y, the same axis swap as the float
            // overload.
            return root.GetValue(_x, _z, _y);
        }

        public void ClearCaches()
        {
            // Only stamp caches are cleared; data held by NoiseCache modules stays.
            foreach (NoiseFromStamp stamp in stamps)
            {
                stamp.ClearCache();
            }
        }

        public void SetSeed(int _seed)
        {
            seed = _seed;
            stamps.Clear();
            caches.Clear();
            // Only the definition's first child element becomes the root; later children are
            // ignored, and a definition with no children throws an InvalidOperationException.
            root = build(definition.Elements().First());
        }

        /// <summary>Loads the stamps and fills the caches of the tree built by SetSeed.</summary>
        public IEnumerator InitializeStampCache()
        {
            CACHINGDATA = true;
            foreach (NoiseFromStamp stamp in stamps)
            {
                stamp.InitNoCoroutine(true);
                // Yielding after each item lets the caller spread loading over frames;
                // ThreadManager.RunCoroutineSync can run it all at once instead.
                yield return null;
            }
            foreach (NoiseCache cache in caches)
            {
                cache.CacheData();
                yield return null;
            }
            CACHINGDATA = false;
        }

        private IModule build(XElement _e)
        {
            Type type;
            if (!moduleTypes.TryGetValue(_e.Name.LocalName, out type))
            {
                throw new FormatException("Unknown noise module '" + _e.Name.LocalName + "' in generator " + (string)definition.Attribute("name"));
            }
            IModule module;
            if (type == typeof(FastNoise))
            {
                // Each FastNoise is seeded with the generator seed plus its SeedAdditive, e.g.
                // seed 100 with SeedAdditive 7 gives 107, so noises in the same tree differ.
                module = new FastNoise(seed + ((int?)_e.Attribute("SeedAdditive") ?? 0));
            }
            else if (type == typeof(BiomeOutputMapper))
            {
                // A biome mapper takes its range list from its range children instead of through
                // reflection. min and max parse in the invariant culture, and an id that is not a
                // BiomeIDs name throws.
                module = new BiomeOutputMapper(null)
                {
                    BiomeRanges = _e.Elements("range").Select(r => new BiomeMapperNode.BiomeRange
                    {
                        ID = (BiomeOutputMapper.BiomeRange.BiomeIDs)Enum.Parse(typeof(BiomeOutputMapper.BiomeRange.BiomeIDs), (string)r.Attribute("id")),
                        Range = new Vector2(parse((string)r.Attribute("min")), parse((string)r.Attribute("max")))
                    }).ToList()
                };
            }
            else
            {
                module = (IModule)Activator.CreateInstance(type);
            }
            foreach (XAttribute attribute in _e.Attributes())
            {
                // SeedAdditive is skipped on FastNoise because the constructor has already used it
                // for the seed.
                if (!(module is FastNoise) || attribute.Name != "SeedAdditive")
                {
                    set(module, attribute.Name.LocalName, attribute.Value);
                }
            }
            // Each child that is not a range names a member and holds one module element. Only
            // that element's first child is built, and a slot with no child throws.
            foreach (XElement slot in _e.Elements().Where(c => c.Name != "range"))
            {
                setMember(module, slot.Name.LocalName, build(slot.Elements().First()));
            }
            // prepare runs after the attributes are set, so the values it writes replace XML
            // attributes of the same name; for example, a stamp's Frequency always ends up as 1.
            prepare(module);
            return module;
        }

        /// <summary>Hands the seed and the world size to the modules that take them.</summary>
        private void prepare(IModule _module)
        {
            NoiseFromStamp stamp = _module as NoiseFromStamp;
            if (stamp != null)
            {
                // One stamp cell spans the world: the stamp's 8192 units are scaled onto WorldSize.
                float scale = WorldSize / (float)NoiseFromStamp.WorldSize;
                // If NoiseFromStamp.WorldSize is 8192, a WorldSize of 4096 gives a scale of 0.5
                // and offsets of -0.5 on both axes, and 8192 gives a scale of 1 and offsets of 0.
                stamp.Frequency = 1f;
                stamp.MinScale = stamp.MaxScale = scale;
                stamp.MinOffset = stamp.MaxOffset = new Vector2(scale - 1f, scale - 1f);
                stamp.SetSeed(seed);
                // Recorded here so that ClearCaches and InitializeStampCache reach this stamp.
                stamps.Add(stamp);
            }
            StampHeightInput input = _module as StampHeightInput;
            if (input != null)
            {
                input.SetSeed(seed);
            }
            Blur blur = _module as Blur;
            if (blur != null)
            {
                blur.WorldSize = WorldSize;
            }
            NoiseCache cache = _module as NoiseCache;
            if (cache != null)
            {
                cache.WorldSize = WorldSize;
                // Recorded here so that InitializeStampCache fills this cache.
                caches.Add(cache);
            }
        }

        private static float parse(string _s)
        {
            // The invariant culture keeps "0.5" meaning one half whatever the machine's locale is.
            return float.Parse(_s, CultureInfo.InvariantCulture);
        }

        private static void set(object _module, string _name, string _value)
        {
            Type type = memberType(_module, _name);
            object value;
            if (type == typeof(string[]))
            {
                // Lists are split on commas with each item trimmed; empty items are kept, unlike
                // in Prefab's list helper.
                value = _value.Split(',').Select(s => s.Trim()).ToArray();
            }
            else if (type == typeof(Vector2))
            {
                string[] parts = _value.Split(',');
                // A Vector2 is written "x,y", e.g. "0.2, 0.8". A single value throws
                // IndexOutOfRangeException, and values past the second are ignored.
                value = new Vector2(parse(parts[0]), parse(parts[1]));
            }
            else if (type.IsEnum)
            {
                // Enum names match regardless of case.
                value = Enum.Parse(type, _value, true);
            }
            else
            {
                // All other member types go through Convert.ChangeType in the invariant culture,
                // so int, float, double and bool parse from text, and a member type that cannot be
                // converted from a string throws.
                value = Convert.ChangeType(_value, type, CultureInfo.InvariantCulture);
            }
            setMember(_module, _name, value);
        }

        private static MemberInfo member(object _module, string _name)
        {
            // Names match regardless of case, and only public instance fields and properties
            // count, so a method with the same name is passed over; the first match is used.
            MemberInfo m = _module.GetType().GetMember(_name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase).FirstOrDefault(i => i is FieldInfo || i is PropertyInfo);
            if (m == null)
            {
                throw new FormatException(_module.GetType().Name + " has no field " + _name);
            }
            return m;
        }

        private static Type memberType(object _module, string _name)
        {
            MemberInfo m = member(_module, _name);
            // member returns only a field or a property, so the property cast holds whenever the
            // member is not a field.
            return m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType;
        }

        private static void setMember(object _module, string _name, object _value)
        {
            MemberInfo m = member(_module, _name);
            if (m is FieldInfo)
            {
                ((FieldInfo)m).SetValue(_module, _value);
            }
            else
            {
                ((PropertyInfo)m).SetValue(_module, _value);
            }
        }
    }
}

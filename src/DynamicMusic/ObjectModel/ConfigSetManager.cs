/*
 * Configuration types where a config set maps threat levels to per-layer settings, and each layer
 * maps byte keys to placement types.
 */
using LogLibrary;
using MusicUtils.Enums;
using System.Collections.Generic;

namespace DynamicMusic.ObjectModel
{
    public class ConfigSet : EnumDictionary<ThreatLevelType, ThreatLevelConfig>
    {
        public static Dictionary<int, ConfigSet> AllConfigSets = new Dictionary<int, ConfigSet>();

        public static void Cleanup()
        {
            // Clearing keeps the same dictionary instance, so any held references stay valid.
            AllConfigSets?.Clear();
        }


    }

    public class ThreatLevelConfig : Dictionary<LayerType, LayerConfig> {}

    public class LayerConfig : Dictionary<byte, PlacementType> { }

}

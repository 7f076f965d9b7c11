/*
 * Converts a value from another noise module into a biome ID, returned as a double, by finding
 * which numeric range contains it. GetValue first samples SourceModule at the given point. It then
 * scans BiomeRanges if that list is set, and BiomeRanges2 otherwise. If nothing matches, it
 * returns Invalid (0).
 */
using LibNoise;
using System.Collections.Generic;
using UnityEngine;

namespace WorldGenerationEngine.Input
{
    public class BiomeOutputMapper : IModule
    {
        public IModule SourceModule;
        public List<BiomeMapperNode.BiomeRange> BiomeRanges;
        /// <summary>
        /// Consulted only when BiomeRanges is null; a non-null BiomeRanges with no match does not
        /// fall through to this list.
        /// </summary>
        public List<BiomeRange> BiomeRanges2;

        public struct BiomeRange
        {
            public enum BiomeIDs : byte
            {
                Invalid = 0,
                Snow = 1,
                PineForest = 3,
                Desert = 5,
                Wasteland = 8,
                BurntForest = 9,
            }
            public BiomeIDs ID;
            /// <summary>
            /// x is the inclusive lower bound and y the exclusive upper bound, so Range (0.2, 0.5)
            /// matches 0.2 but not 0.5.
            /// </summary>
            public Vector2 Range;
        }


        public BiomeOutputMapper(IModule _sourceModule)
        {
            this.SourceModule = _sourceModule;
        }

        public double GetValue(double x, double y, double z)
        {
            double source = this.SourceModule.GetValue(x, y, z);
            if (BiomeRanges != null)
            {
                for (int i = 0; i < BiomeRanges.Count; i++)
                {
                    // The first matching entry wins, so overlapping ranges resolve by list order.
                    if (source >= BiomeRanges[i].Range.x && source < BiomeRanges[i].Range.y)
                    {
                        return (byte)BiomeRanges[i].ID;
                    }
                }
            }
            else if (BiomeRanges2 != null)
            {
                for (int i = 0; i < BiomeRanges2.Count; i++)
                {
                    if (source >= BiomeRanges2[i].Range.x && source < BiomeRanges2[i].Range.y)
                    {
                        return (byte)BiomeRanges2[i].ID;
                    }
                }
            }
            // Reached when neither list is set or no range contains the source value.
            return (byte)BiomeRange.BiomeIDs.Invalid;
        }
    }
}

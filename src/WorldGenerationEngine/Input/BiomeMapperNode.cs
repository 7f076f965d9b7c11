using UnityEngine;

namespace WorldGenerationEngine.Input
{
    /// <summary>A biome generator node that maps bands of its source's value to biome ids.</summary>
    public class BiomeMapperNode
    {
        public struct BiomeRange
        {
            public BiomeOutputMapper.BiomeRange.BiomeIDs ID;

            public Vector2 Range;
        }
    }
}

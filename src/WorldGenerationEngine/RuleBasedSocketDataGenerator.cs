using System.Collections.Generic;

namespace WorldGenerationEngine
{
    /// <summary>
    /// Runs a list of socket rules over the grid. Biomes holds the five biome ids that
    /// GenerationManager sets, in the order snow, desert, pine forest, wasteland, burnt forest.
    /// </summary>
    public class RuleBasedSocketDataGenerator
    {
        public static List<byte> Biomes = new List<byte>();

        private readonly List<SocketRule> rules;

        public RuleBasedSocketDataGenerator(List<SocketRule> _rules)
        {
            rules = _rules;
        }

        /// <summary>Inits and pre-processes every rule, runs _passes passes of each, then post-processes.</summary>
        public void Run(int _passes)
        {
            Biomes = new List<byte> { GenerationManager.SNOW, GenerationManager.DESERT, GenerationManager.PINE_FOREST, GenerationManager.WASTELAND, GenerationManager.BURNT_FOREST };
            foreach (SocketRule rule in rules)
            {
                rule.Init();
                rule.PreProcess();
            }
            for (int i = 0; i < _passes; i++)
            {
                foreach (SocketRule rule in rules)
                {
                    rule.Pass();
                }
            }
            foreach (SocketRule rule in rules)
            {
                rule.PostProcess();
            }
        }
    }
}

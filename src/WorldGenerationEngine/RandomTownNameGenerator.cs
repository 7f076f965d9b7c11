using WorldGenerationEngine.Utils;

namespace WorldGenerationEngine
{
    /// <summary>Makes a town's name from a number: the same number gives the same name.</summary>
    public class RandomTownNameGenerator
    {
        private static readonly string[] first = { "Bright", "Cold", "Deer", "Eagle", "Fair", "High", "Lone", "Mud", "New", "Old", "Rose", "Spring", "West", "White" };

        private static readonly string[] second = { "bridge", "burg", "crossing", "falls", "haven", "port", "ville", "water", "well" };

        public string GetName(int _seed)
        {
            RandomNumberGenerator random = new RandomNumberGenerator(_seed);
            return first[random.NextInt(0, first.Length)] + second[random.NextInt(0, second.Length)];
        }
    }
}

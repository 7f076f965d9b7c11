/*
 * Builds a county name from one index into the 26 × 12 = 312 pairs of a prefix and a suffix, drawn
 * from a generator seeded with the given number.
 */
using WorldGenerationEngine.Utils;

namespace WorldGenerationEngine
{
    /// <summary>Makes a county's name from a number: the same number gives the same name.</summary>
    public class RandomCountyNameGenerator
    {
        private static readonly string[] first = { "Ash", "Bear", "Black", "Cedar", "Clear", "Dry", "Elk", "Fox", "Glen", "Gold", "Green", "Hawk", "Iron", "Lake", "Maple", "Mill", "North", "Oak", "Pine", "Red", "Rock", "Salt", "Silver", "Stone", "Sun", "Wolf" };

        private static readonly string[] second = { "brook", "dale", "field", "ford", "hill", "land", "mont", "ridge", "ton", "vale", "view", "wood" };

        public string GetName(int _seed)
        {
            RandomNumberGenerator random = new RandomNumberGenerator(_seed);
            int index = random.NextInt(0, first.Length * second.Length);
            // The index splits into a row and a column, e.g. 40 gives first[3] + second[4],
            // "Cedar" + "hill", so the name is "Cedarhill County".
            return first[index / second.Length] + second[index % second.Length] + " County";
        }
    }
}

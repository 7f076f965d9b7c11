using System.Collections;
using LibNoise;

namespace WorldGenerationEngine.Input
{
    /// <summary>A terrain or biome generator: a tree of noise modules read from rwgmixer.xml.</summary>
    public class TGMCustom
    {
        public int WaterLevel;

        public int WorldSize;

        public bool CACHINGDATA;

        public IModule Root;

        public float GetValue(int _x, int _y)
        {
            return (float)Root.GetValue(_x, 0, _y);
        }

        public double GetValue(int _x, int _y, int _z)
        {
            return Root.GetValue(_x, _z, _y);
        }

        public void ClearCaches()
        {
        }

        public void SetSeed(int _seed)
        {
        }

        public IEnumerator InitializeStampCache()
        {
            yield break;
        }
    }
}

/*
 * Averages a source module over a square window centred on (x, z), sampling only every 8 units.
 * The y coordinate is ignored, and the window is clamped to the range 1..WorldSize-1.
 */
using System;
using System.Linq;
using UnityEngine;
//So we can 'new System.Random()' -- screw you Unity!
using Random = System.Random;

namespace LibNoise
{
    public class Blur : IModule
    {
        public IModule SourceModule;

        public int BlurRadius = 1;

        public int WorldSize = 8192;

        public double GetValue(double x, double y, double z)
        {
            return GetValue((float)x, (float)z);
        }

        private float GetValue(float _x, float _y)
        {
            float output = 0;
            int blurCount = 0;
            // BlurRadius is capped at 100 and then halved to give the half-width. For example,
            // BlurRadius 40 gives 20, so the window spans x-20..x+20.
            int blurRadius = (int)(Mathf.Min(BlurRadius, 100) * 0.5f);
            int xMin = (int)Mathf.Clamp(_x - blurRadius, 1, WorldSize - 1);
            int xMax = (int)Mathf.Clamp(_x + blurRadius, 1, WorldSize - 1);
            int zMin = (int)Mathf.Clamp(_y - blurRadius, 1, WorldSize - 1);
            int zMax = (int)Mathf.Clamp(_y + blurRadius, 1, WorldSize - 1);
            // With a non-negative BlurRadius, clamping keeps each minimum at or below its maximum.
            // Each loop therefore runs at least once, and blurCount is never zero.
            for (int xx = xMin; xx <= xMax; xx += 8)
            {
                for (int zz = zMin; zz <= zMax; zz += 8)
                {
                    output += (float)SourceModule.GetValue(xx, 0, zz);
                    blurCount++;
                }
            }
            output /= blurCount;
            return output;
        }
    }
}

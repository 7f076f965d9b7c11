/*
 * Xorshift generator with four 32-bit state words. Each draw shifts the words along and mixes in a
 * new v4, and every output is scaled from that value. A seed sets only v1, with v2 to v4 reset to
 * fixed constants, so the same seed always repeats the same sequence. The parameterless
 * constructor takes its seed from a shared static generator seeded with Environment.TickCount.
 */
using System;
using UnityEngine;

namespace WorldGenerationEngine.Utils
{
    public class RandomNumberGenerator
    {

        private static readonly RandomNumberGenerator seedRng = new RandomNumberGenerator(Environment.TickCount);
        /// <summary>
        /// UNIT_INT is 1/2^31 and UNIT_UINT is 1/2^32, so they scale a 31-bit or 32-bit output into
        /// [0,1).
        /// </summary>
        private const double UNIT_INT = 1.0 / (int.MaxValue + 1.0);
        private const double UNIT_UINT = 1.0 / (uint.MaxValue + 1.0);

        private const uint V2 = 5101982;
        private const uint V3 = 5172015;
        private const uint V4 = 11221985;

        private uint v1;
        private uint v2;
        private uint v3;
        private uint v4;

        public RandomNumberGenerator()
        {
            SetSeed(seedRng.NextInt());
        }

        public static RandomNumberGenerator RandomFromSeedOnPos(int x, int y, int seed)
        {
            RandomNumberGenerator rand = new RandomNumberGenerator(seed);
            // (n/2)*2+1 makes both multipliers odd. The same x, y and seed always yield the same
            // generator.
            long relY = (rand.NextInt() / 2) * 2 + 1;
            long relX = (rand.NextInt() / 2) * 2 + 1;
            return new RandomNumberGenerator((int)((((x << 4) * relY) + ((y << 4) * relX)) ^ seed));
        }
        public RandomNumberGenerator(int seed)
        {
            SetSeed(seed);
        }

        public RandomNumberGenerator SetState(int seed)
        {
            SetSeed(seed);
            return this;
        }

        public void SetSeed(int seed)
        {
            // In C#'s default unchecked context these products wrap on overflow instead of
            // throwing.
            v1 = (uint)(seed * 1431655781 + seed * 1183186591 + seed * 622729787 + seed * 338294347);
            v2 = V2;
            v3 = V3;
            v4 = V4;
        }

        public int NextInt(int min, int max)
        {
            uint shift;
            // Reversed bounds are swapped. The result lies in [min, max), and equals min when the
            // bounds are equal.
            if (min > max)
            {
                int t = min;
                min = max;
                max = t;
            }

            shift = v1 ^ (v1 << 11);
            v1 = v2;
            v2 = v3;
            v3 = v4;

            // When max - min overflows int, the full 32-bit output is scaled over the range
            // computed as long.
            if ((max - min) < 0)
            {
                return min + (int)(UNIT_UINT * ((v4 = (v4 ^ (v4 >> 19) ^ shift ^ (shift >> 8)))) * ((long)max - (long)min));
            }

            return (min + (int)(UNIT_INT * ((0x7fffffff & (v4 = (v4 ^ (v4 >> 19) ^ shift ^ (shift >> 8))))) * (max - min)));
        }

        public float NextFloat(float min, float max)
        {
            return min + (max - min) * (float)NextDouble();
        }

        public int NextInt()
        {
            uint shift;

            shift = v1 ^ (v1 << 11);
            v1 = v2;
            v2 = v3;
            v3 = v4;

            // Masking to 31 bits keeps the result between 0 and int.MaxValue.
            return (int)(0x7fffffff & (v4 = (v4 ^ (v4 >> 19) ^ shift ^ (shift >> 8))));
        }

        public double NextDouble()
        {
            return UNIT_INT * NextInt();
        }

        public float NextFloat()
        {
            // Multiplies a [0,1) draw by a second NextInt draw, so the result ranges from 0 up to
            // about 2^31, not [0,1).
            return (float)NextDouble() * NextInt();
        }

        public int Range(int min, int max)
        {
            return NextInt(min, max);
        }

        public float Range(float min, float max)
        {
            return NextFloat(min, max);
        }

    }
}

/*
 * Serves a height-map stamp as a noise module. The stamp is picked from StampNames by a seeded
 * draw, and the value at (x, z) is the stamp's height at that cell. SetSeed fixes the seed and the
 * flip flags. The heightMap property redraws the name from Seed on every read, loads the matching
 * StampData from StampManager.AllStamps, and optionally builds a blurred copy. That copy is kept
 * until the stamp or BlurRadius changes. StampManager.LoadStamps must have filled AllStamps first,
 * or every value is 0.
 */
using UnityEngine;
using WorldGenerationEngine.Utils;

namespace LibNoise
{
    public class StampHeightInput : IModule
    {
        public string[] StampNames = new string[0];
        /// <summary>
        /// Added to the absolute seed in SetSeed, so modules that share a seed can draw different
        /// stamps.
        /// </summary>
        public int SeedAdditive;
        /// <summary>
        /// Yes always mirrors x. Random mirrors x when a draw seeded with Seed + 5 exceeds 0.5. The
        /// choice is applied only in SetSeed.
        /// </summary>
        public NoiseFromStamp.FlipOption XFlip = NoiseFromStamp.FlipOption.No;
        /// <summary>
        /// Controls mirroring along z, in the same way as XFlip, but the draw is seeded with Seed +
        /// 6.
        /// </summary>
        public NoiseFromStamp.FlipOption YFlip = NoiseFromStamp.FlipOption.No;
        public int Seed;
        /// <summary>
        /// A positive value enables the blurred copy and sets the offset to the neighbours sampled
        /// in the main pass.
        /// </summary>
        public int BlurRadius;

        /// <summary>
        /// Recomputed from Seed on every heightMap read and in SetSeed.
        /// </summary>
        string stampName = "";

        /// <summary>
        /// The name the cached stamp was loaded under. A mismatch with stampName triggers a reload.
        /// </summary>
        string lastStampName = "";

        private StampManager.StampData hmCache;

        /// <summary>
        /// Returns the stamp grid, its blurred copy, or an empty 0 by 0 array when no stamp is
        /// found. An empty array makes GetValue's bounds check return 0 for every point.
        /// </summary>
        float[,] heightMap
        {
            get
            {
                RandomNumberGenerator random = new RandomNumberGenerator();
                if (StampNames.Length > 0)
                {
                    // Each read starts a fresh generator from Seed for the draw.
                    stampName = StampNames[random.SetState(Seed).Range(0, StampNames.Length)];
                }
                else
                {
                    stampName = "";
                }

                // A new stamp drops the cached one and its blurred copy. A failed lookup leaves
                // hmCache null, so the output is 0.
                if (hmCache == null || stampName != lastStampName)
                {
                    hmCache = null;
                    blurredHeightMap = null;
                    // Lookups use the lowercased name, matching how LoadStamps stores its keys.
                    if (StampManager.AllStamps != null && StampManager.AllStamps.ContainsKey(stampName.ToLower()))
                    {
                        hmCache = StampManager.AllStamps[stampName.ToLower()];
                        // lastStampName advances only on a successful load.
                        lastStampName = stampName;
                    }
                }

                if (hmCache == null || hmCache.Data == null)
                {
                    return new float[0, 0];
                }

                // A BlurRadius of 0 or less returns the stored array itself, so callers share
                // StampData's grid.
                if (BlurRadius > 0)
                {
                    // The copy is rebuilt when a stamp change has dropped it, or when BlurRadius
                    // differs from the radius it was built with.
                    if (blurredHeightMap == null || BlurRadius != lastBlurRadius)
                    {
                        // Copying first keeps the blur from writing into the shared StampData
                        // grid.
                        blurredHeightMap = new float[hmCache.Data.GetLength(0), hmCache.Data.GetLength(1)];
                        for (int x = 0; x < hmCache.Data.GetLength(0); x++)
                        {
                            for (int z = 0; z < hmCache.Data.GetLength(1); z++)
                            {
                                blurredHeightMap[x, z] = hmCache.Data[x, z];
                            }
                        }

                        // Main blur radius pass
                        for (int x = 0; x < blurredHeightMap.GetLength(0); x++)
                        {
                            for (int z = 0; z < blurredHeightMap.GetLength(1); z++)
                            {
                                // Averages the cell with up to eight cells BlurRadius away, four
                                // along the axes and four diagonal, skipping any off the grid. For
                                // example, the corner cell (0,0) with radius 2 on a large grid
                                // adds (2,0), (0,2) and (2,2), giving blurCount 4.
                                float blurAverage = blurredHeightMap[x, z];
                                int blurCount = 1;
                                if (BlurRadius > 0)
                                {
                                    if (x - BlurRadius >= 0)
                                    {
                                        blurAverage += blurredHeightMap[x - BlurRadius, z];
                                        blurCount++;
                                    }

                                    if (x + BlurRadius < blurredHeightMap.GetLength(0))
                                    {
                                        blurAverage += blurredHeightMap[x + BlurRadius, z];
                                        blurCount++;
                                    }

                                    if (z - BlurRadius >= 0)
                                    {
                                        blurAverage += blurredHeightMap[x, z - BlurRadius];
                                        blurCount++;
                                    }

                                    if (z + BlurRadius < blurredHeightMap.GetLength(1))
                                    {
                                        blurAverage += blurredHeightMap[x, z + BlurRadius];
                                        blurCount++;
                                    }

                                    if(x - BlurRadius >= 0 && z - BlurRadius >= 0)
                                    {
                                        blurAverage += blurredHeightMap[x - BlurRadius, z - BlurRadius];
                                        blurCount++;
                                    }

                                    if(x + BlurRadius < blurredHeightMap.GetLength(0) && z + BlurRadius < blurredHeightMap.GetLength(1))
                                    {
                                        blurAverage += blurredHeightMap[x + BlurRadius, z + BlurRadius];
                                        blurCount++;
                                    }

                                    if (x - BlurRadius >= 0 && z + BlurRadius < blurredHeightMap.GetLength(1))
                                    {
                                        blurAverage += blurredHeightMap[x - BlurRadius, z + BlurRadius];
                                        blurCount++;
                                    }

                                    if (x + BlurRadius < blurredHeightMap.GetLength(0) && z - BlurRadius >= 0)
                                    {
                                        blurAverage += blurredHeightMap[x + BlurRadius, z - BlurRadius];
                                        blurCount++;
                                    }
                                }
                                // Results are written back in place, so later cells in the scan
                                // read neighbours already blurred in this pass.
                                blurAverage /= blurCount;
                                blurredHeightMap[x, z] = blurAverage;
                            }
                        }


                        // Dither Cleanup pass
                        for (int x = 0; x < blurredHeightMap.GetLength(0); x++)
                        {
                            for (int z = 0; z < blurredHeightMap.GetLength(1); z++)
                            {
                                // The cell's own value starts the sum, and neighbours one step
                                // away are added in place. For example, a cell of 4 with all four
                                // neighbours 2, 6, 0 and 8 becomes 20/5 = 4.
                                int blurCount = 1;

                                if (x - 1 >= 0)
                                {
                                    blurredHeightMap[x, z] += blurredHeightMap[x - 1, z];
                                    blurCount++;
                                }

                                if (x + 1 < blurredHeightMap.GetLength(0))
                                {
                                    blurredHeightMap[x, z] += blurredHeightMap[x + 1, z];
                                    blurCount++;
                                }

                                if (z - BlurRadius >= 0)
                                {
                                    blurredHeightMap[x, z] += blurredHeightMap[x, z - 1];
                                    blurCount++;
                                }

                                if (z + BlurRadius < blurredHeightMap.GetLength(1))
                                {
                                    blurredHeightMap[x, z] += blurredHeightMap[x, z + 1];
                                    blurCount++;
                                }

                                blurredHeightMap[x, z] /= blurCount;
                            }
                        }

                        // Recording both the name and the radius marks the blurred copy valid for
                        // this stamp and radius.
                        lastStampName = stampName;
                        lastBlurRadius = BlurRadius;
                    }
                    return blurredHeightMap;
                }
                else
                {
                    return hmCache.Data;
                }
            }
        }

        /// <summary>
        /// Only SetSeed sets these, anew on each call.
        /// </summary>
        bool flipX = false;
        /// <summary>
        /// Also drawn in SetSeed, from Seed + 6, when YFlip is Random.
        /// </summary>
        bool flipZ = false;
        /// <summary>
        /// Seed becomes the absolute input plus SeedAdditive, so -12 with SeedAdditive 3 gives 15.
        /// The method then draws the stamp name and decides each flip from its own seed offset.
        /// </summary>
        public void SetSeed(int _seed)
        {
            Seed = Mathf.Abs(_seed);
            Seed += SeedAdditive;

            RandomNumberGenerator random = new RandomNumberGenerator();
            if (StampNames.Length > 0)
            {
                stampName = StampNames[random.SetState(Seed).Range(0, StampNames.Length)];
            }
            else
            {
                stampName = "";
            }

            // Resetting the flags first means a later call with option No clears an earlier flip.
            flipX = false;
            flipZ = false;
            if (XFlip == NoiseFromStamp.FlipOption.Yes || (XFlip == NoiseFromStamp.FlipOption.Random && random.SetState(Seed + 5).Range(0f, 1f) > 0.5f))
            {
                flipX = true;
            }

            if (YFlip == NoiseFromStamp.FlipOption.Yes || (YFlip == NoiseFromStamp.FlipOption.Random && random.SetState(Seed + 6).Range(0f, 1f) > 0.5f))
            {
                flipZ = true;
            }
        }
        
        /// <summary>
        /// y is ignored. Negative or out-of-grid coordinates give 0, and this check runs before any
        /// flip is applied.
        /// </summary>
        public double GetValue(double x, double y, double z)
        {
            if (x < 0 || z < 0)
                return 0;
            if (x >= heightMap.GetLength(0) || z >= heightMap.GetLength(1))
                return 0;

            // Mirroring maps x to width-1-x, so a width of 512 turns 10 into 501. A fractional x
            // keeps its fraction and is truncated at the read.
            if (flipX)
                x = heightMap.GetLength(0) - 1 - x;
            if (flipZ)
                z = heightMap.GetLength(1) - 1 - z;

            // Each heightMap access reruns the property getter, so one call repeats the stamp draw
            // and the cache checks several times.
            return heightMap[(int)x, (int)z];
        }

        /// <summary>
        /// Blurred copy of hmCache.Data. It is nulled whenever a new stamp is loaded.
        /// </summary>
        float[,] blurredHeightMap;

        /// <summary>
        /// The radius the current blurred copy was built with.
        /// </summary>
        int lastBlurRadius;
    }
}

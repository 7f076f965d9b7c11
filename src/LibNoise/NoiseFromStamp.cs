/*
 * Produces a height value for a point by tiling one stamp heightmap over a grid of cells. Each
 * cell gets its own scale, offset, rotation, output multiplier and flips, drawn from seeded random
 * ranges. SetSeed must run first: it derives the seed, picks stampName from StampNames and chooses
 * between the GPU path and the CPU path. InitNoCoroutine does work only when a setter marked the
 * module dirty or when it is forced; it either copies and blurs the stamp for CPU sampling or
 * flattens it and runs a compute shader that fills a WorldSize by WorldSize output grid. GetValue
 * reads that grid when it exists and holds the point; otherwise it maps the point into each nearby
 * cell's stamp, samples it and blends the samples by BlendMode.
 */
using System;
using UnityEngine;
using WorldGenerationEngine.Utils;

namespace LibNoise
{
    public class NoiseFromStamp : IModule
    {
        /// <summary>
        /// Yes mirrors every cell, No mirrors none, and Random mirrors a cell when its seeded draw
        /// in 0..1 exceeds 0.5.
        /// </summary>
        public enum FlipOption
        {
            Yes,
            No,
            Random
        }
        /// <summary>
        /// None reads the truncated stamp index, Closest rounds to the nearest texel, and Lerp
        /// blends four neighbouring texels when the position is fractional.
        /// </summary>
        public enum UpscaleStyle
        {
            None,
            Lerp,
            Closest
        }
        /// <summary>
        /// Combines samples from overlapping cells after the first one, in scan order. Average is
        /// therefore order dependent: 0.2, 0.4 and 0.6 give (0.2+0.4)/2 = 0.3, then (0.3+0.6)/2 =
        /// 0.45, not the mean 0.4.
        /// </summary>
        public enum StampIntersectBlendMode
        {
            Max,
            Min,
            Add,
            Subtract,
            Multiply,
            Average
        }
		/// <summary>
		/// Seven floats per grid cell. The GPU path uploads them with a stride of 7*4 bytes in
		/// declaration order, so reordering the fields changes what the shader reads. Flips are
		/// stored as 1 or 0 so the struct stays all floats.
		/// </summary>
		private struct StampGridPosData
		{
			public float Scale;
			public float OffsetX;
			public float OffsetY;
			public float Rotation;
			public float OutputMultiplier;
			public float FlipX;
			public float FlipY;
		}

		private string stampName = "";

		private string[] stampNames = new string[0];

		private float frequency = 1f;

		private float minRotation;

		private float maxRotation;

		private float rotationStepAmount;

		private float minScale = 1f;

		private float maxScale = 2f;

		private float minOutputMultiplier = 1f;

		private float maxOutputMultiplier = 1f;

		private Vector2 minOffset = Vector2.zero;

		private Vector2 maxOffset = Vector2.zero;

		private float scale = 4f;

		private int seedAdditive;

		private StampIntersectBlendMode blendMode = StampIntersectBlendMode.Max;

		private FlipOption xFlip = FlipOption.No;

		private FlipOption yFlip = FlipOption.No;

		private int blurRadius;

		private UpscaleStyle upscale = UpscaleStyle.Lerp;

		private const float BaseScale = 1024f;

        /// <summary>
        /// Side of the world grid in samples; in frequency-scaled space one stamp cell spans this
        /// many units.
        /// </summary>
        public const int WorldSize = 8192;

		private string lastStampName = "";

		private int seed;

		/// <summary>
		/// Stamp entry shared from StampManager.AllStamps. Its Data is only read here, so blurring
		/// works on a separate copy.
		/// </summary>
		private StampManager.StampData hmCache;

		private int lastBlurRadius;

		/// <summary>
		/// Private copy of the stamp that the CPU blur changes in place; set to null after the GPU
		/// pass.
		/// </summary>
		private float[,] cachedHeightMap;

		/// <summary>
		/// GPU result with one float per world sample, indexed x + y * WorldSize, which is
		/// 67,108,864 floats.
		/// </summary>
		private float[] cachedHeightOutput;

		/// <summary>
		/// Set by the setters and SetSeed when a value changes; cleared by InitNoCoroutine before
		/// it does its work.
		/// </summary>
		private bool isDirty;

		/// <summary>
		/// True while init work is pending. When the GPU pass is queued to the main thread, it
		/// stays true until that task runs.
		/// </summary>
		public bool Initializing;

        private float[] stampDataGPU;

        /// <summary>
        /// Static, so all instances share it. PreprocessNoCoroutine waits while it is set and holds
        /// it for the whole GPU pass.
        /// </summary>
        public static bool CACHING_STAMP_DATA = false;

        private RandomNumberGenerator rngTemp = new RandomNumberGenerator();

        private float lastXPos = -1f;

        private float lastYPos = -1f;

        private float lastValue = -1f;

		/// <summary>
		/// Decided in SetSeed, so before SetSeed every call takes the CPU path.
		/// </summary>
		private bool supportsComputeShaders;

        /// <summary>
        /// Gives the blurred copy only when BlurRadius is nonzero; otherwise the shared stamp. The
        /// 0x0 fallback makes every sample fall out of bounds, so GetValue returns 0.
        /// </summary>
        private float[,] heightMap
        {
            get
            {
                if (cachedHeightMap != null && BlurRadius != 0)
                {
                    return cachedHeightMap;
                }
                if (hmCache != null && hmCache.Data != null)
                {
                    return hmCache.Data;
                }
                return new float[0, 0];
            }
        }

		/// <summary>
		/// Like every setter below, it marks the module dirty only when the value differs. For this
		/// array the comparison is by reference, so editing elements of the same array does not
		/// mark it dirty.
		/// </summary>
		public string[] StampNames
		{
			get
			{
				return stampNames;
			}
			set
			{
				if (stampNames != value)
				{
					isDirty = true;
				}
				stampNames = value;
			}
		}

		public float Frequency
		{
			get
			{
				return frequency;
			}
			set
			{
				if (frequency != value)
				{
					isDirty = true;
				}
				frequency = value;
			}
		}

		public float MinRotation
		{
			get
			{
				return minRotation;
			}
			set
			{
				if (minRotation != value)
				{
					isDirty = true;
				}
				minRotation = value;
			}
		}

		public float MaxRotation
		{
			get
			{
				return maxRotation;
			}
			set
			{
				if (maxRotation != value)
				{
					isDirty = true;
				}
				maxRotation = value;
			}
		}

		public float RotationStepAmount
		{
			get
			{
				return rotationStepAmount;
			}
			set
			{
				if (rotationStepAmount != value)
				{
					isDirty = true;
				}
				rotationStepAmount = value;
			}
		}

		public float MinScale
		{
			get
			{
				return minScale;
			}
			set
			{
				if (minScale != value)
				{
					isDirty = true;
				}
				minScale = value;
			}
		}

		public float MaxScale
		{
			get
			{
				return maxScale;
			}
			set
			{
				if (maxScale != value)
				{
					isDirty = true;
				}
				maxScale = value;
			}
		}

		public float MinOutputMultiplier
		{
			get
			{
				return minOutputMultiplier;
			}
			set
			{
				if (minOutputMultiplier != value)
				{
					isDirty = true;
				}
				minOutputMultiplier = value;
			}
		}

		public float MaxOutputMultiplier
		{
			get
			{
				return maxOutputMultiplier;
			}
			set
			{
				if (maxOutputMultiplier != value)
				{
					isDirty = true;
				}
				maxOutputMultiplier = value;
			}
		}

		public Vector2 MinOffset
		{
			get
			{
				return minOffset;
			}
			set
			{
				if (minOffset != value)
				{
					isDirty = true;
				}
				minOffset = value;
			}
		}

		public Vector2 MaxOffset
		{
			get
			{
				return maxOffset;
			}
			set
			{
				if (maxOffset != value)
				{
					isDirty = true;
				}
				maxOffset = value;
			}
		}

		public int SeedAdditive
		{
			get
			{
				return seedAdditive;
			}
			set
			{
				if (seedAdditive != value)
				{
					isDirty = true;
				}
				seedAdditive = value;
			}
		}

		public float Scale
		{
			get
			{
				return scale;
			}
			set
			{
				if (scale != value)
				{
					isDirty = true;
				}
				scale = value;
			}
		}

		public StampIntersectBlendMode BlendMode
		{
			get
			{
				return blendMode;
			}
			set
			{
				if (blendMode != value)
				{
					isDirty = true;
				}
				blendMode = value;
			}
		}

		public FlipOption XFlip
		{
			get
			{
				return xFlip;
			}
			set
			{
				if (xFlip != value)
				{
					isDirty = true;
				}
				xFlip = value;
			}
		}

		public FlipOption YFlip
		{
			get
			{
				return yFlip;
			}
			set
			{
				if (yFlip != value)
				{
					isDirty = true;
				}
				yFlip = value;
			}
		}

		public int BlurRadius
		{
			get
			{
				return blurRadius;
			}
			set
			{
				if (blurRadius != value)
				{
					isDirty = true;
				}
				blurRadius = value;
			}
		}

		public UpscaleStyle Upscale
		{
			get
			{
				return upscale;
			}
			set
			{
				if (upscale != value)
				{
					isDirty = true;
				}
				upscale = value;
			}
		}

        /// <summary>
        /// Lazily sized CeilToInt(Frequency) per side in GetValue; Frequency 2.5 gives 3x3. A slot
        /// whose Scale is 0 counts as not yet generated.
        /// </summary>
        private StampGridPosData[,] stampGridData;

        /// <summary>
        /// Turns a world position multiplied by Frequency into a grid cell index.
        /// </summary>
        private float normalizedStampGridSize = 1f / WorldSize;
        /// <summary>
        /// Pivot, 4096 on both axes, around which each cell's stamp is scaled and rotated.
        /// </summary>
        private int halfWorldGridSize = WorldSize / 2;

        /// <summary>
        /// GPU pass: builds per-cell data for a block of cells, uploads it with the flattened
        /// stamp, and runs kernel CSMain over the whole world grid into cachedHeightOutput. It then
        /// runs four CSBlur passes when BlurRadius is positive. Needs stampDataGPU filled by
        /// InitNoCoroutine and must run on the main thread.
        /// </summary>
        private void PreprocessNoCoroutine()
        {
            MicroStopwatch microStopwatch = new MicroStopwatch();

            if (supportsComputeShaders)
            {
                // Waits until no other instance holds the shared flag, then claims it; it is
                // released once the GPU work ends.
                while(CACHING_STAMP_DATA)
                {
                }

                CACHING_STAMP_DATA = true;
                // The shader asset must provide kernels named CSMain and CSBlur, which are looked
                // up by name below.
                ComputeShader shader = (ComputeShader)Resources.Load("Learning");
                // 8192 * 8192 floats, about 256 MiB.
                cachedHeightOutput = new float[WorldSize * WorldSize];

                // With Frequency 2, gridLoopCount is 1: the array gets (2+2+1)^2 = 25 slots, and
                // the loops run -1..2 on each axis, filling 16 of them. Any slots past the filled
                // count stay zero.
                int gridLoopCount = (int)Frequency - 1;
                StampGridPosData[] stampGridPosDataSame = new StampGridPosData[((int)Frequency + gridLoopCount * 2 + 1) * ((int)Frequency + gridLoopCount * 2 + 1)];

                int index = 0;
                for(int _x = -gridLoopCount; _x <= gridLoopCount + 1; _x++)
                {
                    for (int _y = -gridLoopCount; _y <= gridLoopCount + 1; _y++)
                    {
                        // Each field uses its own state, hashCode + seed plus an offset of 0 to 6,
                        // the same offsets as the CPU path. This makes a cell's values fixed for a
                        // given seed and independent of the order of calls.
                        var rng = new RandomNumberGenerator();

                        var hashCode = new Vector2i(_y, _x).GetHashCode();

                        // Rotation snaps up to a multiple of RotationStepAmount when the step is
                        // positive. A draw of 37 with step 90 gives CeilToInt(0.41) = 1, so 90.
                        // Offsets scale a draw of 0.5 to 0.5 * 4096 = 2048.
                        stampGridPosDataSame[index] = new StampGridPosData
                        {
                            Scale = rng.SetState(hashCode + seed).Range(MinScale, MaxScale),
                            OffsetX = rng.SetState(hashCode + seed + 1).Range(MinOffset.x, MaxOffset.x) * WorldSize / 2f,
                            OffsetY = rng.SetState(hashCode + seed + 2).Range(MinOffset.y, MaxOffset.y) * WorldSize / 2f,
                            Rotation = RotationStepAmount > 0 ? Mathf.CeilToInt(rng.SetState(hashCode + seed + 3).Range(MinRotation, MaxRotation) / RotationStepAmount) * RotationStepAmount : rng.SetState(hashCode + seed + 3).Range(MinRotation, MaxRotation),
                            OutputMultiplier = rng.SetState(hashCode + seed + 4).Range(MinOutputMultiplier, MaxOutputMultiplier),
                            FlipX = XFlip == FlipOption.Yes || (XFlip == FlipOption.Random && rng.SetState(hashCode + seed + 5).Range(0f, 1f) > 0.5f) ? 1 : 0,
                            FlipY = YFlip == FlipOption.Yes || (YFlip == FlipOption.Random && rng.SetState(hashCode + seed + 6).Range(0f, 1f) > 0.5f) ? 1 : 0
                        };

                        index += 1;
                    }
                }

                // Stride 7*4 matches the seven 4-byte floats of StampGridPosData; the output and
                // stamp buffers hold one float per element.
                ComputeBuffer cb = new ComputeBuffer(stampGridPosDataSame.Length, 7 * 4);
                ComputeBuffer ob = new ComputeBuffer(cachedHeightOutput.Length, 4);
                ComputeBuffer sb = new ComputeBuffer(stampDataGPU.Length, 4);
                int stampShaderIndex = shader.FindKernel("CSMain");

                shader.SetBuffer(stampShaderIndex, "dataBuffer", ob);
                sb.SetData(stampDataGPU);
                shader.SetBuffer(stampShaderIndex, "stampBuffer", sb);
                cb.SetData(stampGridPosDataSame);
                shader.SetBuffer(stampShaderIndex, "stampGridPosDataBuffer", cb);
                shader.SetInt("WorldSize", WorldSize);
                // Integer square root of the element count, so a 1024x1024 stamp gives 1024; the
                // stamp is treated as square.
                shader.SetFloat("StampSize", (int)Mathf.Sqrt(stampDataGPU.Length));
                shader.SetFloat("BlurRadius", BlurRadius);
                shader.SetFloat("Frequency", Frequency);
                shader.SetInt("UpscaleType", (int)Upscale);

                uint x, y, z;

                // Handle normal stamps
                shader.GetKernelThreadGroupSizes(stampShaderIndex, out x, out y, out z);
                // Group counts are world size over the kernel's thread group size; with 8x8 groups
                // that is 1024 by 1024 groups.
                shader.Dispatch(stampShaderIndex, WorldSize / (int)x, WorldSize / (int)y, 1);
                // Reads the result back into cachedHeightOutput before the buffers are disposed.
                ob.GetData(cachedHeightOutput);
                cb.Dispose();
                sb.Dispose();
                ob.Dispose();

                // BlurRadius only decides whether these passes run; its value goes to the shader
                // separately. Each pass reads the previous pass's output.
                if(BlurRadius > 0)
                {
                    GPUBlurPass(shader, 8);
                    GPUBlurPass(shader, 7);
                    GPUBlurPass(shader, 8);
                    GPUBlurPass(shader, 9);
                }

                Resources.UnloadAsset(shader);
                shader = null;
                ob = null;
                cb = null;
                sb = null;
				// Dropping the CPU copy makes heightMap fall back to the unblurred shared stamp
				// for points that miss the output grid.
				cachedHeightMap = null;

                GC.Collect();

                CACHING_STAMP_DATA = false;
            }

            // Cleared on both branches, including when compute shaders are not supported.
            Initializing = false;
            microStopwatch.Reset();
        }

        /// <summary>
        /// Uploads the whole output grid, runs CSBlur with the given StepAmount, and writes the
        /// result back over cachedHeightOutput. Requires the CSMain pass to have filled that array.
        /// </summary>
        private void GPUBlurPass(ComputeShader shader, int stepAmount)
        {
            if(shader == null)
            {
                throw new Exception("Compute Shader Not Found!");
            }

            var ob = new ComputeBuffer(cachedHeightOutput.Length, 4);
            int blurShaderIndex = shader.FindKernel("CSBlur");
            shader.GetKernelThreadGroupSizes(blurShaderIndex, out uint x, out uint y, out uint z);
            shader.SetInt("StepAmount", stepAmount);
            ob.SetData(cachedHeightOutput);
            shader.SetBuffer(blurShaderIndex, "dataBuffer", ob);
            shader.Dispatch(blurShaderIndex, WorldSize / (int)x, WorldSize / (int)y, 1);
            ob.GetData(cachedHeightOutput);
            ob.Dispose();
        }

        /// <summary>
        /// Does nothing unless the module is dirty or _force is set. The CPU path copies the stamp
        /// and blurs it once per new BlurRadius. The GPU path flattens the stamp and runs or queues
        /// PreprocessNoCoroutine.
        /// </summary>
        public void InitNoCoroutine(bool _force = false)
        {
            if (isDirty || _force)
            {
                Initializing = true;
                isDirty = false;
                if (!supportsComputeShaders)
                {
                    // lastStampName is only ever reset to "", so this reload runs
                    // whenever stampName is non-empty and the module is dirty or forced.
                    if (lastStampName != stampName && StampManager.AllStamps != null && StampManager.AllStamps.ContainsKey(stampName.ToLower()))
                    {
                        hmCache = StampManager.AllStamps[stampName.ToLower()];
                        if (hmCache != null)
                        {
                            // A fresh copy is unblurred, so the blur below runs on it again.
                            lastBlurRadius = 0;
                            // The copy keeps the in-place blur from changing the stamp data held
                            // by StampManager.
                            cachedHeightMap = new float[hmCache.Data.GetLength(0), hmCache.Data.GetLength(1)];
                            for (int i = 0; i < cachedHeightMap.GetLength(0); i++)
                            {
                                for (int j = 0; j < cachedHeightMap.GetLength(1); j++)
                                {
                                    cachedHeightMap[i, j] = hmCache.Data[i, j];
                                }
                            }
                        }
                    }
                }

                if (supportsComputeShaders)
                {
                    // Keeps the current stamp unless none is loaded or the name differs.
                    if ((hmCache == null || lastStampName != stampName) && StampManager.AllStamps != null && StampManager.AllStamps.ContainsKey(stampName.ToLower()))
                    {
                        hmCache = StampManager.AllStamps[stampName.ToLower()];
                    }

                    if (hmCache != null)
                    {
                        if (hmCache.Data != null)
                        {
                            // Flattened with x varying fastest, index = x + y * width: in a
                            // 1024-wide stamp, texel (3, 2) lands at 2051.
                            stampDataGPU = new float[(hmCache.Data.GetLength(0) * (hmCache.Data.GetLength(1)))];

                            int index = 0;
                            for (int _y = 0; _y < hmCache.Data.GetLength(1); _y++)
                            {
                                for (int _x = 0; _x < hmCache.Data.GetLength(0); _x++)
                                {
                                    stampDataGPU[index] = hmCache.Data[_x, _y];
                                    index += 1;
                                }
                            }
                            // Unity's compute shader and buffer calls need the main thread. From
                            // any other thread the pass is queued, and this method returns with
                            // Initializing still true.
                            if (ThreadManager.IsMainThread())
                            {
                                PreprocessNoCoroutine();
                            }
                            else
                            {
                                ThreadManager.AddSingleTaskMainThread("silent_computeShaderHM", delegate (ThreadManager.TaskInfo tInfo)
                                {
                                    PreprocessNoCoroutine();
                                });
                            }

                            // Returns so Initializing is left to PreprocessNoCoroutine.
                            return;
                        }
                    }
                    Initializing = false;
                }
                else
                {
                    // The CPU blur runs in place: each cell averages itself with up to eight
                    // neighbours at distances BlurRadius and BlurRadius/2 (from BlurRadius 2, so a
                    // cell never adds itself), with missing neighbours at the edges left out of
                    // the count. Neighbours earlier in the scan order have already been blurred,
                    // so results depend on the loop order.
                    if (BlurRadius > 0 && lastBlurRadius != BlurRadius && cachedHeightMap != null)
                    {
                        lastBlurRadius = BlurRadius;
                        for (int i = 0; i < cachedHeightMap.GetLength(0); i++)
                        {
                            for (int j = 0; j < cachedHeightMap.GetLength(1); j++)
                            {
                                // Worked case with BlurRadius 1 at corner (0,0): only [1,0] and
                                // [0,1] exist, so num ends at 3 and the cell becomes the mean of
                                // three values.
                                int num = 1;
                                if (i + BlurRadius < cachedHeightMap.GetLength(0))
                                {
                                    cachedHeightMap[i, j] += cachedHeightMap[i + BlurRadius, j];
                                    num++;
                                }
                                if (i - BlurRadius >= 0)
                                {
                                    cachedHeightMap[i, j] += cachedHeightMap[i - BlurRadius, j];
                                    num++;
                                }
                                if (j + BlurRadius < cachedHeightMap.GetLength(1))
                                {
                                    cachedHeightMap[i, j] += cachedHeightMap[i, j + BlurRadius];
                                    num++;
                                }
                                if (j - BlurRadius >= 0)
                                {
                                    cachedHeightMap[i, j] += cachedHeightMap[i, j - BlurRadius];
                                    num++;
                                }
                                if (BlurRadius > 1 && i - BlurRadius / 2 >= 0)
                                {
                                    cachedHeightMap[i, j] += cachedHeightMap[i - BlurRadius / 2, j];
                                    num++;
                                }
                                if (BlurRadius > 1 && i + BlurRadius / 2 < cachedHeightMap.GetLength(0))
                                {
                                    cachedHeightMap[i, j] += cachedHeightMap[i + BlurRadius / 2, j];
                                    num++;
                                }
                                if (BlurRadius > 1 && j - BlurRadius / 2 >= 0)
                                {
                                    cachedHeightMap[i, j] += cachedHeightMap[i, j - BlurRadius / 2];
                                    num++;
                                }
                                if (BlurRadius > 1 && j + BlurRadius / 2 < cachedHeightMap.GetLength(1))
                                {
                                    cachedHeightMap[i, j] += cachedHeightMap[i, j + BlurRadius / 2];
                                    num++;
                                }
                                cachedHeightMap[i, j] /= num;
                            }
                        }
                        Initializing = false;
                        return;
                    }
                    Initializing = false;
                }
            }
        }

        /// <summary>
        /// Drops the CPU copy, the GPU input and output, and the cell cache, but keeps hmCache.
        /// Later GetValue calls take the per-point path and regenerate cells lazily until init runs
        /// again.
        /// </summary>
        public void ClearCache()
        {
            cachedHeightMap = null;
            stampDataGPU = null;
            cachedHeightOutput = null;
            stampGridData = null;
            GC.Collect();
        }

        /// <summary>
        /// Also clears lastStampName before dropping the caches.
        /// </summary>
        public void Reset()
        {
            lastStampName = "";
            ClearCache();
        }

        /// <summary>
        /// Stores |_seed| + SeedAdditive: _seed -5 with SeedAdditive 3 gives 8. Marks the module
        /// dirty when that result or the chosen stamp name changes, and decides the GPU path.
        /// </summary>
        public void SetSeed(int _seed)
        {
            if (seed != Mathf.Abs(_seed) + SeedAdditive)
            {
                isDirty = true;
            }
            seed = Mathf.Abs(_seed);
            seed += SeedAdditive;
            if (StampNames.Length == 0)
            {
                stampName = "";
            }
            else
            {
                // Range excludes its maximum, so the bound StampNames.Length lets every name be
                // picked.
                stampName = StampNames[rngTemp.SetState(seed).Range(0, StampNames.Length)];
            }
            if (stampName != lastStampName)
            {
                isDirty = true;
            }
            // graphicsMemorySize is in megabytes, so the GPU path needs more than 2048 MB of video
            // memory and is never used on a dedicated server.
            supportsComputeShaders = SystemInfo.supportsComputeShaders && !GameManager.IsDedicatedServer && SystemInfo.graphicsMemorySize > 2048;
        }

        /// <summary>
        /// y is ignored; x and z are the horizontal coordinates passed to the float overload.
        /// </summary>
        public double GetValue(double x, double y, double z)
        {
            return GetValue((float)x, (float)z);
        }

        /// <summary>
        /// Returns the GPU output when it covers the point. Otherwise it computes the value from
        /// the grid cell holding the point and, when Frequency exceeds 1, its eight neighbours.
        /// Returns 0 where no stamp covers the point.
        /// </summary>
        private float GetValue(float _x, float _y)
        {
            if(supportsComputeShaders)
            {
                // The cast truncates toward zero, so values from -1 to 0 map to index 0. More
                // negative inputs fall through to the per-point path.
                if(cachedHeightOutput != null && (int)_y >= 0 && (int)_x >= 0 && (int)_y < WorldSize && (int)_x < WorldSize)
                {
                    return GetValue((int)_x, (int)_y);
                }
            }

            // Built on first use, after a ClearCache or before any init.
            if(stampGridData == null)
            {
                stampGridData = new StampGridPosData[Mathf.CeilToInt(Frequency), Mathf.CeilToInt(Frequency)];
            }

            // With Frequency 2 and _x 5000: (int)(5000 * 2 / 8192) = (int)1.22 = 1.
            var stampPosIndexX = (int)(_x * Frequency * normalizedStampGridSize);
            var stampPosIndexY = (int)(_y * Frequency * normalizedStampGridSize);
            // Above Frequency 1, a ring of one cell on each side is checked (3x3 cells), so stamps
            // offset or scaled across cell borders still contribute.
            var gridLoopCount = Frequency > 1 ? 1 : 0;
            float heightmapValue = float.NaN;

            // InitNoCoroutine returns at once unless the module is dirty, so this call costs
            // little once initialized.
            if(stampName != lastStampName)
            {
                InitNoCoroutine();
            }
            _x *= Frequency;
            _y *= Frequency;

            for(int sx = stampPosIndexX - gridLoopCount; sx <= stampPosIndexX + gridLoopCount; sx++)
            {
                for(int sy = stampPosIndexY - gridLoopCount;  sy <= stampPosIndexY + gridLoopCount; sy++)
                {
                    StampGridPosData stampData;
                    // Outside the cache, such as negative indices, or in a slot not yet filled:
                    // the cell is generated from its seed.
                    if(sx < 0 || sx >= stampGridData.GetLength(0) || sy < 0 || sy >= stampGridData.GetLength(1) || stampGridData[sx, sy].Scale == 0)
                    {
                        var rng = new RandomNumberGenerator();
                        var hashCode = new Vector2i(sx, sy).GetHashCode();

                        stampData = new StampGridPosData
                        {
                            Scale = rng.SetState(hashCode + seed).Range(MinScale, MaxScale),
                            OffsetX = rng.SetState(hashCode + seed + 1).Range(MinOffset.x, MaxOffset.x) * WorldSize / 2f,
                            OffsetY = rng.SetState(hashCode + seed + 2).Range(MinOffset.y, MaxOffset.y) * WorldSize / 2f,
                            Rotation = RotationStepAmount > 0 ? Mathf.CeilToInt(rng.SetState(hashCode + seed + 3).Range(MinRotation, MaxRotation) / RotationStepAmount) * RotationStepAmount : rng.SetState(hashCode + seed + 3).Range(MinRotation, MaxRotation),
                            OutputMultiplier = rng.SetState(hashCode + seed + 4).Range(MinOutputMultiplier, MaxOutputMultiplier),
                            FlipX = XFlip == FlipOption.Yes || (XFlip == FlipOption.Random && rng.SetState(hashCode + seed + 5).Range(0f, 1f) > 0.5f) ? 1 : 0,
                            FlipY = YFlip == FlipOption.Yes || (YFlip == FlipOption.Random && rng.SetState(hashCode + seed + 6).Range(0f, 1f) > 0.5f) ? 1 : 0
                        };

                        // Only cells inside the cache are stored; others are regenerated on every
                        // call.
                        if(sx >= 0 && sx < stampGridData.GetLength(0) && sy >= 0 && sy < stampGridData.GetLength(1))
                        {
                            stampGridData[sx, sy] = stampData;
                        }
                    }
                    else
                    {
                        stampData = stampGridData[sx, sy];
                    }

                    Vector2 stampPos;

                    // Continuing the example, _x 5000 scaled to 10000 gives 10000 - 8192 = 1808
                    // for sx 1, before the cell offset is subtracted.
                    stampPos.x = _x - (sx * WorldSize);
                    stampPos.y = _y - (sy * WorldSize);

                    stampPos.x -= stampData.OffsetX;
                    stampPos.y -= stampData.OffsetY;

                    // Dividing by scale before rotating makes a cell with Scale 2 show its stamp
                    // twice as large. The rotation is in degrees around (4096, 4096).
                    stampPos = RotatePointAroundPivot(stampPos, new Vector2(halfWorldGridSize, halfWorldGridSize), stampData.Rotation, stampData.Scale);
                    // Maps world units onto texels of a stamp of another size: for a 1024 stamp,
                    // 4096 / 8192 * 1023 = 511.5.
                    if(WorldSize != heightMap.GetLength(0) || WorldSize != heightMap.GetLength(1))
                    {
                        stampPos /= WorldSize;
                        stampPos.x *= heightMap.GetLength(0) - 1;
                        stampPos.y *= heightMap.GetLength(1) - 1;
                    }
                    // Cells whose stamp does not cover the point add nothing.
                    if (stampPos.x >= 0 && stampPos.y >= 0 && stampPos.x < heightMap.GetLength(0) && stampPos.y < heightMap.GetLength(1))
                    {
                        if (stampData.FlipX > 0.5f)
                        {
                            // Mirrors within the stamp: 10.25 in a 1024-wide stamp becomes
                            // 1012.75.
                            stampPos.x = heightMap.GetLength(0) - 1 - stampPos.x;
                        }
                        if (stampData.FlipY > 0.5f)
                        {
                            stampPos.y = heightMap.GetLength(1) - 1 - stampPos.y;
                        }

                        // Sample at the truncated index, used as is by UpscaleStyle.None.
                        float tempHeightMapVal = heightMap[(int)stampPos.x, (int)stampPos.y] * stampData.OutputMultiplier;

                        if (Upscale == UpscaleStyle.Closest)
                        {
                            // Rounds and clamps to the edge texel: 511.6 becomes 512.
                            stampPos.x = Mathf.Clamp(Mathf.RoundToInt(stampPos.x), 0, heightMap.GetLength(0) - 1);
                            stampPos.y = Mathf.Clamp(Mathf.RoundToInt(stampPos.y), 0, heightMap.GetLength(1) - 1);
                            tempHeightMapVal = heightMap[(int)stampPos.x, (int)stampPos.y] * stampData.OutputMultiplier;
                        }
                        else if (Upscale == UpscaleStyle.Lerp)
                        {
                            // Only fractional positions are blended. Neighbours past the last row
                            // or column fall back to the base texel's value.
                            if (stampPos.x != (int)stampPos.x || stampPos.y != (int)stampPos.y)
                            {
                                float tempHMVal = tempHeightMapVal;
                                float ul = tempHMVal, ur = tempHMVal, lr = tempHMVal;
                                if (stampPos.y + 1 < heightMap.GetLength(1))
                                {
                                    ul = heightMap[(int)stampPos.x, (int)stampPos.y + 1] * stampData.OutputMultiplier;
                                }
                                if (stampPos.x + 1 < heightMap.GetLength(0))
                                {
                                    lr = heightMap[(int)stampPos.x + 1, (int)stampPos.y] * stampData.OutputMultiplier;
                                }
                                if (stampPos.y + 1 < heightMap.GetLength(1) && stampPos.x + 1 < heightMap.GetLength(0))
                                {
                                    ur = heightMap[(int)stampPos.x + 1, (int)stampPos.y + 1] * stampData.OutputMultiplier;
                                }
                                // Weights are the fractional parts of the position, 0.5 for 511.5.
                                tempHeightMapVal = WorldGenerationEngine.Utils.XUtils.QuadLerp(tempHMVal, lr, ur, ul, stampPos.x - (int)stampPos.x, stampPos.y - (int)stampPos.y);
                            }
                        }

                        // The first contributing cell sets the value without clamping. Each later
                        // blend clamps to 0..1, so a lone sample with OutputMultiplier above 1 can
                        // exceed 1.
                        if (float.IsNaN(heightmapValue))
                        {
                            heightmapValue = tempHeightMapVal;
                        }
                        else
                        {
                            if (BlendMode == StampIntersectBlendMode.Max)
                            {
                                heightmapValue = Mathf.Max(tempHeightMapVal, heightmapValue);
                            }
                            else if (BlendMode == StampIntersectBlendMode.Min)
                            {
                                heightmapValue = Mathf.Min(tempHeightMapVal, heightmapValue);
                            }
                            else if (BlendMode == StampIntersectBlendMode.Add)
                            {
                                heightmapValue += tempHeightMapVal;
                            }
                            else if (BlendMode == StampIntersectBlendMode.Subtract)
                            {
                                heightmapValue -= tempHeightMapVal;
                            }
                            else if (BlendMode == StampIntersectBlendMode.Multiply)
                            {
                                heightmapValue *= tempHeightMapVal;
                            }
                            else if (BlendMode == StampIntersectBlendMode.Average)
                            {
                                heightmapValue = (heightmapValue + tempHeightMapVal) / 2f;
                            }
                            heightmapValue = Mathf.Clamp01(heightmapValue);
                        }
                    }
                }
            }

            // NaN means no cell covered the point.
            if (float.IsNaN(heightmapValue))
            {
                heightmapValue = 0f;
            }

            return heightmapValue;
        }

        /// <summary>
        /// Row-major by y, matching the GPU output layout; the caller has already checked the
        /// bounds.
        /// </summary>
        private float GetValue(int _x, int _y)
        {
            return cachedHeightOutput[_x + _y * WorldSize];
        }

        /// <summary>
        /// Maps (x, y) onto the XZ plane so the rotation about Y turns the point within the plane.
        /// </summary>
        public Vector2 RotatePointAroundPivot(Vector2 point, Vector2 pivot, float angle, float scale)
        {
            Vector3 result = RotatePointAroundPivot(new Vector3(point.x, 0f, point.y), new Vector3(pivot.x, 0f, pivot.y), angle, scale);
            return new Vector2(result.x, result.z);
        }

        /// <summary>
        /// Shrinks the distance to the pivot by scale, then rotates it by angle degrees about Y. A
        /// scale of 0 skips the division.
        /// </summary>
        public Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, float angle, float scale)
        {
            if (scale != 0f)
            {
                return pivot + Quaternion.Euler(0, angle, 0) * ((point - pivot) / scale);
            }
            return pivot + Quaternion.Euler(0, angle, 0) * (point - pivot);
        }
        
        /// <summary>
        /// Degrees to radians: 180 gives about 3.14159.
        /// </summary>
        public float ConvertToRadians(float angle)
        {
            return (float)(Math.PI / 180) * angle;
        }
    }
}

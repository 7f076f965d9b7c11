/*
 * Holds the state for generating one world. This includes switches for which stages, exports and
 * debug overlays run, the seed, size and name, the height, biome, splat and radiation maps, water
 * sources, player spawns and a grid of sockets, one per 8x8 world units. The constructor and
 * ResetRules do the same setup. They hash the seed string into an integer seed, name the world
 * from that seed plus the size, reseed the random generator and allocate the socket grid and the
 * map textures at sizes taken from WorldSize. Ruleset data is read through
 * WorldGenerationRules.Instance and is not stored here.
 */
using System.Collections.Generic;
using UnityEngine;
using WorldGenerationEngine;
using Random = UnityEngine.Random;
using WorldGenerationEngine.Input;
using WorldGenerationEngine.Utils;

namespace WorldGenerationEngine
{
    public class GenerationRules
    {
        /// <summary>
        /// Path reads the socket grid, world size, height and splat arrays through this field.
        /// Path's grid-position constructor resolves its sockets only when this is non-null.
        /// </summary>
        public static GenerationRules Instance = null;

        /// <summary>
        /// A spawn point: a world position plus a rotation, which the constructor takes as a y
        /// rotation.
        /// </summary>
        public struct PlayerSpawn
        {
            public Vector3 Position;
            public float Rotation;

            public PlayerSpawn(Vector3 _position, float _yRotation)
            {
                Position = _position;
                Rotation = _yRotation;
            }
        }

        public bool GenerateSockets = true;
        public bool GenerateTerrain = true;
        public bool GenerateBiomes = true;
        public bool GenerateInterstates = true;
        public bool GenerateHighways = true;
        public bool GeneratePOIs = true;
        public bool GenerateHubs = true;
        public bool GenerateWilderness = true;

        public bool ExportDataAutomatically = true;
        public bool ExportRawHeightmap = true;
        public bool ExportPNGHeightmap = false;
        [System.Obsolete("Heightmap now exported as Raw only")]
        public bool GenerateTerrainAsTGA = false;
        [System.Obsolete("Heightmap now exported as Raw only")]
        public bool UsePartialHeightMap = false;
        [System.Obsolete("Heightmap now exported as Raw only")]
        public bool UseTwoChannelHeightMap = false;
        public bool DrawRoadDebugOverlay = false;
        public bool DrawZoneOverlay = false;
        public bool DrawPopulationDensity = false;
        public bool DrawLotOverlay = false;
        public bool DrawHubOverlay = false;
        public bool DediVerbose = false;
        
        public int WorldSize { get; private set; }
        public string WorldName { get; private set; }
        public int Seed { get; private set; }
        /// <summary>
        /// These three properties read WorldGenerationRules.Instance on every access, so they
        /// follow that object and not a value captured here.
        /// </summary>
        public string RulesetName => RuleInstance.RulesetName;
        public Ruleset CurrentRuleset => RuleInstance.CurrentRuleset;
        public WorldGenerationRules RuleInstance => WorldGenerationRules.Instance;

        /// <summary>
        /// Only the constructor sets this. ResetRules changes Seed and WorldName but leaves the
        /// seed string that was first given.
        /// </summary>
        public string OriginalSeedString = "";

        public Texture2D TerrainMap;
        /// <summary>
        /// The constructor allocates textures only. This array, like the byte arrays below, is left
        /// null by this class until something assigns it.
        /// </summary>
        public float[,] HeightData;

        public Texture2D BiomeMap;
        public byte[,] BiomeData;

        public Texture2D SplatMap1;
        public byte[,] SplatMap1Data;
        public Texture2D SplatMap2;
        public byte[,] SplatMap2Data;
        public Texture2D SplatMap3;
        public byte[,] SplatMap3Data;
        public bool SplatMap3AsTGA = false;
        public Texture2D SplatMap3DisplayTex;

        /// <summary>
        /// Radiation is coarser than the other maps: WorldSize / 16 per side, floored, so 8192
        /// gives 512 x 512.
        /// </summary>
        public Texture2D RadiationMap;
        public byte[,] RadiationData;

        public List<WaterInfo> WaterSources;

        public bool OutputTerrain = true;
        public bool OutputBiomes = true;

        public DynamicPrefabDecorator PrefabDecorator { get; private set; }
        public List<PlayerSpawn> PlayerSpawns;
        /// <summary>
        /// Replaced by a new generator seeded with Seed on construction and on every ResetRules.
        /// </summary>
        public RandomNumberGenerator Random { get; private set; }
        public RandomTownNameGenerator TownNameGenerator;
        public SocketUtils.IRoadCreator TownStreetGenerator;

        /// <summary>
        /// Ground types encoded as RGBA channel masks. WASTELANDGROUND and DIRTGROUND share the
        /// blue channel and differ only in alpha, as do SIDEWALKGROUND and an all-zero colour.
        /// </summary>
        public Color SNOWGROUND = new Color(1f, 1f, 1f, 0);
        public Color FORESTGROUND = new Color(0f, 1f, 1f, 0);
        public Color BURNTGROUND = new Color(1f, 0f, 1f, 0);
        public Color WASTELANDGROUND = new Color(0f, 0f, 1f, 1);
        public Color DESERTGROUND = new Color(1f, 1f, 0f, 0);
        public Color ASPHALTGROUND = new Color(1f, 0f, 0f, 0);
        public Color GRAVELGROUND = new Color(0f, 1f, 0f, 0);
        public Color DIRTGROUND = new Color(0f, 0f, 1f, 0);
        public Color SIDEWALKGROUND = new Color(0f, 0f, 0f, 1);

        /// <summary>
        /// Indexed [x, y] with one socket per 8 world units. An 8192 world gives 1024 x 1024, so
        /// TotalSocketCount is 1,048,576.
        /// </summary>
        public Socket[,] Sockets;
        public int TotalSocketCount;
        public int SocketBorderDistance = 10;

        /// <summary>
        /// Returns false both for an index outside either axis and for a cell that holds no socket.
        /// Out-of-range calls leave _socket null, for example (-1, 0) or (1024, 0) on a 1024-wide
        /// grid.
        /// </summary>
        public bool TryGetSocketByGridPos(int _x, int _y, out Socket _socket)
        {
            _socket = null;

            if (_x >= Sockets.GetLength(0) || _x < 0)
                return false;

            if (_y >= Sockets.GetLength(1) || _y < 0)
                return false;

            _socket = Sockets[_x, _y];

            return _socket != null;
        }

        /// <summary>
        /// With _centeredWorldPosition, coordinates run from -WorldSize/2, so half the size is
        /// added first. For example (-4096, 10) on 8192 becomes (0, 4106), which is grid (0, 513).
        /// Integer division truncates toward zero, so an uncentered x of -1 to -7 still maps to
        /// column 0.
        /// </summary>
        public bool TryGetSocketByWorldPos(int _x, int _y, out Socket _socket, bool _centeredWorldPosition = false)
        {
            if (_centeredWorldPosition)
            {
                _x += WorldSize / 2;
                _y += WorldSize / 2;
            }
            return TryGetSocketByGridPos(_x / 8, _y / 8, out _socket);
        }

        public GenerationRules(string _worldSeed, int _worldSize = 8192)
        {
            OriginalSeedString = _worldSeed;
            // Every seeded value below, including the name, random generator and Path layouts,
            // comes from this integer hash of the seed string.
            Seed = _worldSeed.GetHashCode();

            // Seed is passed in, so GetGeneratedWorldName uses it instead of hashing the string
            // again, unless the hash is exactly zero.
            WorldName = GetGeneratedWorldName(_worldSeed, _worldSize, Seed);
            WorldSize = _worldSize;
            
            PrefabDecorator = new DynamicPrefabDecorator();
            Random = new RandomNumberGenerator(Seed);
            TownNameGenerator = new RandomTownNameGenerator();
            TownStreetGenerator = new SocketUtils.RoadCreator();

            // WorldSize is expected to be a multiple of 8. Any remainder is dropped by the integer
            // division.
            Sockets = new Socket[WorldSize / 8, WorldSize / 8];
            TotalSocketCount = Sockets.GetLength(0) * Sockets.GetLength(1);

            WaterSources = new List<WaterInfo>();

            TerrainMap = new Texture2D(WorldSize, WorldSize, TextureFormat.RGBA32, false);
            BiomeMap = new Texture2D(WorldSize, WorldSize);
            SplatMap3 = new Texture2D(WorldSize, WorldSize, TextureFormat.RGBA32, false);
            SplatMap3DisplayTex = new Texture2D(WorldSize, WorldSize, TextureFormat.RGBA32, false);
            RadiationMap = new Texture2D(Mathf.FloorToInt(WorldSize / 16f), Mathf.FloorToInt(WorldSize / 16f), TextureFormat.RGBA32, false);
        }

        /// <summary>
        /// Repeats the constructor's setup for a new seed and size on the existing object. The old
        /// textures are destroyed before the new ones are made.
        /// </summary>
        public void ResetRules(string _worldSeed, int _worldSize = 8192)
        {
            Seed = _worldSeed.GetHashCode();

            WorldName = GetGeneratedWorldName(_worldSeed, _worldSize, Seed);
            WorldSize = _worldSize;

            PrefabDecorator = new DynamicPrefabDecorator();
            Random = new RandomNumberGenerator(Seed);
            TownNameGenerator = new RandomTownNameGenerator();
            TownStreetGenerator = new SocketUtils.RoadCreator();

            Sockets = new Socket[WorldSize / 8, WorldSize / 8];
            TotalSocketCount = Sockets.GetLength(0) * Sockets.GetLength(1);

            WaterSources = new List<WaterInfo>();

            // The old maps' native memory is freed before the new ones are made.
            Object.Destroy(TerrainMap);
            Object.Destroy(BiomeMap);
            Object.Destroy(SplatMap3);
            Object.Destroy(SplatMap3DisplayTex);
            Object.Destroy(RadiationMap);
            TerrainMap = new Texture2D(WorldSize, WorldSize, TextureFormat.RGBA32, false);
            BiomeMap = new Texture2D(WorldSize, WorldSize);
            SplatMap3 = new Texture2D(WorldSize, WorldSize, TextureFormat.RGBA32, false);
            SplatMap3DisplayTex = new Texture2D(WorldSize, WorldSize, TextureFormat.RGBA32, false);
            RadiationMap = new Texture2D(Mathf.FloorToInt(WorldSize / 16f), Mathf.FloorToInt(WorldSize / 16f), TextureFormat.RGBA32, false);
        }

        /// <summary>
        /// Accepts only names that are keys of RuleInstance.Rulesets. An unknown name returns false
        /// and leaves the current ruleset unchanged.
        /// </summary>
        public bool SetRulesetName(string _ruleset)
        {
            if (RuleInstance.Rulesets.ContainsKey(_ruleset))
            {
                RuleInstance.RulesetName = _ruleset;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adding the size means the same seed gives a different name at each world size. For
        /// example, hash 1000 at 8192 asks for name 9192. The int sum wraps on overflow instead of
        /// throwing.
        /// </summary>
        public static string GetGeneratedWorldName(string _worldSeedName, int _worldSize = 8192, int _worldSeed = 0)
        {
            int worldSeedHash = _worldSeed != 0 ? _worldSeed : _worldSeedName.GetHashCode();
            return new RandomCountyNameGenerator().GetName(worldSeedHash + _worldSize);
        }
    }
}

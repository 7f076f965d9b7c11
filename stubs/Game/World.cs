// Plain stand-ins for the game's world and voxel engine: World (its clock and chunk, entity and
// block internals), chunks and clusters, blocks, block values, textures and meshes, the voxel ray
// cast, region files, the AI director and the block ticker. They hold what the HUD's debug panels
// and the journal read; no world is simulated here.
using System.Collections.Generic;
using UnityEngine;

public class World
{
	public ulong worldTime;

	public AIDirector aiDirector = new AIDirector();

	public ChunkManager m_ChunkManager = new ChunkManager();

	public List<Entity> Entities = new List<Entity>();

	public List<ChunkCluster> ChunkClusters = new List<ChunkCluster> { new ChunkCluster() };

	public List<SSpawnedEntity> Last4Spawned = new List<SSpawnedEntity>();

	public EntityPlayerLocal primaryPlayer;

	public bool remote;

	public static Vector3i worldToBlockPos(Vector3 _pos) => new Vector3i(_pos.x, _pos.y, _pos.z);

	public static int toChunkXZ(int _v) => _v >> 4;

	public static int toBlockXZ(int _v) => _v & 15;

	public static int toBlockY(int _v) => _v & 255;

	/// <summary>
	/// Each call builds a fresh chunk at the given coordinates in this stub, whereas the game
	/// returns the loaded chunk, or null when none is loaded.
	/// </summary>
	public Chunk GetChunkSync(int _x, int _z) => new Chunk { X = _x, Z = _z };

	public bool IsRemote() => remote;

	public WorldBlockTicker GetWBT() => new WorldBlockTicker();

	public EntityPlayerLocal GetPrimaryPlayer() => primaryPlayer;

	public Vector3 GetTerrainNormalAt(int _x, int _z) => Vector3.up;
}

public class WorldBlockTicker
{
	public int GetCount() => 0;
}

public class AIDirector
{
	public float GetHeatValueForBlockPos(Vector3i _pos, out int _count)
	{
		_count = 0;
		return 0f;
	}
}

public struct SSpawnedEntity
{
	public string name;

	public Vector3 pos;

	public float distanceToLocalPlayer;
}

public class ChunkManager
{
	public int GetDisplayedChunkGameObjectsCount() => 0;

	public List<ChunkGameObject> GetFreeChunkGameObjects() => new List<ChunkGameObject>();

	public void DebugOnGUI(float _x, float _y, int _size)
	{
	}
}

public class ChunkGameObject
{
	public static int InstanceCount;
}

public class ChunkCluster
{
	public Chunk GetChunkFromWorldPos(Vector3i _pos) => new Chunk { X = World.toChunkXZ(_pos.x), Z = World.toChunkXZ(_pos.z) };

	public int GetBlockFaceTexture(Vector3i _blockPos, BlockFace _blockFace) => 0;

	public void DebugOnGUI(float _x, float _y, int _size)
	{
	}
}

public class ChunkAreaBiomeSpawnData
{
	public override string ToString() => "no spawn data";
}

public enum EnumDecoAllowed
{
	Everything,
	Nothing
}

public class Chunk
{
	public enum LIGHT_TYPE
	{
		SUN,
		BLOCK
	}

	public int X { get; set; }

	public int Z { get; set; }

	public static Vector3i ToAreaMasterChunkPos(Vector3i _worldPos) => new Vector3i(_worldPos.x & ~79, _worldPos.y, _worldPos.z & ~79);

	public Vector3i ToWorldPos() => new Vector3i(X * 16, 0, Z * 16);

	public ChunkAreaBiomeSpawnData GetChunkBiomeSpawnData() => new ChunkAreaBiomeSpawnData();

	public int GetTris() => 0;

	public int GetTrisInMesh(int _idx) => 0;

	public int GetSizeOfMesh(int _idx) => 0;

	public BlockValue GetBlock(int _x, int _y, int _z) => new BlockValue();

	public byte GetLight(int _x, int _y, int _z, LIGHT_TYPE _type) => 15;

	public byte GetStability(int _x, int _y, int _z) => 0;

	public sbyte GetDensity(int _x, int _y, int _z) => 0;

	public byte GetHeight(int _x, int _z) => 0;

	public byte GetTerrainHeight(int _x, int _z) => 0;

	public EnumDecoAllowed GetDecoAllowedAt(int _x, int _z) => EnumDecoAllowed.Everything;
}

public enum BlockFace
{
	Top,
	Bottom,
	North,
	West,
	South,
	East,
	None
}

public struct BlockValue
{
	public int type;

	public byte rotation;

	public override string ToString() => "type=" + type + " rot=" + rotation;
}

public class BlockShape
{
	public BlockFace GetRotatedBlockFace(BlockValue _bv, BlockFace _face) => _face;

	public bool IsTerrain() => false;

	public string GetName() => GetType().Name;

	public int GetVertexCount() => 0;

	public int GetTriangleCount() => 0;
}

public class BlockShapeModelEntity : BlockShape
{
	public string modelName = "";
}

public class Block
{
	public enum EnumUVState
	{
		Default,
		Local,
		Global
	}

	public static Block[] list = { new Block() };

	public BlockShape shape = new BlockShape();

	public byte MeshIndex;

	public EnumUVState[] UseGlobalUV = new EnumUVState[6];

	public byte lightOpacity;

	public int GetSideTextureId(BlockValue _bv, BlockFace _face) => 0;

	public string GetBlockName() => "air";

	public byte GetLightValue(BlockValue _bv) => 0;
}

public class BlockTextureData
{
	public static BlockTextureData[] list = { new BlockTextureData() };

	public string Name = "none";

	public int TextureID;
}

public class MeshDescription
{
	public const byte MESH_OPAQUE = 0;

	public static MeshDescription[] meshes = { new MeshDescription() };

	public TextureAtlas textureAtlas = new TextureAtlas();
}

public class TextureAtlas
{
	public UVMappingEntry[] uvMapping = new UVMappingEntry[1];
}

public struct UVMappingEntry
{
	public bool bGlobalUV;
}

public struct HitDetails
{
	public Vector3i blockPos;

	public int clrIdx;

	public BlockValue blockValue;

	public BlockFace blockFace;
}

public class WorldRayHitInfo
{
	public bool bHitValid;

	public HitDetails hit;

	public Vector3i lastBlockPos;

	public string tag = "";

	public Transform transform;
}

public class Voxel
{
	public static WorldRayHitInfo voxelRayHitInfo = new WorldRayHitInfo();

	/// <summary>
	/// Always misses in this stub, unlike the game, which casts the ray through the blocks.
	/// </summary>
	public static bool Raycast(World _world, Ray _ray, float _distance, int _mask, int _layerMask, float _f) => false;
}

public class RegionFile
{
	public static Vector2i ChunkXzToRegionXz(Vector2i _chunkXz) => new Vector2i(_chunkXz.x >> 5, _chunkXz.y >> 5);
}

// Plain stand-ins for the game's entity system (Entity, EntityAlive, EntityPlayer, EntityPlayerLocal)
// and what hangs off an entity: buffs and custom variables, stats, stealth, random, body damage,
// inventory and items. They hold the fields their callers read; no simulation runs here.
using System.Collections.Generic;
using DynamicMusic;
using DynamicMusic.Factories;
using UnityEngine;

public class Entity : MonoBehaviour
{
	public static int InstanceCount;

	public Vector3 position;

	public Vector3 rotation;

	public Vector3i chunkPosAddedEntityTo;
}

public class EntityAlive : Entity
{
	public EntityBuffs Buffs = new EntityBuffs();

	public Inventory inventory = new Inventory();

	public EntityRandom rand = new EntityRandom();

	public BodyDamage bodyDamage;

	public float speedVertical;

	public bool RootMotion;

	public int walkType;

	public bool dead;

	public bool inElevator;

	public string EntityName { get; set; } = "zombie";

	public bool Climbing { get; set; }

	public bool IsBreakingDoors { get; set; }

	public bool IsDead() => dead;

	public bool IsAlive() => !dead;

	public bool IsInElevator() => inElevator;

	public int GetWalkType() => walkType;

	public string GetRightHandTransformName() => "RightHand";
}

public class EntityPlayer : EntityAlive
{
	public BiomeDefinition biomeStandingOn;

	public EntityStats Stats = new EntityStats();
}

public class EntityPlayerLocal : EntityPlayer
{
	public bool bFirstPersonView = true;

	public bool Spawned = true;

	public PlayerActionsLocal playerInput = new PlayerActionsLocal();

	public Transform cameraTransform;

	public DynamicMusicSystem DynamicMusicManager = DynamicMusicComponentFactory.CreateDynamicMusicSystem();

	public PlayerStealth Stealth = new PlayerStealth();

	public void SwitchFirstPersonView(bool _b) => bFirstPersonView = _b;

	public void OnHUD()
	{
	}

	public Vector3 GetPosition() => position;

	/// <summary>
	/// The ray always points along world forward from the entity's position in this stub, whereas
	/// the game aims it from the player's camera.
	/// </summary>
	public Ray GetLookRay() => new Ray(position, Vector3.forward);
}

public class EntityBuffs
{
	public List<ActiveBuff> ActiveBuffs = new List<ActiveBuff>();

	public Dictionary<string, float> CVars = new Dictionary<string, float>();

	public float GetCustomVar(string _name)
	{
		float value;
		return CVars.TryGetValue(_name, out value) ? value : 0f;
	}
}

public class ActiveBuff
{
	public BuffClass BuffClass { get; set; }

	public string BuffName { get; set; }
}

public class BuffClass
{
	public Color IconColor = Color.white;
}

public class EntityStats
{
	public float OutsideTemperature = 70f;

	public float GetOutsideTemperature() => OutsideTemperature;
}

public class EntityRandom
{
	private readonly System.Random random = new System.Random(0);

	/// <summary>A whole number from _min up to, not including, _max.</summary>
	public int RandomRange(int _min, int _max) => random.Next(_min, _max);
}

public struct BodyDamage
{
	public EnumEntityStunType CurrentStun;
}

public class PlayerStealth
{
	public float lightLevel;

	public float noiseVolume;
}

public class Inventory
{
	public ItemClass holdingItem { get; set; } = new ItemClass();

	public ItemInventoryData holdingItemData { get; set; }
}

public class ItemClass
{
	public ItemHoldType HoldType = new ItemHoldType();
}

public class ItemHoldType
{
	public int Value { get; set; }
}

public class ItemClassBlock : ItemClass
{
	public class ItemBlockInventoryData : ItemInventoryData
	{
		public ItemValue itemValue = new ItemValue();

		public byte rotation;
	}
}

public class ItemInventoryData
{
	public WorldRayHitInfo hitInfo = new WorldRayHitInfo();
}

public class ItemValue
{
	public int type;

	public BlockValue ToBlockValue() => new BlockValue { type = type };
}

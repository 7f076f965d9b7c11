using System;
using UnityEngine;

/// <summary>The game's root behaviour: it holds the world, the game state and the edit mode.</summary>
public class GameManager : MonoBehaviour
{
	public static GameManager Instance;

	public static bool IsDedicatedServer;

	public World World;

	public GameStateManager gameStateManager = new GameStateManager();

	public bool bEditMode;

	private readonly BlockTool blockTool = new BlockTool();

	private DynamicPrefabDecorator prefabDecorator = new DynamicPrefabDecorator();

	public event Action<World> OnWorldChanged;

	private void Awake()
	{
		Instance = this;
	}

	private void Update()
	{
		WorldGenerationEngine.GenerationManager.Update();
	}

	/// <summary>Makes _world the running world and starts the game in it.</summary>
	public void SetWorld(World _world)
	{
		World = _world;
		gameStateManager.bGameStarted = _world != null;
		OnWorldChanged?.Invoke(_world);
	}

	public bool IsEditMode()
	{
		return bEditMode;
	}

	public BlockTool GetActiveBlockTool()
	{
		return blockTool;
	}

	public DynamicPrefabDecorator GetDynamicPrefabDecorator()
	{
		return prefabDecorator;
	}

	/// <summary>Queues a tooltip line with its sound and event on the HUD of the player's UI.</summary>
	public static void ShowTooltipWithEvent(EntityPlayerLocal _player, string _text, string _sound, ToolTipEvent _event)
	{
		LocalPlayerUI ui = LocalPlayerUI.GetUIForPrimaryPlayer();
		if (ui != null)
		{
			ui.GetComponentInChildren<NGuiWdwInGameHUD>().SetTooltipText(_text, _sound, _event);
		}
	}
}

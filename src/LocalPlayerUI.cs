using System;
using UnityEngine;

/// <summary>
/// The root of a local player's UI: its XUi, camera and window managers sit on it or below it.
/// The first one made is the primary UI.
/// </summary>
public class LocalPlayerUI : MonoBehaviour
{
	private EntityPlayerLocal player;

	private readonly PlayerActionsLocal ownInput = new PlayerActionsLocal();

	public static LocalPlayerUI primaryUI { get; private set; }

	public event Action<EntityPlayerLocal> OnEntityPlayerLocalAssigned;

	public static LocalPlayerUI GetUIForPrimaryPlayer()
	{
		return primaryUI;
	}

	public EntityPlayerLocal entityPlayer
	{
		get { return player; }
		set
		{
			player = value;
			OnEntityPlayerLocalAssigned?.Invoke(value);
		}
	}

	public PlayerActionsLocal playerInput => player != null ? player.playerInput : ownInput;

	public XUi xui => GetComponentInChildren<XUi>();

	public Camera camera => GetComponentInChildren<Camera>();

	public GUIWindowManager windowManager => GetComponent<GUIWindowManager>();

	private void Awake()
	{
		if (!primaryUI)
		{
			primaryUI = this;
		}
	}

	private void OnDestroy()
	{
		if (primaryUI == this)
		{
			primaryUI = null;
		}
	}
}

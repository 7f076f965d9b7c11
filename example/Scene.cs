// The scenes the engine would load: the game manager alone (a dedicated server), or the client
// scene with the local player's UI and HUD, a local player, a zombie and a blinking light.
using System;
using UnityEngine;

/// <summary>
/// Holds what CreateClient built, so the caller can reach the console, world, player, HUD, zombie
/// and light.
/// </summary>
public class Scene
{
	public GameManager GameManager;

	public SdtdConsole Console;

	public World World;

	public LocalPlayerUI PlayerUI;

	public NGuiWdwInGameHUD HUD;

	public EntityPlayerLocal Player;

	public AvatarZombie01Controller Zombie;

	public Blinking Light;

	public static GameManager CreateGameManager()
	{
		// Unity runs Awake as each component is added to an active object, so ThreadManager and
		// SdtdConsole have registered their static instances by the time the GameManager is
		// returned.
		GameObject go = new GameObject("GameManager");
		go.AddComponent<ThreadManager>();
		go.AddComponent<SdtdConsole>();
		go.AddComponent<ConnectionManager>();
		return go.AddComponent<GameManager>();
	}

	public static Scene CreateClient()
	{
		// GenerateWorld sets this flag to true, so the client scene sets it back before building.
		GameManager.IsDedicatedServer = false;
		Scene scene = new Scene();
		scene.GameManager = CreateGameManager();
		// The SdtdConsole added in CreateGameManager, through which Program runs each typed line.
		scene.Console = scene.GameManager.GetComponent<SdtdConsole>();
		scene.World = new World();

		GameObject playerObject = new GameObject("Player");
		scene.Player = playerObject.AddComponent<EntityPlayerLocal>();
		// The camera is a child of the player, and its transform becomes the player's
		// cameraTransform.
		GameObject cameraObject = new GameObject("PlayerCamera");
		cameraObject.transform.parent = playerObject.transform;
		cameraObject.AddComponent<Camera>();
		scene.Player.cameraTransform = cameraObject.transform;
		scene.World.primaryPlayer = scene.Player;

		// The UI is built inactive and then switched on, so every behaviour wakes with the whole
		// hierarchy in place, as when a scene loads.
		GameObject ui = new GameObject("LocalPlayerUI");
		ui.SetActive(false);
		scene.PlayerUI = ui.AddComponent<LocalPlayerUI>();
		ui.AddComponent<GUIWindowManager>();
		ui.AddComponent<NGUIWindowManager>();
		// Makes one child per EnumNGUIWindow member, named after it, which NGUIWindowManager finds
		// by name. TooltipTexture gets a UITexture; every other window gets the UILabel that
		// SetLabelText reads.
		foreach (EnumNGUIWindow window in Enum.GetValues(typeof(EnumNGUIWindow)))
		{
			GameObject go = child(ui, window.ToString());
			if (window == EnumNGUIWindow.TooltipTexture)
			{
				go.AddComponent<UITexture>();
			}
			else
			{
				go.AddComponent<UILabel>();
			}
		}
		// LocalPlayerUI.camera finds this camera with GetComponentInChildren.
		child(ui, "Camera").AddComponent<Camera>();
		GameObject xui = child(ui, "XUi");
		child(xui, "CenterBottom").transform.position = new Vector3(0f, 0f, 0f);
		xui.AddComponent<XUi>();
		GameObject hud = child(ui, "HUD");
		hud.AddComponent<GUIFPS>();
		scene.HUD = hud.AddComponent<NGuiWdwInGameHUD>();
		// The player is set while the UI is still inactive, so behaviours that read entityPlayer
		// when they wake find it.
		scene.PlayerUI.entityPlayer = scene.Player;
		// On activation, LocalPlayerUI.Awake makes this UI the primary UI if none exists;
		// ShowTooltipWithEvent reaches the HUD through it.
		ui.SetActive(true);
		// Starts the game and raises OnWorldChanged after activation, so behaviours that
		// subscribed while waking receive it.
		scene.GameManager.SetWorld(scene.World);

		scene.Zombie = CreateZombie<AvatarZombie01Controller>();
		scene.Light = CreateLight();
		return scene;
	}

	/// <summary>
	/// A zombie entity whose model has the bones and gore anchors the controllers look up, and a
	/// ragdoll's joint, body and collider on each upper limb.
	/// </summary>
	public static T CreateZombie<T>() where T : AvatarZombie01Controller
	{
		GameObject zombie = new GameObject("Zombie");
		zombie.AddComponent<EntityAlive>();
		GameObject model = child(zombie, "Model");
		GameObject biped = child(model, "zombie01");
		biped.AddComponent<Animator>();
		biped.AddComponent<OnAnimatorIKForwardCall>();
		child(biped, "Position").AddComponent<Renderer>();
		GameObject hips = child(biped, "Hips");
		GameObject lowerBack = child(hips, "LowerBack");
		GameObject spine = child(lowerBack, "Spine");
		GameObject spine1 = child(spine, "Spine1");
		GameObject neck = child(spine1, "Neck");
		GameObject head = child(neck, "Head");
		// The gore anchors are children named and tagged alike, which GameUtils.FindTagInChilds
		// finds depth-first by tag.
		tagged(neck, "L_HeadGore");
		foreach (string side in new[] { "Left", "Right" })
		{
			// On each side, the upper arm and the upper leg get a ragdoll, four bones in all.
			GameObject arm = ragdoll(child(spine1, side + "Arm"));
			tagged(arm, "L_" + side + "UpperArmGore");
			GameObject foreArm = child(arm, side + "ForeArm");
			tagged(foreArm, "L_" + side + "LowerArmGore");
			GameObject hand = child(foreArm, side + "Hand");
			if (side == "Right")
			{
				child(hand, "Gunjoint");
			}
			GameObject upLeg = ragdoll(child(hips, side + "UpLeg"));
			tagged(upLeg, "L_" + side + "UpperLegGore");
			GameObject leg = child(upLeg, side + "Leg");
			tagged(leg, "L_" + side + "LowerLegGore");
		}
		// The controller is added last, once the whole model hierarchy exists. The model name
		// passed matches the biped object's name.
		T controller = zombie.AddComponent<T>();
		controller.SwitchModelAndView("zombie01", false, true);
		return controller;
	}

	public static Blinking CreateLight()
	{
		GameObject light = new GameObject("Light");
		// Keeps Blinking from waking until the LightLOD exists and its StateRate is 2.
		light.SetActive(false);
		light.AddComponent<LightLOD>().StateRate = 2f;
		Blinking blinking = light.AddComponent<Blinking>();
		light.SetActive(true);
		return blinking;
	}

	private static GameObject child(GameObject _parent, string _name)
	{
		GameObject go = new GameObject(_name);
		go.transform.parent = _parent.transform;
		return go;
	}

	private static GameObject ragdoll(GameObject _bone)
	{
		// Returns the same bone, so calls can be nested inside child.
		_bone.AddComponent<CharacterJoint>();
		_bone.AddComponent<Rigidbody>();
		_bone.AddComponent<Collider>();
		return _bone;
	}

	private static void tagged(GameObject _parent, string _tag)
	{
		child(_parent, _tag).tag = _tag;
	}
}

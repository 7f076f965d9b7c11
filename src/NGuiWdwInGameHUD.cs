/*
 * Drives the in-game HUD for one local player: it registers global hotkey actions for the debug
 * overlay, view switching, HUD toggling and the FPS readout, keeps a queue of tooltip lines with
 * their alert sounds and optional event handlers, and shows timed info text and the enemy counter.
 * Update fades the tooltip label toward a target alpha and, once the countdown has passed and the
 * XUi is ready, takes the next queued tooltip through DisplayTooltipText. OnGUI opens or closes
 * the window named by a game stat and calls the player's HUD hook. When the HUD is enabled and the
 * game is running, it also draws the counters, info text and immediate-mode debug panels. The
 * debug panels are stacked vertically: each takes a y and returns the y below itself, and most lay
 * out in two passes so their background box can be sized before the text is drawn. Start needs the
 * window manager that Awake looks up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using InControl;
using UnityEngine;
using XMLData.Item;
using MusicUtils.Enums;


public class NGuiWdwInGameHUD : MonoBehaviour
{
    /// <summary>
    /// Static, so every HUD instance shares this style; each Awake sets its font and bold style
    /// again.
    /// </summary>
    public static GUIStyle guiStyleHUDEntityName = new GUIStyle();
    /// <summary>
    /// Style for all debug panel text; Awake gives it the loaded font at size 12, bold.
    /// </summary>
    private static GUIStyle guiStyleDebug = new GUIStyle();

    //Overlay Textures
    public Texture2D[] overlayDamageTextures = new Texture2D[8];
    public Texture2D[] overlayDamageBloodDrops = new Texture2D[3];
    public Texture2D[] StealthIcons = new Texture2D[5];
    public Texture2D[] StealthOverlays = new Texture2D[2];

    public Texture2D CrosshairTexture;
    public Texture2D CrosshairDamage;
    public Texture2D CrosshairUpgrade;
    public Texture2D CrosshairRepair;
    public Texture2D CrosshairAiming;
    public Texture2D CrosshairPowerSource;
    public Texture2D CrosshairPowerItem;

    public Transform FocusCube;

    public float crosshairAlpha = 1;
    public bool showCrosshair = true;

    /// <summary>
    /// Debug overlay mode, cycled 0, 1, 2, 3 by the ShowDebugData action. Any nonzero value makes
    /// hudGameRunning draw the debug panels, and HandleWorldChanged resets it to 0.
    /// </summary>
    int iShowDebugData = 0;

    protected GameManager gameManager;
    /// <summary>
    /// Static font shared by both GUI styles, loaded from Resources in Awake.
    /// </summary>
    private static Font font;

    /// <summary>
    /// Gates DisplayTooltipText so each shown tooltip stays up for the countdown before the next
    /// one is taken; DisplayTooltipText restarts it only when it actually shows a line.
    /// </summary>
    CountdownTimer countdownTooltip = new CountdownTimer(5f, true);    //5 sec

    /// <summary>
    /// FPS display mode: 0 hides GUIFPS and 1 shows it. Mode 2 can only be reached while the debug
    /// menu preference is on; it keeps GUIFPS on and also makes hudGameRunning draw the heat box.
    /// </summary>
    private int showFPSMode;

    //NGUI Overrides
    UILabel uilabelZombieCounter;
    /// <summary>
    /// Enemy counter number and its caption label. Both are hidden while info text is showing, and
    /// the caption is also hidden when the count is zero.
    /// </summary>
    UILabel uilabelZombieCounterLabel;

    /// <summary>
    /// Tooltip line label: found in Start, moved by CalculateTooltipPosition, faded by Update and
    /// filled by DisplayTooltipText.
    /// </summary>
    UILabel uilabelTooltipLine;
    UILabel uilabelInfoText;
    UITexture uitextureTooltipTexture;
    /// <summary>
    /// Localized text waiting to be copied into uilabelInfoText by the next OnGUI call while
    /// bInfoTextNeedsUpdate is set.
    /// </summary>
    string showInfoText;
    /// <summary>
    /// Target alpha that Update eases the tooltip label and texture toward. It is 1 right after a
    /// tooltip is shown and 0 once the queue is found empty.
    /// </summary>
    float tooltipLineAlpha;
    private float showInfoTextTime;
    private bool bInfoTextNeedsUpdate;
    /// <summary>
    /// Name of the window this HUD opened because of the ShowWindow game stat. Keeping it lets
    /// OnGUI close exactly that window once the stat is cleared, and only once.
    /// </summary>
    string wdwOpenedOnGameStatsShowWindow;
    /// <summary>
    /// Voice-chat indicator window that Update shows or hides every frame.
    /// </summary>
    Transform wdwVoiceTalkEnabled;

    GUIFPS guiFPS;


    ulong lastDrawnWorldTime;

    public PlayerActionsLocal playerInput;
    private EntityPlayerLocal playerEntity;
    private LocalPlayerUI playerUI;
    private GUIWindowManager windowManager;
    private NGUIWindowManager nguiWindowManager;

    /// <summary>
    /// Tooltip height as a fraction of the camera's pixel height, measured from the screen bottom.
    /// It is -1 until Start measures it from the label's authored position; for example, a label at
    /// screen y 120 on a 1080-pixel camera gives about 0.111.
    /// </summary>
    private float tooltipLineRelativePositionFromBottom = -1;

    private bool pauseToolTips;
    /// <summary>
    /// Screen size the heat box style was last built for; a different size makes debugShowHeatValue
    /// rebuild the style and box size.
    /// </summary>
    private Vector2i lastResolution;
    private GUIStyle boxStyle;
    private int boxAreaHeight;
    private int boxAreaWidth;
    /// <summary>
    /// Sampling state for the Player panel's speed readout: the position and time of the last
    /// sample, and the speed computed between the last two samples.
    /// </summary>
    private Vector3 lastPlayerPos;
    private float lastPlayerTime;
    private float playerSpeed;

    /// <summary>
    /// Three parallel lists kept in step by index: SetTooltipText appends to all three together,
    /// and DisplayTooltipText removes the head of each. All three stay null until the first tooltip
    /// is queued, so every reader checks for null.
    /// </summary>
    private List<string> tooltipQueue = null;
    private List<string> alertSoundQueue = null;
    private List<ToolTipEvent> tooltipEventQueue = null;

    /// <summary>
    /// Row height in pixels for one line of debug text. Panels advance y by this per row and by 21
    /// for a header.
    /// </summary>
    private const int cLineHeight = 16;

    /// <summary>
    /// Looks up the managers, configures both styles, registers the global hotkey actions and
    /// subscribes to world changes. Start relies on nguiWindowManager being set here.
    /// </summary>
    protected void Awake()
    {
        gameManager = FindObjectOfType(typeof(GameManager)) as GameManager;
        // The HUD sits under the player's UI hierarchy, so the player UI and both window managers
        // are taken from its parents rather than searched for globally.
        playerUI = GetComponentInParent<LocalPlayerUI>();
        windowManager = GetComponentInParent<GUIWindowManager>();
        nguiWindowManager = GetComponentInParent<NGUIWindowManager>();

        font = (Font)Resources.Load("Fonts/font", typeof(Font));

        guiStyleDebug.font = font;
        guiStyleDebug.fontSize = 12;
        guiStyleDebug.fontStyle = FontStyle.Bold;

        guiStyleHUDEntityName.font = font;
        guiStyleHUDEntityName.fontStyle = FontStyle.Bold;

        iShowDebugData = 0;

        // Resolved here because Update shows or hides this window every frame.
        wdwVoiceTalkEnabled = nguiWindowManager.GetWindow(EnumNGUIWindow.VoiceTalkEnabled);

        guiFPS = transform.GetComponent<GUIFPS>();

        //Register Actions
        NGuiAction debugMenuAction =
            new NGuiAction("Show Debug Data", PlayerActionsGlobal.Instance.ShowDebugData);
        // Cycles 0, 1, 2, 3 and back to 0; modes 1 to 3 all show the same debug panels.
        debugMenuAction.SetClickActionDelegate(() => { iShowDebugData = (iShowDebugData + 1) % 4; });
        // The enabled check reads the DebugMenuEnabled preference each time it is queried, so
        // toggling the preference takes effect without re-registering.
        debugMenuAction.SetIsEnabledDelegate(() => GamePrefs.GetBool(EnumGamePrefs.DebugMenuEnabled));

        NGuiAction switchViewHUDWindowAction =
            new NGuiAction("TPV", PlayerActionsGlobal.Instance.SwitchView);
        switchViewHUDWindowAction.SetClickActionDelegate(() =>
        {
            // The player may not be assigned yet when the key is pressed, so the switch is skipped
            // rather than dereferencing null.
            if (playerEntity)
                playerEntity.SwitchFirstPersonView(true);
        });
        // The checked state mirrors the player's first-person flag and reads false while there is
        // no player.
        switchViewHUDWindowAction.SetIsCheckedDelegate(() => playerEntity != null && playerEntity.bFirstPersonView);
        // Enabled only for a spawned, living player, and only with the debug menu preference on.
        switchViewHUDWindowAction.SetIsEnabledDelegate(() => playerEntity != null && playerEntity.Spawned &&
                                                             !playerEntity.IsDead() && GamePrefs.GetBool(EnumGamePrefs.DebugMenuEnabled));

        NGuiAction debugSpawnAction =
            new NGuiAction("DebugSpawn", PlayerActionsGlobal.Instance.DebugSpawn);
        // Toggles the spawn menu window through the XUi window manager.
        debugSpawnAction.SetClickActionDelegate(() => windowManager.SwitchVisible(XUiC_SpawnMenu.ID, false));
        debugSpawnAction.SetIsEnabledDelegate(() => GamePrefs.GetBool(EnumGamePrefs.DebugMenuEnabled));
        NGuiAction switchHudAction = new NGuiAction("SwitchHUD", PlayerActionsGlobal.Instance.SwitchHUD);
        // Flips the HUD flag. With it off, OnGUI returns right after the player's HUD hook, so the
        // counters, info text and debug panels stop drawing.
        switchHudAction.SetClickActionDelegate(() => windowManager.SetHUDEnabled(!windowManager.IsHUDEnabled()));
        NGuiAction showFPSAction = new NGuiAction("ShowFPS", PlayerActionsGlobal.Instance.ShowFPS);
        showFPSAction.SetClickActionDelegate(() =>
        {
            // Without the debug menu the mode cycles 0, 1; with it the mode cycles 0, 1, 2. If the
            // menu is turned off while in mode 2, the next press gives (2+1)%2 = 1.
            showFPSMode = (showFPSMode + 1) % (GamePrefs.GetBool(EnumGamePrefs.DebugMenuEnabled) ? 3 : 2);
            // GUIFPS stays on for modes 1 and 2 and is turned off only for mode 0.
            guiFPS.bEnabled = showFPSMode != 0;
        });

        // All five actions are handed to the window manager together, which owns their hotkey
        // handling from here on.
        windowManager.AddGlobalActions(new List<NGuiAction>()
            {switchViewHUDWindowAction, debugMenuAction, debugSpawnAction, switchHudAction, showFPSAction});

        // Subscribed on the static GameManager.Instance; OnDestroy removes it.
        GameManager.Instance.OnWorldChanged += HandleWorldChanged;
    }

    /// <summary>
    /// Picks up the current player and input, then subscribes to player-assignment, local-player,
    /// split-screen and preference events. OnDisable removes the same four handlers.
    /// </summary>
    private void OnEnable()
    {
        // The player may not be assigned yet. HandleEntityPlayerLocalAssigned replaces both fields
        // when it is, and every use of playerEntity in this class checks for null first or runs
        // only in the game state.
        playerEntity = playerUI.entityPlayer;
        playerInput = playerUI.playerInput;
        playerUI.OnEntityPlayerLocalAssigned += HandleEntityPlayerLocalAssigned;

        LocalPlayerManager.OnLocalPlayersChanged += HandleLocalPlayersChanged;
        LocalPlayerManager.OnSplitScreenModeChanged += HandleSplitScreenModeChanged;

        // Panel defaults chosen on every enable: edit mode turns on Selection, while play mode
        // turns on Player and Spawning. They overwrite the field initializers and any toggles
        // changed in the enable strip each time the component is re-enabled.
        bDebugPlayerEnabled = !GameManager.Instance.IsEditMode();
        bDebugPlayerEffectInfoEnabled = false;
        bDebugSpawningEnabled = !GameManager.Instance.IsEditMode();
        bDebugChunkEnabled = false;
        bDebugCacheEnabled = false;
        bDebugGeneralEnabled = true;
        bDebugFocusedBlockEnabled = true;
        bDebugNetworkEnabled = false;
        bDebugSelectionEnabled = GameManager.Instance.IsEditMode();
        bDebugPrefabEnabled = true;
        bDebugStealthEnabled = false;
        bDebugSleeperEnabled = false;

        GamePrefs.OnGamePrefChanged += OnGamePrefChanged;
    }

    private void OnDisable()
    {
        playerUI.OnEntityPlayerLocalAssigned -= HandleEntityPlayerLocalAssigned;
        LocalPlayerManager.OnLocalPlayersChanged -= HandleLocalPlayersChanged;
        LocalPlayerManager.OnSplitScreenModeChanged -= HandleSplitScreenModeChanged;

        GamePrefs.OnGamePrefChanged -= OnGamePrefChanged;
    }

    /// <summary>
    /// Also replaces playerInput, which Update reads every frame for push-to-talk.
    /// </summary>
    private void HandleEntityPlayerLocalAssigned(EntityPlayerLocal _entity)
    {
        playerEntity = _entity;
        playerInput = playerEntity.playerInput;
    }

    /// <summary>
    /// A split-screen change moves the XUi bottom anchor, so the tooltip line is placed again.
    /// </summary>
    private void HandleSplitScreenModeChanged(SplitScreenMode _mode)
    {
        CalculateTooltipPosition();
    }

    /// <summary>
    /// A change in the number of local players can change the viewport, so the tooltip line is
    /// placed again.
    /// </summary>
    private void HandleLocalPlayersChanged()
    {
        CalculateTooltipPosition();
    }

    private void OnGamePrefChanged(EnumGamePrefs _gp)
    {
        if (_gp == EnumGamePrefs.OptionsScreenBoundsValue)
        {
            //This is needed as the UIRoot is recalculated slightly after the OptionsScreenBoundsValue is changed, so occasionally the CalculateTooltipPosition is getting called too early
            StartCoroutine(calculateTooltipPositionNextFrame());
        }
    }

    /// <summary>
    /// Yields once (null), then repositions on the following frame.
    /// </summary>
    private IEnumerator calculateTooltipPositionNextFrame()
    {
        yield return null;
        CalculateTooltipPosition();
    }

    /// <summary>
    /// Keeps the tooltip label at a fixed fraction of screen height above the XUi CenterBottom
    /// anchor. The anchor is converted to screen space, shifted up by fraction times pixelHeight,
    /// and converted back. For example, 0.1 on a 1080-pixel camera puts the label 108 pixels above
    /// the anchor. Nothing happens if the XUi, the anchor or the label is missing, as before Start.
    /// </summary>
    private void CalculateTooltipPosition()
    {
        if (playerUI.xui != null)
        {
            Transform referenceTransform = playerUI.xui.transform.Find("CenterBottom");
            if (referenceTransform != null && uilabelTooltipLine != null)
            {
                Vector3 uiPosition = uilabelTooltipLine.transform.position;
                // Only y is taken from the converted point; the label keeps its current world x
                // and z.
                uiPosition.y = playerUI.camera.ScreenToWorldPoint(playerUI.camera.WorldToScreenPoint(referenceTransform.transform.position) + (tooltipLineRelativePositionFromBottom * playerUI.camera.pixelHeight) * Vector3.up).y;
                uilabelTooltipLine.transform.position = uiPosition;
            }
        }
    }

    /// <summary>
    /// Resolves the NGUI labels. It records the tooltip label's height as a fraction of screen
    /// height once, from its authored position, before the first call that moves it.
    /// </summary>
    protected void Start()
    {
        uilabelZombieCounter = nguiWindowManager.GetWindow(EnumNGUIWindow.ZombieCounter).GetComponent<UILabel>();
        uilabelZombieCounterLabel = nguiWindowManager.GetWindow(EnumNGUIWindow.ZombieCounterLabel).GetComponent<UILabel>();

        uilabelInfoText = nguiWindowManager.GetWindow(EnumNGUIWindow.InfoText).GetComponent<UILabel>();
        uilabelTooltipLine = nguiWindowManager.GetWindow(EnumNGUIWindow.TooltipLine).GetComponent<UILabel>();
        // Must be measured before CalculateTooltipPosition runs, because that call moves the label
        // away from the position being measured.
        tooltipLineRelativePositionFromBottom = playerUI.camera.WorldToScreenPoint(uilabelTooltipLine.transform.position).y / playerUI.camera.pixelHeight;
        uitextureTooltipTexture = nguiWindowManager.GetWindow(EnumNGUIWindow.TooltipTexture).GetComponent<UITexture>();

        CalculateTooltipPosition();
    }

    /// <summary>
    /// Unity can call this more than once per frame, once per GUI event. That is why opening is
    /// guarded by IsWindowOpen and closing by the stored window name.
    /// </summary>
    protected void OnGUI()
    {
        // Nothing is drawn or opened until the game state manager reports the game as started.
        if (!gameManager.gameStateManager.IsGameStarted())
            return;

        string s = GameStats.GetString(EnumGameStats.ShowWindow);
        // A non-empty stat opens that window as non-modal and not closable by Escape, unless it is
        // already open. Once the stat is empty, the window this HUD opened is closed and its name
        // cleared.
        if (s != null && s.Length > 0)
        {
            if (!windowManager.IsWindowOpen(s))
            {
                windowManager.Open(s, _bModal: false, _bIsNotEscClosable: true);
                wdwOpenedOnGameStatsShowWindow = s;
            }
        }
        else if (wdwOpenedOnGameStatsShowWindow != null)
        {
            windowManager.Close(wdwOpenedOnGameStatsShowWindow);
            wdwOpenedOnGameStatsShowWindow = null;
        }

        if (playerEntity != null)
        {
            // Called before the HUD-enabled check, so the player's HUD hook still runs while the
            // HUD is toggled off.
            playerEntity.OnHUD();
        }

        if (!windowManager.IsHUDEnabled())
            return;

        // Counters, info text and debug panels draw only in the Game state, not in menus or
        // loading states.
        int state = GameStats.GetInt(EnumGameStats.GameState);
        if (state == (int)EnumGameState.Game)
        {
            hudGameRunning();
        }
    }

    /// <summary>
    /// Runs each frame to clear tooltips on death, fade the tooltip line, advance the tooltip queue
    /// and show the voice icon. It does nothing in the main menu, on a dedicated server, or in any
    /// state other than Game.
    /// </summary>
    protected void Update()
    {
        if (GameStats.GetInt(EnumGameStats.GameState) == (int)EnumGameState.MainMenu)
            return;

        if (GameManager.IsDedicatedServer)
            return;

        if (GameStats.GetInt(EnumGameStats.GameState) != (int)EnumGameState.Game)
            return;

        // While the player is dead, every frame empties all three queues and hides the line at
        // once. Anything queued during death is therefore dropped on the next frame.
        if (playerEntity != null && playerEntity.IsDead())
        {
            // automatically delete any pending tooltips on player death
            if (tooltipQueue != null)
                tooltipQueue.Clear();
            if (alertSoundQueue != null)
                alertSoundQueue.Clear();
            if (tooltipEventQueue != null)
                tooltipEventQueue.Clear();
            uilabelTooltipLine.alpha = 0;
        }

        // While paused, neither the fade nor the queue advances, so queued tooltips wait until
        // SetToolTipPause(false).
        if (!pauseToolTips)
        {
            if (uilabelTooltipLine != null)
                uilabelTooltipLine.alpha = Mathf.Lerp(uilabelTooltipLine.alpha, tooltipLineAlpha, Time.deltaTime * 3f);
            if (uitextureTooltipTexture != null)
                uitextureTooltipTexture.alpha =
                    Mathf.Lerp(uitextureTooltipTexture.alpha, tooltipLineAlpha, Time.deltaTime * 3f);

            // Both the countdown and XUi readiness are required. Tooltips queued before the XUi is
            // ready wait in the queue rather than being shown into an unbuilt UI.
            if (countdownTooltip.HasPassed() && playerUI.xui.isReady)
            {
                DisplayTooltipText();
            }
        }

        // check if we need to show our voice icon
        if (playerInput.PermanentActions.PushToTalk.IsPressed && GamePrefs.GetBool(EnumGamePrefs.OptionsVoiceChatEnabled) && !windowManager.IsModalWindowOpen())
        {
            // The icon shows only while push-to-talk is held, voice chat is enabled and no modal
            // window is open. It is reset every frame, so releasing the key hides it on the next
            // Update.
            nguiWindowManager.Show(wdwVoiceTalkEnabled, true);
        }
        else
        {
            nguiWindowManager.Show(wdwVoiceTalkEnabled, false);
        }

    }

    /// <summary>
    /// The short overloads pass an empty or one-element argument array, and null when no handler is
    /// given, into the four-argument form.
    /// </summary>
    public void SetTooltipText(string _text, string _alertSound)
    {
        SetTooltipText(_text, new string[] { }, _alertSound, null);
    }

    /// <summary>
    /// Does the same clearing as on player death: all three queues are emptied and the line is
    /// hidden at once. The countdown and target alpha are left unchanged.
    /// </summary>
    public void ClearTooltips()
    {
        // automatically delete any pending tooltips
        if (tooltipQueue != null)
            tooltipQueue.Clear();
        if (alertSoundQueue != null)
            alertSoundQueue.Clear();
        if (tooltipEventQueue != null)
            tooltipEventQueue.Clear();
        uilabelTooltipLine.alpha = 0;
    }

    public void SetTooltipText(string _text, string _alertSound, ToolTipEvent handler)
    {
        SetTooltipText(_text, new string[] { }, _alertSound, handler);
    }

    public void SetTooltipText(string _text, string _arg, string _alertSound)
    {
        SetTooltipText(_text, new string[] { _arg }, _alertSound, null);
    }

    public void SetTooltipText(string _text, string _arg, string _alertSound, ToolTipEvent handler)
    {
        SetTooltipText(_text, new string[] { _arg }, _alertSound, handler);
    }

    /// <summary>
    /// Creates the queues on first use, localizes the text if it is a known key, formats it when
    /// arguments are given, then upper-cases it. The upper-cased text is both the duplicate check
    /// and what is displayed. A line already waiting is ignored along with its sound and handler.
    /// Queuing "Need wood" twice keeps one entry, but once it has been shown and removed it can be
    /// queued again.
    /// </summary>
    public void SetTooltipText(string _text, string[] _args, string _alertSound, ToolTipEvent eventHandler)
    {
        if (tooltipQueue == null)
            tooltipQueue = new List<string>();
        if (alertSoundQueue == null)
            alertSoundQueue = new List<string>();
        if (tooltipEventQueue == null)
            tooltipEventQueue = new List<ToolTipEvent>();

        if (Localization.Exists(_text))
            _text = Localization.Get(_text);
        // Formatting is skipped when there are no arguments, so braces in plain text are left as
        // they are.
        if (_args.Length > 0)
            _text = string.Format(_text, _args);
        if (!tooltipQueue.Contains(_text.ToUpper()))
        {
            tooltipQueue.Add(_text.ToUpper());
            // The sound and handler go in at the same index as the text, keeping the three lists
            // aligned for DisplayTooltipText.
            alertSoundQueue.Add(_alertSound);
            tooltipEventQueue.Add(eventHandler);
        }
    }

    /// <summary>
    /// Shows the head of the queue: it sets the label, plays the head's alert sound, fires its
    /// handler, restarts the countdown and removes the head from all three lists. The label alpha
    /// is set to 0 and the target to 1, so Update fades the new line in. With an empty queue, the
    /// target drops to 0 and the label text is cleared instead.
    /// </summary>
    protected void DisplayTooltipText()
    {
        if (tooltipQueue == null || tooltipQueue.Count == 0)
        {
            tooltipLineAlpha = 0f;
            nguiWindowManager.SetLabelText(EnumNGUIWindow.TooltipLine, string.Empty);
            return;
        }
        nguiWindowManager.SetLabelText(EnumNGUIWindow.TooltipLine, tooltipQueue[0]);
        // An empty sound name plays nothing. The head sound entry is still removed below whether
        // or not it was played.
        if (alertSoundQueue != null && alertSoundQueue[0] != "")
        {
            Audio.Manager.PlayInsidePlayerHead(alertSoundQueue[0], -1, 0f, false, false);
        }

        if (alertSoundQueue != null && alertSoundQueue.Count > 0)
            alertSoundQueue.RemoveAt(0);

        if (tooltipEventQueue != null && tooltipEventQueue.Count > 0)
        {
            // A null handler is allowed; its slot is removed anyway so the lists stay aligned.
            if (tooltipEventQueue[0] != null)
                tooltipEventQueue[0].HandleEvent();
            tooltipEventQueue.RemoveAt(0);
        }
        if (uilabelTooltipLine != null)
            uilabelTooltipLine.alpha = 0;
        tooltipLineAlpha = 1f;
        if (countdownTooltip != null)
            countdownTooltip.ResetAndRestart();
        // The text is removed last, after it has already been copied into the label.
        tooltipQueue.RemoveAt(0);
    }

    /// <summary>
    /// Sets the flag that Update checks before fading or advancing the queue. Pausing also blanks
    /// the label text; unpausing leaves it blank until DisplayTooltipText shows the next line.
    /// </summary>
    public void SetToolTipPause(bool isPaused)
    {
        pauseToolTips = isPaused;
        if(isPaused && uilabelTooltipLine != null)
            uilabelTooltipLine.text = "";
    }

    /// <summary>
    /// Draws the running-game HUD from OnGUI. It manages the enemy counter, the timed info text
    /// that replaces it, and the debug overlays chosen by iShowDebugData and showFPSMode.
    /// </summary>
    private void hudGameRunning()
    {
        GUI.color = Color.white;

        // The counter is managed only while the info text is hidden and the ShowZombieCounter stat
        // is on; info text takes the counter's place.
        if (!uilabelInfoText.gameObject.activeSelf && GameStats.GetBool(EnumGameStats.ShowZombieCounter))
        {
            if (!uilabelZombieCounter.gameObject.activeSelf)
            {
                uilabelZombieCounter.gameObject.SetActive(true);
                uilabelZombieCounterLabel.gameObject.SetActive(true);
            }
            if (GameStats.GetInt(EnumGameStats.EnemyCount) > 0)
            {
                // The custom format pads to at least three digits: 7 shows as 007, and 1234 stays
                // 1234.
                uilabelZombieCounter.text = GameStats.GetInt(EnumGameStats.EnemyCount).ToString("000");
                if (!uilabelZombieCounterLabel.gameObject.activeSelf)
                    uilabelZombieCounterLabel.gameObject.SetActive(true);
            }
            else
            {
                // With zero enemies, the number is blanked and the caption hidden, while the
                // counter object itself stays active.
                uilabelZombieCounter.text = string.Empty;
                uilabelZombieCounterLabel.gameObject.SetActive(false);
            }
        }
        // showInfoTextTime is the time at which the text stops showing. The text is copied on the
        // first frame after ShowInfoText only.
        if (showInfoTextTime >= Time.time)
        {
            if (!uilabelInfoText.gameObject.activeSelf)
            {
                // Activating the info text hides both counter labels, since they share screen
                // space.
                uilabelInfoText.gameObject.SetActive(true);
                uilabelZombieCounter.gameObject.SetActive(false);
                uilabelZombieCounterLabel.gameObject.SetActive(false);
            }
            if (bInfoTextNeedsUpdate)
                uilabelInfoText.text = showInfoText;
            bInfoTextNeedsUpdate = false;
        }
        else if (uilabelInfoText.gameObject.activeSelf)
        {
            // After expiry the info text is hidden, and the counter block above turns the counter
            // back on at the next OnGUI call if the stat is still set.
            uilabelInfoText.gameObject.SetActive(false);
        }

        // Debug modes 1, 2 and 3 all draw the same stacked panels.
        if (iShowDebugData != 0)
        {
            debugShowGeneralData();
        }
        // The heat box is drawn only in FPS mode 2, which needs the debug menu preference.
        if (showFPSMode == 2)
            debugShowHeatValue();
    }

    /// <summary>
    /// Draws one box with the AI director's heat value for the player's block position, along with
    /// the chunk coordinates and the count returned alongside it. The box is green below 50, yellow
    /// from 50 and red from 80. It needs the ZombieHordeMeter stat and a world with an AI director.
    /// </summary>
    private void debugShowHeatValue()
    {
        if (GameStats.GetBool(EnumGameStats.ZombieHordeMeter) && gameManager != null && gameManager.World != null && gameManager.World.aiDirector != null)
        {
            Vector2i resolution = new Vector2i(Screen.width, Screen.height);
            // The style is rebuilt only when the resolution changes. Above 1200 rows the font is
            // height/90, so 1440 gives 16 and 2160 gives 24; otherwise it is 13. The box is
            // font+10 tall and 21 fonts wide, so 13 gives 23 by 273.
            if (lastResolution != resolution)
            {
                lastResolution = resolution;
                boxStyle = new GUIStyle(GUI.skin.box);
                int fontSize;
                if (resolution.y > 1200)
                {
                    fontSize = resolution.y / 90;
                }
                else
                {
                    fontSize = 13;
                }
                boxStyle.fontSize = fontSize;
                boxAreaHeight = fontSize + 10;
                boxAreaWidth = fontSize * 21;
            }
            Vector3i blockPos = World.worldToBlockPos(playerEntity.GetPosition());
            // Chunk coordinates are shown for reference only; the heat lookup itself takes the
            // block position.
            int chunkX = World.toChunkXZ(blockPos.x);
            int chunkZ = World.toChunkXZ(blockPos.z);
            int playersTriggeringSpawn;
            float heat = gameManager.World.aiDirector.GetHeatValueForBlockPos(blockPos, out playersTriggeringSpawn);
            if (heat >= 80f)
            {
                GUI.color = Color.red;
            }
            else if (heat >= 50f)
            {
                GUI.color = Color.yellow;
            }
            else
            {
                GUI.color = Color.green;
            }
            // The box sits 14 pixels from the left and 30 above the vertical centre, with heat
            // shown to two decimals.
            GUI.Box(new Rect(14f, Screen.height / 2 - 30, boxAreaWidth, boxAreaHeight), string.Format("Heat chunk {0} {1}, {2}%, {3} events", chunkX, chunkZ, heat.ToCultureInvariantString("F2"), playersTriggeringSpawn), boxStyle);
        }
    }

    /// <summary>
    /// Draws the two-row strip of labelled toggles that switch the other panels on and off.
    /// GUI.Toggle returns the new state, so assigning the result back to each flag is what makes a
    /// click stick. Each cell is 40 pixels wide with its toggle 23 pixels in, and rows are 21
    /// apart.
    /// </summary>
    private int showDebugPanel_EnablePanels(int x, int y)
    {
        int _x = x;

        // One 240-by-50 background box sits behind both rows of toggles.
        GUI.Box(new Rect(x, y - 1, 240, 50), "");

        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 20, 25),
            "Ply");

        GUI.color = Color.white;
        bDebugPlayerEnabled = GUI.Toggle(new Rect(x + 23, y + 1, 20, 25), bDebugPlayerEnabled, "");

        x += 40;

        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 20, 25),
            "Ge");

        GUI.color = Color.white;
        bDebugGeneralEnabled = GUI.Toggle(new Rect(x + 23, y + 1, 20, 25), bDebugGeneralEnabled, "");

        x += 40;

        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 20, 25),
            "Sp");

        GUI.color = Color.white;
        bDebugSpawningEnabled = GUI.Toggle(new Rect(x + 23, y + 1, 20, 25), bDebugSpawningEnabled, "");

        x += 40;

        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 20, 25),
            "Ch");

        GUI.color = Color.white;
        bDebugChunkEnabled = GUI.Toggle(new Rect(x + 23, y + 1, 20, 25), bDebugChunkEnabled, "");

        x += 40;

        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 20, 25),
            "Ca");

        GUI.color = Color.white;
        bDebugCacheEnabled = GUI.Toggle(new Rect(x + 23, y + 1, 20, 25), bDebugCacheEnabled, "");

        x += 40;

        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 20, 25),
            "Fo");

        GUI.color = Color.white;
        bDebugFocusedBlockEnabled = GUI.Toggle(new Rect(x + 23, y + 1, 20, 25), bDebugFocusedBlockEnabled, "");

        x += 40;

        y += 21;
        // The second row starts again at the original x.
        x = _x;

        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 20, 25),
            "Ne");

        GUI.color = Color.white;
        bDebugNetworkEnabled = GUI.Toggle(new Rect(x + 23, y + 1, 20, 25), bDebugNetworkEnabled, "");

        x += 40;

        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 20, 25),
            "Se");

        GUI.color = Color.white;
        bDebugSelectionEnabled = GUI.Toggle(new Rect(x + 23, y + 1, 20, 25), bDebugSelectionEnabled, "");

        x += 40;

        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 20, 25),
            "Se");

        GUI.color = Color.white;
        bDebugPrefabEnabled = GUI.Toggle(new Rect(x + 23, y + 1, 20, 25), bDebugPrefabEnabled, "");

        x += 40;

        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 20, 25),
            "St");

        GUI.color = Color.white;
        bDebugStealthEnabled = GUI.Toggle(new Rect(x + 23, y + 1, 20, 25), bDebugStealthEnabled, "");

        x += 40;

        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 20, 25),
            "Ply Ext");

        GUI.color = Color.white;
        bDebugPlayerEffectInfoEnabled = GUI.Toggle(new Rect(x + 23, y + 1, 20, 25), bDebugPlayerEffectInfoEnabled, "");

        x += 40;

        y += 21;

        // Returns y past both rows plus a 10-pixel gap: an input of 180 gives 180+21+21+10 = 232.
        return y + 10;
    }

    /// <summary>
    /// Two-pass layout. Pass 0 only advances y to measure the rows. Pass 1 resets y, draws a box
    /// sized from that measurement and then draws the rows. Each y increment sits outside its
    /// pass-1 block so both passes advance the same way, and the music rows count in both passes
    /// only while dynamic music is enabled.
    /// </summary>
    private int showDebugPanel_Player(int x, int y)
    {
        if (!bDebugPlayerEnabled) return y;

        int height = 0;
        int y_start = y;

        int width = 220;

        for (int pass = 0; pass < 2; pass++)
        {
            if (pass == 1)
            {
                y = y_start;

                // height holds the absolute y where pass 0 ended, so height - y_start + 5 is the
                // content height plus a 5-pixel margin. Starting at 232 with the header and six
                // rows gives 232+21+96 = 349, so the box is 122 tall.
                GUI.Box(new Rect(x, y, width, height - y_start + 5), "");
            }

            if (pass == 1)
            {
                GUI.color = Color.yellow;
                GUI.Label(new Rect(x + 5, y, 200, 25),
                        "Player");

                GUI.color = Color.white;
            }

            y += 21;

            EntityPlayer player = playerEntity;

            // With no player, the method returns right after the header step of pass 0, before any
            // box is drawn.
            if (player == null) return y;  // *** abort

            Chunk chunkPlayer = (Chunk)gameManager.World.GetChunkSync(player.chunkPosAddedEntityTo.x, player.chunkPosAddedEntityTo.z);

            if (pass == 1)
            {
                //calculate speed
                float time = Time.time - lastPlayerTime;
                // Speed is recalculated at most every half second as distance over elapsed time,
                // and the last value is shown in between. Moving 2.5 units in 0.5 seconds shows
                // 5.000.
                if (time >= 0.5f)
                {
                    playerSpeed = (player.position - lastPlayerPos).magnitude / time;
                    lastPlayerPos = player.position;
                    lastPlayerTime = Time.time;
                }


                Utils.DrawOutline(new Rect(x + 5, y, 200, 25),
                $"X/Y/Z: {player.position.x.ToCultureInvariantString("F1")}/{player.position.y.ToCultureInvariantString("F1")}/{player.position.z.ToCultureInvariantString("F1")}, Speed {playerSpeed.ToCultureInvariantString("F3")}",
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25),
                        string.Format("Rot: {0}/{1}/{2}", player.rotation.x.ToCultureInvariantString("F1"), player.rotation.y.ToCultureInvariantString("F1"), player.rotation.z.ToCultureInvariantString("F1")),
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            BiomeDefinition biomeDefinition = player.biomeStandingOn;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25),
                        string.Format("Biome: {0}", biomeDefinition != null ? biomeDefinition.m_sBiomeName : string.Empty),
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (GamePrefs.GetBool(EnumGamePrefs.OptionsDynamicMusicEnabled))
            {
                if (pass == 1)
                {
                    // The threat level is shown by name and by number, the number with at most two
                    // decimals.
                    Utils.DrawOutline(new Rect(x + 5, y, 200, 25),
                            $"Threat Level: {playerEntity.DynamicMusicManager.ThreatLevelTracker.ThreatLevel.ToStringCached()} : {playerEntity.DynamicMusicManager.ThreatLevelTracker.NumericalThreatLevel.ToString("0.##")}",
                            guiStyleDebug, Color.black, Color.white);
                }
                y += cLineHeight;

                if (pass == 1)
                {
                    Utils.DrawOutline(new Rect(x + 5, y, 200, 25),
                            $"(P, D, S, I): ({playerEntity.DynamicMusicManager.ThreatLevelTracker.ActiveEnemies}, {playerEntity.DynamicMusicManager.ThreatLevelTracker.DeadEnemies}, {playerEntity.DynamicMusicManager.ThreatLevelTracker.SleepingEnemies}, {playerEntity.DynamicMusicManager.ThreatLevelTracker.InactiveEnemies})",
                            guiStyleDebug, Color.black, Color.white);
                }
                y += cLineHeight;
            }

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25),
                        $"Outside Temperature (F): {Mathf.FloorToInt(player.Stats.GetOutsideTemperature())}",
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                // "Feels like" adds WeatherManager.BaseTemperature to the floored _coretemp cvar;
                // the floored raw value follows in parentheses.
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25),
                        $"Feels Like Temperature (F): {Mathf.FloorToInt(player.Buffs.GetCustomVar("_coretemp")) + WeatherManager.BaseTemperature} ({Mathf.FloorToInt(player.Buffs.GetCustomVar("_coretemp"))})",
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25),
                        $"Degrees Absorbed (F): {Mathf.FloorToInt(player.Buffs.GetCustomVar("_degreesabsorbed"))}",
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            height = y;
        }

        return y + 10;
    }

    /// <summary>
    /// Lists buffs and nonzero cvars for the local player or, with Left Shift held, for the living
    /// entity under the look ray. It draws at a fixed place on the right below the FPS overlay and
    /// returns the y it was given, so it takes no space in the left-hand stack.
    /// </summary>
    private int showDebugPanel_PlayerEffectInfo(int x, int y)
    {
        int y_start = y;

        if (!bDebugPlayerEffectInfoEnabled) return y;

        x = Screen.width / 2;
        y = 64;

        EntityAlive e = (EntityAlive)playerEntity;
        if (Input.GetKey(KeyCode.LeftShift))
        {
            Ray ray = playerEntity.GetLookRay();
            // In edit mode with selection operation mode 4, the ray comes from the mouse position
            // through the player camera, with Origin.position added to its origin.
            if (gameManager.IsEditMode() && GamePrefs.GetInt(EnumGamePrefs.SelectionOperationMode) == 4) // Prefab
            {
                Camera playerCamera = playerEntity.cameraTransform.GetComponent<Camera>();
                ray = playerCamera.ScreenPointToRay(Input.mousePosition);
                ray.origin += Origin.position;
            }
            // The ray origin is moved 0.1 units forward along its direction before casting.
            ray.origin = ray.origin + ray.direction.normalized * 0.1f;
            // Reach is the larger of the dig/build and collect distances, but never less than 30.
            float maxDistance = Utils.FastMax(Utils.FastMax(Constants.cDigAndBuildDistance, Constants.cCollectItemDistance), 30f);
            int layerMask = 69;
            if (Voxel.Raycast(gameManager.World, ray, maxDistance, -555528213, layerMask, 0f))
            {
                Transform hitRootTransform = GameUtils.GetHitRootTransform(Voxel.voxelRayHitInfo.tag, Voxel.voxelRayHitInfo.transform);
                if (hitRootTransform != null)
                {
                    // If the hit root has no EntityAlive component, e becomes null and the method
                    // returns without drawing anything.
                    e = (hitRootTransform.gameObject.GetComponent<Entity>() as EntityAlive);
                }
            }
        }

        // Also covers the case where no player is assigned and no entity was hit.
        if (e == null) return y_start;

        // Box height counts one row per buff plus at most 25 cvar rows, then adds the two fixed
        // amounts below. For 4 buffs and 40 cvars that is (4+25)*16 = 464, plus 111 = 575.
        int height = (e.Buffs.ActiveBuffs.Count + Mathf.Min(25, e.Buffs.CVars.Count)) * cLineHeight;


        height += 96;   //FPS overlay height + border
        height += 15;   //DrawOutline of debug font

        int y_start_real = 64;  // below FPS panel

        int width = 440;

        // Anchored to the right edge, 440 wide with a 16-pixel margin; on a 1920-wide screen x =
        // 1920-440-16 = 1464.
        x = Screen.width - width - cLineHeight;

        GUI.Box(new Rect(x, y_start_real, width, height), "");


        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 200, 25), e.EntityName + " Buffs (" + e.Buffs.ActiveBuffs.Count + ")");

        GUI.color = Color.white;

        y += 21;

        for (int i = 0; i < e.Buffs.ActiveBuffs.Count; i++)
        {
            if (e.Buffs.ActiveBuffs[i].BuffClass != null)
                GUI.color = e.Buffs.ActiveBuffs[i].BuffClass.IconColor;
            else
                GUI.color = Color.magenta;

            Utils.DrawOutline(new Rect(x + 5, y, 200, 25),
                string.Format("{0} : BuffClass {1}", e.Buffs.ActiveBuffs[i].BuffName, e.Buffs.ActiveBuffs[i].BuffClass == null ? "Missing" : "Valid"),
                guiStyleDebug, Color.black, Color.white);

            GUI.color = Color.white;

            y += cLineHeight;
        }

        y += 21;

        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 200, 25), e.EntityName + " CVars (" + e.Buffs.CVars.Count + ")");

        GUI.color = Color.white;

        // The filter persists in filterCVar across frames. Only keys containing it as a
        // case-sensitive substring are listed, and an empty filter matches every key.
        filterCVar = GUI.TextField(new Rect(x + 205, y, 200, 25), filterCVar);

        y += 21;

        int colLength = y;

        int i1 = 1;

        int maxWidth = -1;

        foreach (string key in e.Buffs.CVars.Keys)
        {
            // Zero-valued cvars are skipped; they are not drawn and do not count toward column
            // wrapping.
            if (e.Buffs.CVars[key] != 0)
            {
                if (key.Contains(filterCVar))
                {
                    Utils.DrawOutline(new Rect(x + 5, y, 200, 25), $"{key} : {e.Buffs.CVars[key].ToCultureInvariantString()}",
                    guiStyleDebug, Color.black, Color.white);

                    // Every 25th cvar shown starts a new column 220 pixels to the right, back at
                    // the top of the list. Entries 1 to 25 fill the first column and entry 26
                    // starts the second.
                    if (i1 % 25 == 0)
                    {
                        x += 220;

                        if (maxWidth == -1)
                            maxWidth = y + cLineHeight + 5;

                        y = colLength;
                    }
                    else
                        y += cLineHeight;

                    i1++;
                }
            }
        }

        return y_start;
    }

    /// <summary>
    /// Lists World.Last4Spawned newest first by iterating from the end, showing name, position and
    /// distance to the local player. A single pass is enough because the height follows from the
    /// count: 21 + 16 per entry + 5, so 4 entries give 90.
    /// </summary>
    private int showDebugPanel_Spawning(int x, int y)
    {
        if (!bDebugSpawningEnabled) return y;

        int totalEntities = GameManager.Instance.World.Last4Spawned.Count;
        int height = (21 + (totalEntities * cLineHeight) + 5);

        GUI.Box(new Rect(x, y, 325, height), "");

        GUI.color = Color.yellow;
        GUI.Label(new Rect(x + 5, y, 300, 25),
                "Spawning");

        GUI.color = Color.white;

        y += 21;

        for (int i = totalEntities - 1; i >= 0; i--)
        {
            SSpawnedEntity etd = GameManager.Instance.World.Last4Spawned[i];
            Utils.DrawOutline(new Rect(x + 5, y, 300, 25),
                $"{etd.name}:{etd.pos.ToCultureInvariantString()} - {etd.distanceToLocalPlayer.ToCultureInvariantString("F1")}m",
                guiStyleDebug, Color.black, Color.white);
            y += cLineHeight;
        }
        return y + 10;
    }

    /// <summary>
    /// Shows the player's chunk coordinates with its area-master chunk and region, that area's
    /// biome spawn data, and triangle counts per mesh with the summed mesh size. It returns y
    /// unchanged when there is no player or the chunk is not loaded.
    /// </summary>
    private int showDebugPanel_Chunk(int x, int y)
    {
        if (!bDebugChunkEnabled) return y;

        EntityPlayer player = playerEntity;
        if (player == null)
            return y;

        int cPosX = player.chunkPosAddedEntityTo.x;
        int cPosZ = player.chunkPosAddedEntityTo.z;

        Chunk chunkPlayer = (Chunk)gameManager.World.GetChunkSync(cPosX, cPosZ);

        if (chunkPlayer == null)
            return y;

        Vector3i areaMasterPos = Chunk.ToAreaMasterChunkPos(chunkPlayer.ToWorldPos());
        // The area-master chunk may not be loaded; the spawn-data row checks it for null and
        // prints an empty line in that case.
        Chunk areaMasterChunk = (Chunk)gameManager.World.GetChunkSync(areaMasterPos.x, areaMasterPos.z);
        int height = 0;

        int y_start = y;

        int width = 550;

        for (int pass = 0; pass < 2; pass++)
        {
            if (pass == 1)
            {
                y = y_start;

                GUI.Box(new Rect(x, y, width, height - y_start + 5), "");
            }

            if (pass == 1)
            {
                GUI.color = Color.yellow;
                GUI.Label(new Rect(x + 5, y, 200, 25),
                        "Chunk");

                GUI.color = Color.white;
            }

            y += 21;

            if (pass == 1)
            {
                Vector2i rPos = RegionFile.ChunkXzToRegionXz(new Vector2i(chunkPlayer.X, chunkPlayer.Z));

                Utils.DrawOutline(new Rect(x + 5, y, 200, 25),
                        $"X/Z: {chunkPlayer.X.ToString()}/{chunkPlayer.Z.ToString()}  AreaMaster: {areaMasterPos.x}/{areaMasterPos.z}  Region: r.{rPos.x}.{rPos.y}",
                        guiStyleDebug, Color.black, Color.white);
            }

            y += cLineHeight;

            if (pass == 1)
            {
                ChunkAreaBiomeSpawnData chunkAreaBiomeSpawnData = areaMasterChunk != null ? areaMasterChunk.GetChunkBiomeSpawnData() : null;
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25),
                $"{(chunkAreaBiomeSpawnData != null ? chunkAreaBiomeSpawnData.ToString() : string.Empty)}",
                guiStyleDebug, Color.black, Color.white);

            }
            y += cLineHeight;

            string strTris = "Tris sum: " + chunkPlayer.GetTris();

            int sizeOfMeshes = 0;
            // The loop condition includes pass == 1, so pass 0 skips querying every mesh and only
            // the totals row position is counted.
            for (int i = 0; pass == 1 && i < MeshDescription.meshes.Length; i++)
            {
                strTris += string.Format(" [{0}]: {1}", i, chunkPlayer.GetTrisInMesh(i));

                sizeOfMeshes += chunkPlayer.GetSizeOfMesh(i);
            }

            if (pass == 1)
            {
                // The summed size is integer-divided by 1024 before the kB suffix, so a sum of
                // 5000 shows as 4kB.
                Utils.DrawOutline(new Rect(x + 5, y, 300, 25), strTris + " Size: " + sizeOfMeshes / 1024 + "kB",
                guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            height = y;
        }

        return y + 10;
    }

    /// <summary>
    /// Shows chunk game object counts (instances, displayed, free) and two lines of MemoryPools
    /// debug text, laid out with the same two-pass measure-then-draw pattern.
    /// </summary>
    private int showDebugPanel_Cache(int x, int y)
    {
        if (!bDebugCacheEnabled) return y;

        int height = 0;
        int y_start = y;

        int width = 550;

        for (int pass = 0; pass < 2; pass++)
        {
            if (pass == 1)
            {
                y = y_start;

                GUI.Box(new Rect(x, y, width, height - y_start + 5), "");
            }

            if (pass == 1)
            {
                GUI.color = Color.yellow;
                GUI.Label(new Rect(x + 5, y, 200, 25),
                        "Cache");

                GUI.color = Color.white;
            }

            y += 21;

            if (pass == 1)
            {
                int allocatedChunkCount = gameManager.World.m_ChunkManager.GetDisplayedChunkGameObjectsCount();
                int freeGameObjects = gameManager.World.m_ChunkManager.GetFreeChunkGameObjects().Count;
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25),
                        $"CGO: {ChunkGameObject.InstanceCount} Displayed: {allocatedChunkCount} Free: {freeGameObjects}",
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25), MemoryPools.GetDebugInfo(), guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25), MemoryPools.GetDebugInfoEx(), guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            height = y;
        }
        return y + 10;
    }

    /// <summary>
    /// Shows game and world names, time scale, entity counts, the path finder queue on a server,
    /// managed memory, threads and, for a local world, the count of ticked blocks. Optional rows
    /// keep both passes consistent because their y increments sit inside the same server and remote
    /// conditions.
    /// </summary>
    private int showDebugPanel_General(int x, int y)
    {
        if (!bDebugGeneralEnabled) return y;

        World world = gameManager.World;

        if (world == null)
            return y;

        int height = 0;
        int y_start = y;

        int width = 220;

        for (int pass = 0; pass < 2; pass++)
        {
            if (pass == 1)
            {
                y = y_start;

                GUI.Box(new Rect(x, y, width, height - y_start + 5), "");
            }

            if (pass == 1)
            {
                GUI.color = Color.yellow;
                GUI.Label(new Rect(x + 5, y, 200, 25),
                        "General");

                GUI.color = Color.white;
            }

            y += 21;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 400, 25),
                        string.Format("Seed='{0}' '{1}'",
                        SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer ? GamePrefs.GetString(EnumGamePrefs.GameName) : GamePrefs.GetString(EnumGamePrefs.GameNameClient),
                        GamePrefs.GetString(EnumGamePrefs.GameWorld)),
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 400, 25), $"Time scale: {Time.timeScale.ToCultureInvariantString()}",
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 400, 25),
                        $"World Entities: {world.Entities.Count} ({Entity.InstanceCount})" + " Z: " + GameStats.GetInt(EnumGameStats.EnemyCount),
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer)
            {
                if (GamePath.PathFinderThread.Instance != null)
                {
                    if (pass == 1)
                    {
                        Utils.DrawOutline(new Rect(x + 5, y, 400, 25),
                        $"PathFinder: queued={GamePath.PathFinderThread.Instance.GetWaitQueueCount()} finished={GamePath.PathFinderThread.Instance.GetFinishedPathsCount()}",
                        guiStyleDebug, Color.black, Color.white);
                    }
                    y += cLineHeight;
                }
            }

            if (pass == 1)
            {
                // GC.GetTotalMemory(false) estimates the managed heap without forcing a
                // collection; dividing by 1048576 gives whole megabytes.
                Utils.DrawOutline(new Rect(x + 5, y, 400, 25),
                        "Memory used: " + GC.GetTotalMemory(false) / 1048576L + "MB",
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 400, 25),
                        string.Format("Active threads: {0} tasks: {1}", ThreadManager.ActiveThreads.Count, ThreadManager.QueuedCount),
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (!world.IsRemote())
            {
                if (pass == 1)
                {
                    Utils.DrawOutline(new Rect(x + 5, y, 400, 25),
                        $"Ticked blocks: {world.GetWBT().GetCount()}",
                        guiStyleDebug, Color.black, Color.white);
                }
                y += cLineHeight;
            }

            height = y;
        }
        return y + 10;
    }

    /// <summary>
    /// Describes the block hit by the held item's ray: position, block data, name and face, paint,
    /// shape or model, lighting, stability, density, heights and terrain normal. It returns without
    /// drawing when there is no valid hit, y is outside 0..255, or the chunk cluster or chunk is
    /// missing.
    /// </summary>
    private int showDebugPanel_FocusedBlock(int x, int y)
    {
        if (!bDebugFocusedBlockEnabled) return y;

        EntityPlayer player = playerEntity;
        if (player == null)
            return y;

        if ((player == null) || (player.inventory.holdingItemData == null) || !player.inventory.holdingItemData.hitInfo.bHitValid)
            return y;

        WorldRayHitInfo hitInfo = player.inventory.holdingItemData.hitInfo;

        // Left Shift shows the hit block itself; otherwise the position comes from
        // hitInfo.lastBlockPos.
        Vector3i blockPos = Input.GetKey(KeyCode.LeftShift) ? hitInfo.hit.blockPos : hitInfo.lastBlockPos;

        if ((blockPos.y < 0) || (blockPos.y >= 256))
            return y;

        ChunkCluster cc = gameManager.World.ChunkClusters[hitInfo.hit.clrIdx];
        if (cc == null)
            return y;

        Chunk chunk = (Chunk)cc.GetChunkFromWorldPos(blockPos);
        if (chunk == null)
            return y;

        // Converts world coordinates into coordinates local to the chunk for the chunk queries
        // below.
        int x1 = World.toBlockXZ(blockPos.x), y1 = World.toBlockY(blockPos.y), z1 = World.toBlockXZ(blockPos.z);

        BlockValue bv = chunk.GetBlock(x1, y1, z1);

        // Maps the hit face through the block shape's rotation, so paint and UV lookups use the
        // face in the block's own frame.
        BlockFace bf = Block.list[hitInfo.hit.blockValue.type].shape.GetRotatedBlockFace(hitInfo.hit.blockValue, hitInfo.hit.blockFace);

        string pName;
        // A stored face paint of 0 falls back to FindPaintIdForBlockFace, which also supplies the
        // name. Otherwise the name comes from BlockTextureData when the id is in range, or is
        // empty.
        int paintId = GameManager.Instance.World.ChunkClusters[0].GetBlockFaceTexture(hitInfo.hit.blockPos, bf);
        if (paintId == 0)
            paintId = GameUtils.FindPaintIdForBlockFace(hitInfo.hit.blockValue, bf, out pName);  //backward compatible
        else
            pName = (paintId >= 0 && paintId < BlockTextureData.list.Length) ? BlockTextureData.list[paintId].Name : string.Empty;

        bool g = false;

        // For opaque blocks, g starts as the atlas global-UV flag of the paint's texture, or of
        // the block's side texture when the paint gives 0. The block's per-face UseGlobalUV then
        // overrides it when set to Local or Global; other values keep the atlas flag.
        if (Block.list[hitInfo.hit.blockValue.type].MeshIndex == MeshDescription.MESH_OPAQUE)
        {
            int id = BlockTextureData.list[paintId] == null ? 0 : BlockTextureData.list[paintId].TextureID;

            if (id == 0)
                id = Block.list[hitInfo.hit.blockValue.type].GetSideTextureId(hitInfo.hit.blockValue, bf);

            g = MeshDescription.meshes[MeshDescription.MESH_OPAQUE].textureAtlas.uvMapping[id].bGlobalUV;

            if (Block.list[hitInfo.hit.blockValue.type].UseGlobalUV != null && bf != BlockFace.None)
            {
                switch (Block.list[hitInfo.hit.blockValue.type].UseGlobalUV[(int)bf])
                {
                    case Block.EnumUVState.Local:
                        g = false;
                        break;
                    case Block.EnumUVState.Global:
                        g = true;
                        break;
                }
            }
        }

        int height = 0;
        int y_start = y;

        int width = 260;

        for (int pass = 0; pass < 2; pass++)
        {
            if (pass == 1)
            {
                y = y_start;

                GUI.Box(new Rect(x, y, width, height - y_start + 5), "");
            }

            if (pass == 1)
            {
                GUI.color = Color.yellow;
                GUI.Label(new Rect(x + 5, y, 200, 25),
                        "Focused Block");

                GUI.color = Color.white;
            }

            y += 21;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 400, 25), "Pos: " + blockPos,
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                ItemClassBlock.ItemBlockInventoryData slot = player.inventory.holdingItemData as ItemClassBlock.ItemBlockInventoryData;
                // With air at the position and a block item in hand, a non-terrain held block is
                // shown with the hand's rotation, as a preview of what would be placed. Otherwise
                // the world block's data is shown.
                if ((bv.type == 0) && (slot != null))
                {
                    if (!Block.list[slot.itemValue.ToBlockValue().type].shape.IsTerrain())
                    {
                        BlockValue bv2 = slot.itemValue.ToBlockValue();
                        bv2.rotation = slot.rotation;

                        Utils.DrawOutline(new Rect(x + 5, y, 400, 25), "Data: " + bv2.ToString(),
                                guiStyleDebug, Color.black, Color.white);
                    }
                    else
                    {
                        Utils.DrawOutline(new Rect(x + 5, y, 400, 25), "Data: " + bv.ToString(),
                                guiStyleDebug, Color.black, Color.white);
                    }
                }
                else
                {
                    Utils.DrawOutline(new Rect(x + 5, y, 400, 25), "Data: " + bv.ToString(),
                            guiStyleDebug, Color.black, Color.white);
                }
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 400, 25),
                        "Name: " + Block.list[bv.type].GetBlockName() +
                        " (" + hitInfo.hit.blockFace.ToStringCached() + "->" + bf.ToStringCached() + ")",
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 400, 25), $"Paint Id: {paintId} ({pName})",
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                if (Block.list[bv.type].shape is BlockShapeModelEntity)
                {
                    Utils.DrawOutline(new Rect(x + 5, y, 400, 25),
                            $"Prefab: {((BlockShapeModelEntity)Block.list[bv.type].shape).modelName}",
                            guiStyleDebug, Color.black, Color.white);
                }
                else
                {
                    Utils.DrawOutline(new Rect(x + 5, y, 400, 25),
                    $"Shape: {Block.list[bv.type].shape.GetName()} V={Block.list[bv.type].shape.GetVertexCount()} T={Block.list[bv.type].shape.GetTriangleCount()} UV: {(g ? "G" : "L")}",
                    guiStyleDebug, Color.black, Color.white);
                }
            }

            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 400, 25), "Light: emit=" + Block.list[bv.type].GetLightValue(bv) + " opac=" +
                        Block.list[bv.type].lightOpacity + " sun=" +
                        chunk.GetLight(x1, y1, z1, Chunk.LIGHT_TYPE.SUN) + " blk=" +
                        chunk.GetLight(x1, y1, z1, Chunk.LIGHT_TYPE.BLOCK),
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 400, 25), "Stability: " + chunk.GetStability(x1, y1, z1) + " Density: " +
                        chunk.GetDensity(x1, y1, z1).ToString("0.00") + " ",
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 400, 25), "Height: " + chunk.GetHeight(x1, z1) + " Terrain: " + chunk.GetTerrainHeight(x1, z1) +
                        " Deco: " + chunk.GetDecoAllowedAt(x1, z1).ToStringCached(),
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 400, 25), "Normal: " + gameManager.World.GetTerrainNormalAt(blockPos.x, blockPos.z).ToCultureInvariantString(),
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            height = y;
        }

        return y + 10;
    }

    /// <summary>
    /// Runs only on a server with at least one client. It shows per-client send and receive rates
    /// and message counts for connection streams 0 and 1 under a totals block. Pass 0 sums every
    /// stream into the totals, so pass 1 can print the totals above the per-client rows.
    /// </summary>
    private int showDebugPanel_Network(int x, int y)
    {
        if (!bDebugNetworkEnabled) return y;

        // Returns y unchanged on a client, and on a server with no connected clients.
        if ((SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer && (SingletonMonoBehaviour<ConnectionManager>.Instance.ClientCount() == 0)) || !SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer)
        {
            return y;
        }

        int height = 0;
        int y_start = y;

        int width = 220;

        int tRateSent = 0;
        int tRateRecv = 0;
        int tMessageSent = 0;
        int tMessageRecv = 0;

        for (int pass = 0; pass < 2; pass++)
        {
            if (pass == 1)
            {
                y = y_start;

                GUI.Box(new Rect(x, y, width, height - y_start + 5), "");
            }

            if (pass == 1)
            {
                GUI.color = Color.yellow;
                GUI.Label(new Rect(x + 5, y, 200, 25),
                        "Network");

                GUI.color = Color.white;
            }

            y += 21;

            if (SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer)
            {
                if (pass == 1)
                {
                    Utils.DrawOutline(new Rect(x + 5, y, 200, 25), $"Clients: {SingletonMonoBehaviour<ConnectionManager>.Instance.ClientCount()}",
                            guiStyleDebug, Color.black, Color.white);
                }
                y += cLineHeight;

                if (pass == 1)
                {
                    // Values above 1024 are divided by 1024 and shown with one decimal and a k, so
                    // 2048 becomes 2.0kB while 900 stays 900B. The {1,3} field right-aligns the
                    // message count in three characters.
                    string sRateSent = $"{(tRateSent > 1024 ? (tRateSent / 1024f).ToCultureInvariantString("0.0") : tRateSent.ToString())}{(tRateSent > 1024 ? "k" : "")}B";
                    Utils.DrawOutline(new Rect(x + 5, y, 200, 25), string.Format("   total sent: #{1,3}  {0}", sRateSent, tMessageSent),
                            guiStyleDebug, Color.black, Color.white);
                }
                y += cLineHeight;

                if (pass == 1)
                {
                    string sRateRecv = $"{(tRateRecv > 1024 ? (tRateRecv / 1024f).ToCultureInvariantString("0.0") : tRateRecv.ToString())}{(tRateRecv > 1024 ? "k" : "")}B";
                    Utils.DrawOutline(new Rect(x + 5, y, 200, 25), string.Format("   total recv: #{1,3}  {0}", sRateRecv, tMessageRecv),
                            guiStyleDebug, Color.black, Color.white);
                }
                y += cLineHeight;

                int rateSent;
                int rateRecv;
                int messageSent1;
                int messageRecv;

                rateSent = rateRecv = messageSent1 = messageRecv = 0;

                foreach (ClientInfo info in SingletonMonoBehaviour<ConnectionManager>.Instance.Clients.List)
                {
                    if (pass == 1)
                    {
                        Utils.DrawOutline(new Rect(x + 5, y, 200, 25), $"Client {info.playerId, 2}",
                                guiStyleDebug, Color.black, Color.white);
                    }
                    y += cLineHeight;

                    // append stat from stream 0
                    if (pass == 0)
                    {
                        // Pass 0 reads stream 0 stats only to add them to the totals; pass 1 reads
                        // them again for the per-client lines.
                        info.netConnection[0].GetStats().GetStats(0.5f, out rateSent, out messageSent1, out rateRecv, out messageRecv);
                        tRateSent += rateSent;
                        tRateRecv += rateRecv;
                        tMessageSent += messageSent1;
                        tMessageRecv += messageRecv;
                    }
                    if (pass == 1)
                    {
                        info.netConnection[0].GetStats().GetStats(0.5f, out rateSent, out messageSent1, out rateRecv, out messageRecv);
                        string sRateSent = $"{(rateSent > 1024 ? (rateSent / 1024f).ToCultureInvariantString("0.0") : rateSent.ToString())}{(rateSent > 1024 ? "k" : "")}B";
                        Utils.DrawOutline(new Rect(x + 5, y, 200, 25), string.Format("   stream0 sent: #{1,3}  {0}", sRateSent, messageSent1),
                                guiStyleDebug, Color.black, Color.white);
                    }
                    y += cLineHeight;

                    if (pass == 1)
                    {
                        string sRateRecv = $"{(rateRecv > 1024 ? (rateRecv / 1024f).ToCultureInvariantString("0.0") : rateRecv.ToString())}{(rateRecv > 1024 ? "k" : "")}B";
                        Utils.DrawOutline(new Rect(x + 5, y, 200, 25), string.Format("   stream0 rcvd: #{1,3}  {0}", sRateRecv, messageRecv),
                                guiStyleDebug, Color.black, Color.white);
                    }
                    y += cLineHeight;

                    // append stat from stream 1
                    if (pass == 0)
                    {
                        // Stream 1 is added to the same totals, so the totals cover both streams
                        // of every client.
                        info.netConnection[1].GetStats().GetStats(0.5f, out rateSent, out messageSent1, out rateRecv, out messageRecv);
                        tRateSent += rateSent;
                        tRateRecv += rateRecv;
                        tMessageSent += messageSent1;
                        tMessageRecv += messageRecv;
                    }

                    if (pass == 1)
                    {
                        info.netConnection[1].GetStats().GetStats(0.5f, out rateSent, out messageSent1, out rateRecv, out messageRecv);
                        string sRateSent = $"{(rateSent > 1024 ? (rateSent / 1024f).ToCultureInvariantString("0.0") : rateSent.ToString())}{(rateSent > 1024 ? "k" : "")}B";
                        Utils.DrawOutline(new Rect(x + 5, y, 200, 25), string.Format("   stream1 sent: #{1,3}  {0}", sRateSent, messageSent1),
                                guiStyleDebug, Color.black, Color.white);
                    }
                    y += cLineHeight;

                    if (pass == 1)
                    {
                        string sRateRecv = $"{(rateRecv > 1024 ? (rateRecv / 1024f).ToCultureInvariantString("0.0") : rateRecv.ToString())}{(rateRecv > 1024 ? "k" : "")}B";
                        Utils.DrawOutline(new Rect(x + 5, y, 200, 25), string.Format("   stream1 rcvd: #{1,3}  {0}", sRateRecv, messageRecv),
                                guiStyleDebug, Color.black, Color.white);
                    }
                    y += cLineHeight;

                }
            }

            height = y;
        }
        return y + 10;
    }

    /// <summary>
    /// Shows the active block tool's debug output and, when a sleeper volume is selected, its
    /// statistics. Returns y unchanged when no block tool is active.
    /// </summary>
    private int showDebugPanel_Selection(int x, int y)
    {
        if (!bDebugSelectionEnabled) return y;

        if (gameManager.GetActiveBlockTool() == null)
            return y;

        int height = 0;
        int y_start = y;

        int width = 220;

        for (int pass = 0; pass < 2; pass++)
        {
            if (pass == 1)
            {
                y = y_start;
                GUI.Box(new Rect(x, y, width, height - y_start + 5), "");
            }

            if (pass == 1)
            {
                GUI.color = Color.yellow;

                GUI.Label(new Rect(x + 5, y, 200, 25),
                        "Selection");

                GUI.color = Color.white;
            }
            y += 21;

            if (pass == 1)
            {
                string cues = gameManager.GetActiveBlockTool().GetDebugOutput();

                Utils.DrawOutline(new Rect(x + 5, y, 200, 25), cues,
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            XUiC_WoPropsSleeperVolume.VolumeStats vs;
            if (pass == 1 && XUiC_WoPropsSleeperVolume.GetSelectedVolumeStats(out vs))
            {
                Rect pos = new Rect(x + 5, y, 200, 25);
                Utils.DrawOutline(pos, "Sleeper Volume",
                        guiStyleDebug, Color.black, Color.white);
                pos.y += cLineHeight;

                Utils.DrawOutline(pos, "Index: " + vs.index,
                        guiStyleDebug, Color.black, Color.white);
                pos.y += cLineHeight;

                Utils.DrawOutline(pos, "Pos: " + vs.pos,
                        guiStyleDebug, Color.black, Color.white);
                pos.y += cLineHeight;

                Utils.DrawOutline(pos, "Size: " + vs.size,
                        guiStyleDebug, Color.black, Color.white);
                pos.y += cLineHeight;

                Utils.DrawOutline(pos, "Group: " + vs.groupName,
                        guiStyleDebug, Color.black, Color.white);
                pos.y += cLineHeight;

                Utils.DrawOutline(pos, string.Format("Priority: {0}   Boss: {1}",
                        vs.isPriority, vs.isBoss),
                        guiStyleDebug, Color.black, Color.white);
                pos.y += cLineHeight;

                Utils.DrawOutline(pos, string.Format("Sleepers: {0}   MinMax: {1}-{2}",
                        vs.sleeperCount, vs.spawnCountMin, vs.spawnCountMax),
                        guiStyleDebug, Color.black, Color.white);
            }
            // Seven rows are reserved below the tool output whether or not the sleeper volume was
            // drawn, so the box keeps a constant height; pass 0 never draws the volume, yet still
            // reserves the space.
            y += 7 * cLineHeight;

            height = y;
        }

        return y + 10;
    }

    /// <summary>
    /// Shows the active dynamic prefab's file name, bounding-box position, size and block
    /// statistics. It returns y unchanged when there is no decorator or no active prefab.
    /// </summary>
    private int showDebugPanel_Prefab(int x, int y)
    {
        if (!bDebugPrefabEnabled) return y;

        PrefabInstance Entity = null;
        if (gameManager.GetDynamicPrefabDecorator() == null || (Entity = gameManager.GetDynamicPrefabDecorator().ActivePrefab) == null)
            return y;

        // Block statistics are fetched once, before the passes, and reused by the pass-1 row.
        Prefab.BlockStatistics bs = Entity.prefab.GetBlockStatistics();

        int height = 0;
        int y_start = y;

        int width = 220;

        for (int pass = 0; pass < 2; pass++)
        {
            if (pass == 1)
            {
                y = y_start;
                GUI.Box(new Rect(x, y, width, height - y_start + 5), "");
            }

            if (pass == 1)
            {
                GUI.color = Color.yellow;

                GUI.Label(new Rect(x + 5, y, 200, 25),
                        "Prefab");

                GUI.color = Color.white;
            }
            y += 21;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25), "Name: " + Entity.prefab.filename,
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25), "Pos: " + Entity.boundingBoxPosition,
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Vector3i size = Entity.prefab.size;
                string sName, sCategory;
                // When a selection box is selected, its scale replaces the prefab's own size in
                // the Size row.
                if (SelectionBoxManager.Instance.GetSelected(out sName, out sCategory))
                {
                    size = SelectionBoxManager.Instance.GetScale(sName, sCategory);
                }

                Utils.DrawOutline(new Rect(x + 5, y, 200, 25), "Size: " + size,
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25), $"BEnts: {bs.cntBlockEntities} BMods: {bs.cntBlockModels} Wdws: {bs.cntWindows}",
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            height = y;
        }

        return y + 10;
    }

    /// <summary>
    /// Shows the primary player's stealth light and noise. Overall and block light are multiplied
    /// by 100 and truncated, so 0.456 shows as 45.
    /// </summary>
    private int showDebugPanel_Stealth(int x, int y)
    {
        if (!bDebugStealthEnabled) return y;

        int height = 0;
        int y_start = y;

        int width = 220;

        for (int pass = 0; pass < 2; pass++)
        {
            if (pass == 1)
            {
                y = y_start;
                GUI.Box(new Rect(x, y, width, height - y_start + 5), "");
            }

            if (pass == 1)
            {
                GUI.color = Color.yellow;

                GUI.Label(new Rect(x + 5, y, 200, 25),
                        "Stealth");

                GUI.color = Color.white;
            }
            y += 21;

            EntityPlayerLocal player = GameManager.Instance.World.GetPrimaryPlayer();

            if (pass == 1)
            {
                float blockLight;
                float overallLight = LightManager.GetStealthLightLevel(player, out blockLight);
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25), $"Player light: {(int)(overallLight * 100)} + {(int)(blockLight * 100)}",
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25), "Light: " + player.Stealth.lightLevel.ToCultureInvariantString(),
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            if (pass == 1)
            {
                Utils.DrawOutline(new Rect(x + 5, y, 200, 25), "Noise: " + player.Stealth.noiseVolume.ToCultureInvariantString(),
                        guiStyleDebug, Color.black, Color.white);
            }
            y += cLineHeight;

            height = y;
        }

        return y + 10;
    }

    /// <summary>
    /// Stacks the debug panels at x 18, starting at y 250 in edit mode or 180 otherwise. Each call
    /// returns the y for the next, and a disabled panel returns its input, so later panels move up.
    /// Spawning is drawn only on a server.
    /// </summary>
    private void debugShowGeneralData()
    {
        int y = (GameManager.Instance.IsEditMode() ? 250 : 180);

        y = showDebugPanel_EnablePanels(18, y);
        y = showDebugPanel_PlayerEffectInfo(18, y);
        y = showDebugPanel_Player(18, y);

        y = showDebugPanel_General(18, y);
        y = showDebugPanel_FocusedBlock(18, y);
        y = showDebugPanel_Selection(18, y);
        y = Utils.FastMax(showDebugPanel_Stealth(18, y), y);

        if (SingletonMonoBehaviour<ConnectionManager>.Instance.IsServer)
            y = showDebugPanel_Spawning(18, y);

        y = showDebugPanel_Chunk(18, y);
        y = showDebugPanel_Cache(18, y);
        y = showDebugPanel_Prefab(18, y);
        y = showDebugPanel_Network(18, y);
    }

    /// <summary>
    /// Draws each chunk cluster's debug view from the screen centre, shifted 100 pixels right per
    /// cluster index, then the chunk manager's view at the centre.
    /// </summary>
    private void debugShowChunkCache()
    {
        float center_x = Screen.width / 2;
        float center_y = Screen.height / 2;

        for (int cli = 0; cli < gameManager.World.ChunkClusters.Count; cli++)
        {
            ChunkCluster ccl = gameManager.World.ChunkClusters[cli];
            if (ccl != null)
                ccl.DebugOnGUI(center_x + (100 * cli), center_y, 6);
        }

        gameManager.World.m_ChunkManager.DebugOnGUI(center_x, center_y, 6);

        return;
    }

    public void ShowInfoText(string _txt, int _timeInSec)
    {
        // _timeInSec is added to Time.time. The flag makes the next frame copy the text; see
        // hudGameRunning.
        showInfoText = Localization.Get(_txt);
        // Called at Time.time 100 with 5, the text shows until 105, and hudGameRunning hides it on
        // the first OnGUI call after that.
        showInfoTextTime = Time.time + _timeInSec;
        bInfoTextNeedsUpdate = true;
    }

    /// <summary>
    /// A world change turns the debug overlay off by resetting the mode to 0.
    /// </summary>
    private void HandleWorldChanged(World _world)
    {
        iShowDebugData = 0;
    }

    /// <summary>
    /// Removes only the world-change subscription made in Awake; the other subscriptions are
    /// removed in OnDisable.
    /// </summary>
    void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnWorldChanged -= HandleWorldChanged;
        }
    }

    /// <summary>
    /// Panel switches read by each showDebugPanel_ method and flipped by the toggles in
    /// showDebugPanel_EnablePanels. OnEnable assigns new values to all of them except
    /// bDebugDMSEnabled.
    /// </summary>
    private bool bDebugPlayerEnabled = true;

    private bool bDebugPlayerEffectInfoEnabled = true;

    /// <summary>
    /// Substring filter for the cvar list, edited through the text field in
    /// showDebugPanel_PlayerEffectInfo and kept across frames.
    /// </summary>
    private string filterCVar = "";

    private bool bDebugSpawningEnabled = true;

    private bool bDebugChunkEnabled = true;

    private bool bDebugCacheEnabled = true;

    private bool bDebugGeneralEnabled = true;

    private bool bDebugFocusedBlockEnabled = true;

    private bool bDebugNetworkEnabled = true;

    private bool bDebugSelectionEnabled = true;

    private bool bDebugPrefabEnabled = true;

    private bool bDebugStealthEnabled = true;

    private bool bDebugDMSEnabled = true;

    private bool bDebugSleeperEnabled = true;
}

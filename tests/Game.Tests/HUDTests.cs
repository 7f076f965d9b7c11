/*
 * Drives the in-game HUD in a client scene frame by frame and checks what it shows: tooltip queue
 * timing with sound and event, clearing and pausing of tooltips, info text against the zombie
 * counter, the push-to-talk icon, the global keys, the window named by the ShowWindow stat, and
 * that every debug panel draws. client() resets the scene, turns the debug menu off and runs one
 * frame before each test. Private HUD fields are read and written by reflection.
 */
using System.Reflection;
using Audio;
using UnityEngine;
using Xunit;

public class HUDTests
{
	private static Scene client()
	{
		TestScene.Reset();
		GamePrefs.Set(EnumGamePrefs.DebugMenuEnabled, false);
		Scene scene = Scene.CreateClient();
		EngineLoop.RunFrame();
		return scene;
	}

	private static T window<T>(Scene _scene, EnumNGUIWindow _window)
	{
		return _scene.PlayerUI.GetComponent<NGUIWindowManager>().GetWindow(_window).GetComponent<T>();
	}

	private static object field(object _o, string _name)
	{
		return _o.GetType().GetField(_name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_o);
	}

	/// <summary>
	/// Holds the action for exactly one frame and releases it on the next, so each call counts as
	/// one press and one release.
	/// </summary>
	private static void press(InControl.PlayerAction _action)
	{
		_action.IsPressed = true;
		EngineLoop.RunFrame();
		_action.IsPressed = false;
		EngineLoop.RunFrame();
	}

	[Fact]
	public void TooltipQueueShowsALineEveryFiveSecondsWithItsSoundAndEvent()
	{
		Scene scene = client();
		UILabel line = window<UILabel>(scene, EnumNGUIWindow.TooltipLine);
		object fired = null;
		ToolTipEvent evt = new ToolTipEvent { Parameter = "first" };
		evt.EventHandler += _o => fired = _o;
		scene.HUD.SetTooltipText("first line", "ding", evt);
		// This call differs from the first only in letter case. The queue is expected to show
		// FIRST LINE and then SECOND TWO, with no separate line for it; in the third call, {0} is
		// filled with "two".
		scene.HUD.SetTooltipText("First Line", "ding");
		scene.HUD.SetTooltipText("second {0}", "two", "");

		// Timeline: at 5 s the first line shows and is still fading in (alpha between 0.001 and
		// 0.5). By 7 s it is fully in, at 10 s the second line replaces it, and at 15 s the label
		// is empty.
		TestScene.RunFor(5f);
		Assert.Equal("FIRST LINE", line.text);
		Assert.Equal("ding", Manager.lastPlayed);
		Assert.Equal("first", fired);
		Assert.InRange(line.alpha, 0.001f, 0.5f);
		TestScene.RunFor(2f);
		Assert.True(line.alpha > 0.9f);
		TestScene.RunFor(3f);
		Assert.Equal("SECOND TWO", line.text);
		TestScene.RunFor(5f);
		Assert.Equal("", line.text);
	}

	[Fact]
	public void TooltipsAreClearedOnDeathAndWaitWhilePaused()
	{
		Scene scene = client();
		UILabel line = window<UILabel>(scene, EnumNGUIWindow.TooltipLine);
		scene.HUD.SetTooltipText("paused line", "");
		// While paused, the queued line waits past the 5 s interval. It then shows on the first
		// frame after unpausing.
		scene.HUD.SetToolTipPause(true);
		TestScene.RunFor(6f);
		Assert.Equal("", line.text);
		scene.HUD.SetToolTipPause(false);
		EngineLoop.RunFrame();
		Assert.Equal("PAUSED LINE", line.text);

		TestScene.RunFor(2f);
		scene.HUD.SetTooltipText("lost line", "");
		// Death clears the queue. Within one frame the shown line fades (alpha under 0.2), and the
		// queued "lost line" does not show in the next 6 s.
		scene.Player.dead = true;
		EngineLoop.RunFrame();
		Assert.True(line.alpha < 0.2f);
		scene.Player.dead = false;
		TestScene.RunFor(6f);
		Assert.Equal("", line.text);
	}

	[Fact]
	public void InfoTextHidesTheZombieCounterUntilItsTimeIsUp()
	{
		Scene scene = client();
		UILabel counter = window<UILabel>(scene, EnumNGUIWindow.ZombieCounter);
		UILabel label = window<UILabel>(scene, EnumNGUIWindow.ZombieCounterLabel);
		UILabel info = window<UILabel>(scene, EnumNGUIWindow.InfoText);
		// An enemy count of 7 is shown padded to three digits as "007". A count of 0 empties the
		// counter and hides its label.
		GameStats.Set(EnumGameStats.EnemyCount, 7);
		EngineLoop.RunFrame();
		Assert.Equal("007", counter.text);
		Assert.True(label.gameObject.activeSelf);

		// Info text shown for 2 s hides the counter. At 1 s the counter is hidden, and at 2.5 s
		// the info text is gone and the counter is back.
		scene.HUD.ShowInfoText("ttNewJournalEntry", 2);
		EngineLoop.RunFrame();
		Assert.Equal("New Journal Entry", info.text);
		TestScene.RunFor(1f);
		Assert.False(counter.gameObject.activeSelf);
		TestScene.RunFor(1.5f);
		Assert.False(info.gameObject.activeSelf);
		Assert.True(counter.gameObject.activeSelf);

		GameStats.Set(EnumGameStats.EnemyCount, 0);
		EngineLoop.RunFrame();
		Assert.Equal("", counter.text);
		Assert.False(label.gameObject.activeSelf);
	}

	[Fact]
	public void VoiceIconFollowsPushToTalkUnlessAModalWindowIsOpen()
	{
		Scene scene = client();
		GameObject icon = scene.PlayerUI.GetComponent<NGUIWindowManager>().GetWindow(EnumNGUIWindow.VoiceTalkEnabled).gameObject;
		scene.Player.playerInput.PermanentActions.PushToTalk.IsPressed = true;
		EngineLoop.RunFrame();
		Assert.True(icon.activeSelf);
		// Opening the window with true hides the icon even while push-to-talk is held.
		scene.PlayerUI.windowManager.Open("menu", true);
		EngineLoop.RunFrame();
		Assert.False(icon.activeSelf);
		scene.PlayerUI.windowManager.Close("menu");
		scene.Player.playerInput.PermanentActions.PushToTalk.IsPressed = false;
		EngineLoop.RunFrame();
		Assert.False(icon.activeSelf);
	}

	[Fact]
	public void GlobalActionsFireOnTheirKeys()
	{
		Scene scene = client();
		PlayerActionsGlobal actions = PlayerActionsGlobal.Instance;
		// With the debug menu off, ShowDebugData leaves iShowDebugData at 0. With it on, presses
		// cycle the value 1, 2, 3, 0 (i % 4).
		press(actions.ShowDebugData);
		Assert.Equal(0, field(scene.HUD, "iShowDebugData"));
		GamePrefs.Set(EnumGamePrefs.DebugMenuEnabled, true);
		for (int i = 1; i <= 4; i++)
		{
			press(actions.ShowDebugData);
			Assert.Equal(i % 4, field(scene.HUD, "iShowDebugData"));
		}

		GUIFPS fps = scene.HUD.GetComponent<GUIFPS>();
		// From mode 0, three presses cycle showFPSMode through 1, 2, 0, and GUIFPS is enabled for
		// every mode except 0. Afterwards, two presses with the debug menu off end back at 0.
		int[] modesWithDebug = { 1, 2, 0 };
		foreach (int mode in modesWithDebug)
		{
			press(actions.ShowFPS);
			Assert.Equal(mode, field(scene.HUD, "showFPSMode"));
			Assert.Equal(mode != 0, fps.bEnabled);
		}
		GamePrefs.Set(EnumGamePrefs.DebugMenuEnabled, false);
		press(actions.ShowFPS);
		press(actions.ShowFPS);
		Assert.Equal(0, field(scene.HUD, "showFPSMode"));

		press(actions.SwitchHUD);
		Assert.False(scene.PlayerUI.windowManager.IsHUDEnabled());
		press(actions.SwitchHUD);
		Assert.True(scene.PlayerUI.windowManager.IsHUDEnabled());

		// SwitchView switches to first person only when the debug menu is on. With it off, the
		// press leaves the view in third person.
		scene.Player.bFirstPersonView = false;
		press(actions.SwitchView);
		Assert.False(scene.Player.bFirstPersonView);
		GamePrefs.Set(EnumGamePrefs.DebugMenuEnabled, true);
		press(actions.SwitchView);
		Assert.True(scene.Player.bFirstPersonView);
		GamePrefs.Set(EnumGamePrefs.DebugMenuEnabled, false);
	}

	[Fact]
	public void WindowNamedByTheShowWindowStatOpensAndCloses()
	{
		Scene scene = client();
		// The stat holds a window name. Setting it opens that window on the next frame, and
		// emptying it closes the window.
		GameStats.Set(EnumGameStats.ShowWindow, "endgame");
		EngineLoop.RunFrame();
		Assert.True(scene.PlayerUI.windowManager.IsWindowOpen("endgame"));
		GameStats.Set(EnumGameStats.ShowWindow, "");
		EngineLoop.RunFrame();
		Assert.False(scene.PlayerUI.windowManager.IsWindowOpen("endgame"));
	}

	[Fact]
	public void EveryDebugPanelDraws()
	{
		Scene scene = client();
		// Sets every private field named bDebug..., debug data mode 1, FPS mode 2, the horde meter
		// and a held left shift, so that one OnGUI call runs all the panels. More than 100 draw
		// calls shows that they drew.
		foreach (FieldInfo f in typeof(NGuiWdwInGameHUD).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
		{
			if (f.Name.StartsWith("bDebug"))
			{
				f.SetValue(scene.HUD, true);
			}
		}
		typeof(NGuiWdwInGameHUD).GetField("iShowDebugData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scene.HUD, 1);
		typeof(NGuiWdwInGameHUD).GetField("showFPSMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scene.HUD, 2);
		GameStats.Set(EnumGameStats.ZombieHordeMeter, true);
		Input.keysHeld.Add(KeyCode.LeftShift);
		int before = GUI.drawCalls;
		try
		{
			typeof(NGuiWdwInGameHUD).GetMethod("OnGUI", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scene.HUD, null);
		}
		finally
		{
			// keysHeld and the horde meter stat are static, so they are reset even if OnGUI
			// throws.
			Input.keysHeld.Clear();
			GameStats.Set(EnumGameStats.ZombieHordeMeter, false);
		}
		Assert.True(GUI.drawCalls - before > 100);
	}
}

/*
 * Drives the client XUi through its console command and checks that the toolbelt window's grid and
 * gamepad icon take their settings from windows.xml. Tests edit the real windows.xml on disk and
 * restore it afterwards. They run commands through the scene's console and step the engine a frame
 * before reading layout values.
 */
using System.Collections.Generic;
using System.IO;
using InControl;
using UnityEngine;
using Xunit;

public class XUiTests
{
	/// <summary>
	/// This is the game's data file itself, so an edit changes it for every reader until it is
	/// restored.
	/// </summary>
	private static readonly string windowsXml = Utils.GetGameDir("Data/Config/XUi/windows.xml");

	private static List<string> type(Scene _scene, string _line)
	{
		// Runs a console line as a local game and returns the lines it printed.
		return _scene.Console.ExecuteSync(_line, new CommandSenderInfo { IsLocalGame = true });
	}

	private static XUiV_Grid grid(Scene _scene)
	{
		// The grid is the view of the toolbelt window's first child.
		return (XUiV_Grid)_scene.PlayerUI.xui.Windows["toolbelt"].Children[0].ViewComponent;
	}

	/// <summary>Runs _test with the window file changed by _edit, and puts the file back after.</summary>
	private static void withEditedWindows(System.Func<string, string> _edit, System.Action _test)
	{
		string original = File.ReadAllText(windowsXml);
		try
		{
			File.WriteAllText(windowsXml, _edit(original));
			_test();
		}
		finally
		{
			// The original text is written back in finally, so a failed assertion inside _test
			// does not leave the edited file for later tests. The assembly attribute in TestScene
			// turns off parallel test runs, so no other test reads the file meanwhile.
			File.WriteAllText(windowsXml, original);
		}
	}

	[Fact]
	public void ReloadingAWindowOrAllOfXUiTakesTheChangedXml()
	{
		TestScene.Reset();
		Scene scene = Scene.CreateClient();
		Assert.Equal(4, grid(scene).Columns);
		// Two columns instead of four; reloading only the toolbelt window must pick up the change.
		withEditedWindows(s => s.Replace("cols=\"4\"", "cols=\"2\""), () =>
		{
			Assert.Empty(type(scene, "xuireload window toolbelt"));
			Assert.Equal(2, grid(scene).Columns);
			Assert.Equal(2, grid(scene).Grid.maxPerLine);
		});
		// With the file restored, a full reload brings back four cells per line.
		Assert.Empty(type(scene, "xuireload"));
		Assert.Equal(4, grid(scene).Grid.maxPerLine);
	}

	[Fact]
	public void SubCommandsAnswerAsTheCommandSays()
	{
		TestScene.Reset();
		Scene scene = Scene.CreateClient();
		// Subcommands match regardless of case. A missing or unknown window name such as x still
		// prints nothing, and only an unknown subcommand or command prints an error.
		Assert.Empty(type(scene, "xuireload WindowGroup toolbelt"));
		Assert.Empty(type(scene, "xuireload windowgroup"));
		Assert.Empty(type(scene, "xuireload control x"));
		Assert.Empty(type(scene, "xuireload style x"));
		Assert.Equal(new[] { "Invalid sub command \"sprite\"." }, type(scene, "xuireload sprite"));
		Assert.Equal(new[] { "*** ERROR: unknown command 'reload'" }, type(scene, "reload all"));
	}

	[Fact]
	public void GridTakesItsAttributesAndLaysOutItsCells()
	{
		TestScene.Reset();
		Scene scene = Scene.CreateClient();
		XUiV_Grid view = grid(scene);
		EngineLoop.RunFrame();
		UIPanel panel = view.UiTransform.GetComponent<UIPanel>();
		Assert.Equal(3, panel.sortingOrder);
		Assert.Equal(12, panel.depth);
		Assert.True(view.HideInactive);
		Assert.Equal(new Vector3(10f, 0f, 0f), view.UiTransform.localPosition);
		// Cells are laid out 60 units apart. Child 3 sits in column 3 at 3 × 60 = 180, and with
		// four columns child 4 wraps to the next row at y -60.
		Assert.Equal(new Vector3(180f, 0f, 0f), view.UiTransform.GetChild(3).localPosition);
		Assert.Equal(new Vector3(0f, -60f, 0f), view.UiTransform.GetChild(4).localPosition);

		// Turning off sort order must reset the panel's sortingOrder to 0 and mark the panel dirty
		// after the next frame.
		view.AllowSortOrder = false;
		EngineLoop.RunFrame();
		Assert.Equal(0, panel.sortingOrder);
		Assert.True(panel.dirty);
	}

	[Fact]
	public void VerticalGridWithoutPanelLimitsByRows()
	{
		TestScene.Reset();
		withEditedWindows(s => s.Replace("arrangement=\"horizontal\"", "arrangement=\"vertical\" rows=\"3\" no_panel=\"true\" hide_inactive=\"false\""), () =>
		{
			Scene scene = Scene.CreateClient();
			XUiV_Grid view = grid(scene);
			EngineLoop.RunFrame();
			Assert.Null(view.UiTransform.GetComponent<UIPanel>());
			Assert.Equal(3, view.Grid.maxPerLine);
			Assert.False(view.Grid.hideInactive);
			// With three cells per line arranged vertically, child 3 starts the second column at x
			// 60.
			Assert.Equal(new Vector3(60f, 0f, 0f), view.UiTransform.GetChild(3).localPosition);
		});
	}

	[Fact]
	public void GamepadIconAtlasFollowsTheInputStyle()
	{
		TestScene.Reset();
		Scene scene = Scene.CreateClient();
		XUiController icon = scene.PlayerUI.xui.Windows["toolbelt"].Children[1];
		UISprite sprite = icon.ViewComponent.UiTransform.GetComponent<UISprite>();
		EngineLoop.RunFrame();
		Assert.Equal("UIAtlas_KeyboardMouse", sprite.atlas);
		Assert.True(sprite.pixelPerfect);

		// Switching the last input type to a device binding must swap the atlas; the test runs two
		// frames before checking.
		scene.Player.playerInput.LastInputType = BindingSourceType.DeviceBindingSource;
		EngineLoop.RunFrame();
		EngineLoop.RunFrame();
		Assert.Equal("UIAtlas_Gamepad", sprite.atlas);
	}
}

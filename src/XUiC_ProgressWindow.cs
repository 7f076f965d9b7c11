using System;

/// <summary>The window that shows the progress of a long task, one per player UI.</summary>
public class XUiC_ProgressWindow : XUiController
{
	public static string ID = "progressWindow";

	public static string Text;

	private static LocalPlayerUI openOn;

	public static bool IsWindowOpen()
	{
		return openOn != null && openOn.windowManager.IsWindowOpen(ID);
	}

	public static void Open(LocalPlayerUI _ui, string _text, Action _escapeAction, bool _modal)
	{
		openOn = _ui;
		Text = _text;
		_ui.windowManager.Open(ID, _modal, _escapeAction == null);
	}

	public static void SetText(LocalPlayerUI _ui, string _text, bool _modal)
	{
		Text = _text;
	}

	public static void Close(LocalPlayerUI _ui)
	{
		_ui.windowManager.Close(ID);
		openOn = null;
	}
}

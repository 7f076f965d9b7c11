/// <summary>
/// The window that shows a journal tip: its title and text. Closing it fires the close event it
/// was shown with.
/// </summary>
public class XUiC_TipWindow : XUiController
{
	public static string ID = "tipWindow";

	public static XUiC_TipWindow Current;

	public string TipTitle;

	public string TipText;

	private ToolTipEvent closeEvent;

	public static void ShowTip(string _tip, EntityPlayerLocal _player, ToolTipEvent _closeEvent)
	{
		LocalPlayerUI ui = LocalPlayerUI.GetUIForPrimaryPlayer();
		Current = new XUiC_TipWindow
		{
			xui = ui.xui,
			TipTitle = Localization.Get(_tip + "_title", Localization.QuestPrefix),
			TipText = Localization.Get(_tip, Localization.QuestPrefix),
			closeEvent = _closeEvent
		};
		ui.windowManager.Open(ID, true, false);
	}

	public void Close()
	{
		xui.playerUI.windowManager.Close(ID);
		if (closeEvent != null)
		{
			closeEvent.HandleEvent();
		}
	}
}

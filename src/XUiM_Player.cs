/// <summary>The XUi's model of the player.</summary>
public class XUiM_Player
{
	public static EntityPlayer GetPlayer()
	{
		LocalPlayerUI ui = LocalPlayerUI.GetUIForPrimaryPlayer();
		return ui != null ? ui.entityPlayer : null;
	}
}

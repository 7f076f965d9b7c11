using System.Collections.Generic;

/// <summary>The list of recently collected items and notifications at the side of the screen.</summary>
public class XUiC_CollectedItemList : XUiController
{
	public readonly List<string> IconNotifications = new List<string>();

	public void AddIconNotification(string _iconName)
	{
		IconNotifications.Add(_iconName);
	}
}

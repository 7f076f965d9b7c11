using System.Collections.Generic;

/// <summary>The logic behind an XUi element: it knows its XUi, its view and its children.</summary>
public class XUiController
{
	public XUi xui;

	public XUiController Parent;

	public XUiView ViewComponent;

	public readonly List<XUiController> Children = new List<XUiController>();

	public virtual void Update(float _dt)
	{
		if (ViewComponent != null)
		{
			ViewComponent.Update(_dt);
		}
		foreach (XUiController child in Children)
		{
			child.Update(_dt);
		}
	}
}

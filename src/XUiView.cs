using UnityEngine;

/// <summary>
/// The visible part of an XUi element. XUi builds it from an XML element: SetDefaults, then
/// ParseAttribute for each attribute, then InitView; Update runs every frame.
/// </summary>
public class XUiView
{
	public readonly string ID;

	protected Transform uiTransform;

	protected bool isDirty = true;

	public UIWidget.Pivot pivot;

	public Vector2i position;

	public XUiView(string _id)
	{
		ID = _id;
	}

	public int Depth { get; set; }

	public XUiController Controller { get; set; }

	public Transform UiTransform => uiTransform;

	/// <summary>Creates the view's game object under the parent's.</summary>
	public virtual void InitView()
	{
		uiTransform = new GameObject(ID).transform;
		XUiController parent = Controller.Parent;
		uiTransform.parent = parent != null && parent.ViewComponent != null ? parent.ViewComponent.uiTransform : Controller.xui.transform;
	}

	public virtual void Update(float _dt)
	{
		if (isDirty)
		{
			UpdateData();
			isDirty = false;
		}
	}

	public virtual void UpdateData()
	{
	}

	public virtual void SetDefaults(XUiController _parent)
	{
		pivot = UIWidget.Pivot.TopLeft;
		position = Vector2i.zero;
		Depth = _parent != null && _parent.ViewComponent != null ? _parent.ViewComponent.Depth : 0;
	}

	/// <summary>Takes the attributes every view has; false for any other.</summary>
	public virtual bool ParseAttribute(string _attribute, string _value, XUiController _parent)
	{
		switch (_attribute)
		{
			case "name":
				return true;
			case "pos":
				string[] parts = _value.Split(',');
				position = new Vector2i(int.Parse(parts[0].Trim()), int.Parse(parts[1].Trim()));
				return true;
			case "depth":
				Depth = int.Parse(_value);
				return true;
			case "pivot":
				pivot = EnumUtils.Parse<UIWidget.Pivot>(_value, true);
				return true;
		}
		return false;
	}
}

using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// A player's XUi: the windows built from the XML files in Data/Config/XUi. Each element becomes a
/// controller with a view picked by the element's name; the views are updated every frame.
/// </summary>
public class XUi : MonoBehaviour
{
	/// <summary>
	/// isReady is false while Load rebuilds the windows and true again once every file has been
	/// read.
	/// </summary>
	public bool isReady;

	public LocalPlayerUI playerUI;

	public XUiC_CollectedItemList CollectedItemList;

	public readonly Dictionary<string, XUiController> Windows = new Dictionary<string, XUiController>();

	private void Awake()
	{
		playerUI = GetComponentInParent<LocalPlayerUI>();
		CollectedItemList = new XUiC_CollectedItemList { xui = this };
		Load(null);
	}

	private void Update()
	{
		foreach (XUiController window in Windows.Values)
		{
			window.Update(Time.deltaTime);
		}
	}

	public static void Reload(LocalPlayerUI _ui)
	{
		_ui.xui.Load(null);
	}

	public static void ReloadWindow(LocalPlayerUI _ui, string _name)
	{
		_ui.xui.Load(_name);
	}

	/// <summary>Builds every window anew from the XML, or only the one named _only.</summary>
	private void Load(string _only)
	{
		isReady = false;
		foreach (string file in Directory.GetFiles(Utils.GetGameDir("Data/Config/XUi"), "*.xml"))
		{
			foreach (XElement element in XDocument.Load(file).Root.Elements("window"))
			{
				// Each window element needs a name attribute, because a null name makes the
				// dictionary lookup throw.
				string name = (string)element.Attribute("name");
				// When _only is set, every other window is kept as it is. A name found in several
				// elements is rebuilt each time, and the last one wins.
				if (_only != null && name != _only)
				{
					continue;
				}
				XUiController old;
				if (Windows.TryGetValue(name, out old))
				{
					// The old view's game object is destroyed before the new controller takes its
					// key, so a rebuilt window leaves no second view behind.
					Destroy(old.ViewComponent.UiTransform.gameObject);
				}
				Windows[name] = Build(element, null);
			}
		}
		isReady = true;
	}

	private XUiController Build(XElement _element, XUiController _parent)
	{
		// An element without a name attribute uses its element name as the id.
		string id = (string)_element.Attribute("name") ?? _element.Name.LocalName;
		XUiController controller = new XUiController { xui = this, Parent = _parent };
		XUiView view = CreateView(_element.Name.LocalName, id);
		controller.ViewComponent = view;
		view.Controller = controller;
		// Defaults are set first so that attributes can override them. InitView runs after parsing
		// and before any child is built.
		view.SetDefaults(_parent);
		foreach (XAttribute attribute in _element.Attributes())
		{
			view.ParseAttribute(attribute.Name.LocalName, attribute.Value, _parent);
		}
		view.InitView();
		foreach (XElement child in _element.Elements())
		{
			controller.Children.Add(Build(child, controller));
		}
		return controller;
	}

	private static XUiView CreateView(string _element, string _id)
	{
		switch (_element)
		{
			case "grid":
				return new XUiV_Grid(_id);
			case "sprite":
				return new XUiV_Sprite(_id);
			case "gamepad_icon":
				return new XUiV_GamepadIcon(_id);
			default:
				// Any element name not listed here gets a plain XUiView.
				return new XUiView(_id);
		}
	}
}

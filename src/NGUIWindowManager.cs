using UnityEngine;

/// <summary>Finds a player UI's NGUI windows: each is a child named after its EnumNGUIWindow member.</summary>
public class NGUIWindowManager : MonoBehaviour
{
	public Transform GetWindow(EnumNGUIWindow _type)
	{
		return transform.Find(_type.ToStringCached());
	}

	public void Show(Transform _window, bool _b)
	{
		if (_window != null)
		{
			_window.gameObject.SetActive(_b);
		}
	}

	public void SetLabelText(EnumNGUIWindow _type, string _text)
	{
		Transform window = GetWindow(_type);
		if (window != null)
		{
			window.GetComponent<UILabel>().text = _text;
		}
	}
}

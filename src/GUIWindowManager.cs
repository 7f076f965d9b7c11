/*
 * Tracks open windows in a map from name to modal flag, the HUD switch, and global hotkey actions.
 * Opening a window that is already open only replaces its modal flag, and IsModalWindowOpen checks
 * whether any stored flag is true. Each Update fires an action once when its hotkey becomes
 * pressed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a player UI's open windows by name and the HUD switch, and fires each global action
/// when its key goes down.
/// </summary>
public class GUIWindowManager : MonoBehaviour
{
	private readonly Dictionary<string, bool> openWindows = new Dictionary<string, bool>();

	private readonly List<NGuiAction> globalActions = new List<NGuiAction>();

	private readonly HashSet<NGuiAction> keysDown = new HashSet<NGuiAction>();

	private bool hudEnabled = true;

	public void Open(string _name, bool _bModal, bool _bIsNotEscClosable = false)
	{
		openWindows[_name] = _bModal;
	}

	public void Close(string _name)
	{
		openWindows.Remove(_name);
	}

	public bool IsWindowOpen(string _name)
	{
		return openWindows.ContainsKey(_name);
	}

	public bool IsModalWindowOpen()
	{
		return openWindows.ContainsValue(true);
	}

	public void SwitchVisible(string _windowName, bool _bModal)
	{
		if (IsWindowOpen(_windowName))
		{
			Close(_windowName);
		}
		else
		{
			Open(_windowName, _bModal);
		}
	}

	public void SetHUDEnabled(bool _b)
	{
		hudEnabled = _b;
	}

	public bool IsHUDEnabled()
	{
		return hudEnabled;
	}

	public void AddGlobalActions(List<NGuiAction> _actions)
	{
		globalActions.AddRange(_actions);
	}

	private void Update()
	{
		foreach (NGuiAction action in globalActions)
		{
			if (!action.Hotkey.IsPressed)
			{
				keysDown.Remove(action);
			}
			else if (keysDown.Add(action))
			{
				action.OnClick();
			}
		}
	}
}

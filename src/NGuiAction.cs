/*
 * Pairs a display text with an input action and decides whether it is enabled, checked or clicked
 * through delegates set after construction. An unset enabled delegate counts as enabled, and an
 * unset checked delegate counts as unchecked.
 */
using InControl;

/// <summary>An action of the UI, bound to an input action, with delegates for click, enabled and checked.</summary>
public class NGuiAction
{
	public delegate void ClickActionDelegate();

	public delegate bool IsEnabledDelegate();

	public delegate bool IsCheckedDelegate();

	private ClickActionDelegate clickActionDelegate;

	private IsEnabledDelegate isEnabledDelegate;

	private IsCheckedDelegate isCheckedDelegate;

	public readonly string Text;

	public readonly PlayerAction Hotkey;

	public NGuiAction(string _text, PlayerAction _action)
	{
		Text = _text;
		Hotkey = _action;
	}

	public void SetClickActionDelegate(ClickActionDelegate _d)
	{
		clickActionDelegate = _d;
	}

	public void SetIsEnabledDelegate(IsEnabledDelegate _d)
	{
		isEnabledDelegate = _d;
	}

	public void SetIsCheckedDelegate(IsCheckedDelegate _d)
	{
		isCheckedDelegate = _d;
	}

	public bool IsEnabled()
	{
		return isEnabledDelegate == null || isEnabledDelegate();
	}

	public bool IsChecked()
	{
		return isCheckedDelegate != null && isCheckedDelegate();
	}

	public void OnClick()
	{
		// A click with no click delegate, or while the enabled delegate returns false, does
		// nothing and is not kept for later.
		if (clickActionDelegate != null && IsEnabled())
		{
			clickActionDelegate();
		}
	}
}

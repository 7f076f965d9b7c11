/*
 * Shows a button-icon sprite whose atlas follows the player's current input style. InitView sets a
 * default atlas, Update polls the style every frame and swaps the atlas only on a change, and
 * UpdateData resizes the sprite to pixel size.
 */
using GUI_2;
using UnityEngine;
using XMLData;

/// <summary>
/// Summary description for XUiV_GamepadIcon
/// </summary>
public class XUiV_GamepadIcon : XUiV_Sprite
{
    /// <summary>
    /// Starts at Count so the first Update sees a change and picks an atlas, unless the style read
    /// is Count itself.
    /// </summary>
    private UIUtils.InputStyle lastInputStyle = UIUtils.InputStyle.Count;

    public XUiV_GamepadIcon(string _id) : base(_id)
    {
    }

    public override void InitView()
    {
        base.InitView();
        UIAtlas = UIUtils.buttonIconAtlasName;
    }

    public override void UpdateData()
    {
        base.UpdateData();
        sprite.MakePixelPerfect();
    }

    public override void Update(float _dt)
    {
        base.Update(_dt);
        UIUtils.InputStyle inputStyle = UIUtils.GetInputStyle(Controller.xui.playerUI.playerInput);
        if (inputStyle != lastInputStyle)
        {
            lastInputStyle = inputStyle;
            UIAtlas = UIUtils.GetButtonIconAtlasName(lastInputStyle);
        }
    }
}

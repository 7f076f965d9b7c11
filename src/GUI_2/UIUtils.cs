using InControl;

namespace GUI_2
{
    public static class UIUtils
    {
        public enum InputStyle
        {
            KeyboardMouse,
            Gamepad,
            Count
        }

        public static string buttonIconAtlasName = "UIAtlas_KeyboardMouse";

        /// <summary>The style of the control the player used last: a device (gamepad) or keys and mouse.</summary>
        public static InputStyle GetInputStyle(PlayerActionsLocal _input)
        {
            return _input.LastInputType == BindingSourceType.DeviceBindingSource ? InputStyle.Gamepad : InputStyle.KeyboardMouse;
        }

        public static string GetButtonIconAtlasName(InputStyle _style)
        {
            return _style == InputStyle.Gamepad ? "UIAtlas_Gamepad" : buttonIconAtlasName;
        }
    }
}

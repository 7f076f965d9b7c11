/// <summary>
/// HUD window element ids, valued 0 to 5 in declaration order.
/// </summary>
public enum EnumNGUIWindow
{
	VoiceTalkEnabled,
	ZombieCounter,
	ZombieCounterLabel,
	InfoText,
	TooltipLine,
	TooltipTexture
}

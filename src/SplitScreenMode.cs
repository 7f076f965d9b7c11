/// <summary>
/// Three split-screen modes: Off, Horizontal and Vertical, valued 0 to 2.
/// </summary>
public enum SplitScreenMode
{
	Off,
	Horizontal,
	Vertical
}

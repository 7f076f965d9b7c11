/// <summary>
/// Shared static settings: reach distances for digging, building and collecting items, and version
/// 1.0.0.
/// </summary>
public class Constants
{
	public static float cDigAndBuildDistance = 5f;

	public static float cCollectItemDistance = 3.5f;

	public static VersionInformation cVersionInformation = new VersionInformation(1, 0, 0);
}

/// <summary>The game's version.</summary>
public class VersionInformation
{
	public readonly int Major;

	public readonly int Minor;

	public readonly int Build;

	public VersionInformation(int _major, int _minor, int _build)
	{
		Major = _major;
		Minor = _minor;
		Build = _build;
	}

	public string ToSerializableString()
	{
		// Joins the three parts with dots and no padding, e.g. 1, 4 and 12 give "1.4.12".
		return Major + "." + Minor + "." + Build;
	}
}

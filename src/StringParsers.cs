using System;

public static class StringParsers
{
	/// <summary>Parses "true"/"false" (or 1/0) from _s, starting at _offset and taking _count characters (-1: the rest).</summary>
	public static bool ParseBool(string _s, int _offset = 0, int _count = -1, bool _ignoreCase = true)
	{
		string part = (_count < 0 ? _s.Substring(_offset) : _s.Substring(_offset, _count)).Trim();
		StringComparison comparison = _ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
		if (part.Equals("true", comparison) || part == "1")
		{
			return true;
		}
		if (part.Equals("false", comparison) || part == "0")
		{
			return false;
		}
		throw new FormatException("not a bool: " + part);
	}
}

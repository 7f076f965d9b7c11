/*
 * Enum helpers: a locked cache of value names, and a typed wrapper over Enum.Parse.
 */
using System;
using System.Collections.Generic;

public static class EnumUtils
{
	/// <summary>
	/// Keys are boxed enum values, and boxed enums of different types never compare equal, even
	/// when their numbers match.
	/// </summary>
	private static readonly Dictionary<object, string> names = new Dictionary<object, string>();

	/// <summary>The name of an enum value, kept after the first look-up.</summary>
	public static string ToStringCached<T>(this T _value) where T : struct
	{
		lock (names)
		{
			string name;
			if (!names.TryGetValue(_value, out name))
			{
				name = _value.ToString();
				names[_value] = name;
			}
			return name;
		}
	}

	/// <summary>
	/// T is expected to be an enum; an unknown name throws just as Enum.Parse does.
	/// </summary>
	public static T Parse<T>(string _name, bool _ignoreCase = false) where T : struct
	{
		return (T)Enum.Parse(typeof(T), _name, _ignoreCase);
	}
}

/*
 * Extension helpers for culture-invariant number text, case-insensitive string comparison, squared
 * vector distance, recursive transform search, fetching or adding a component, and grouping of
 * body parts.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class GameExtensions
{
	public static string ToCultureInvariantString(this float _value)
	{
		return _value.ToString(CultureInfo.InvariantCulture);
	}

	public static string ToCultureInvariantString(this float _value, string _format)
	{
		return _value.ToString(_format, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// With the invariant culture the decimal point is always a dot: (1.5, 2) gives "1.5, 2" on any
	/// machine locale.
	/// </summary>
	public static string ToCultureInvariantString(this Vector2 _value)
	{
		return _value.x.ToCultureInvariantString() + ", " + _value.y.ToCultureInvariantString();
	}

	public static string ToCultureInvariantString(this Vector3 _value)
	{
		return _value.x.ToCultureInvariantString() + ", " + _value.y.ToCultureInvariantString() + ", " + _value.z.ToCultureInvariantString();
	}

	public static bool EqualsCaseInsensitive(this string _a, string _b)
	{
		return string.Equals(_a, _b, StringComparison.OrdinalIgnoreCase);
	}

	public static float DistanceSqr(this Vector2 _a, Vector2 _b)
	{
		// Skips the square root, so compare the result against a squared range, for example 9 for
		// a distance of 3.
		return (_a - _b).sqrMagnitude;
	}

	/// <summary>Depth-first search of all descendants for a transform of that name.</summary>
	public static Transform FindInChilds(this Transform _t, string _name)
	{
		// Each child is tested, then that child's whole subtree, before the next sibling, so the
		// first depth-first match wins even when a shallower match exists; _t itself is never
		// tested.
		for (int i = 0; i < _t.childCount; i++)
		{
			Transform child = _t.GetChild(i);
			if (child.name == _name)
			{
				return child;
			}
			Transform found = child.FindInChilds(_name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static T GetOrAddComponent<T>(this GameObject _go) where T : Component
	{
		T c = _go.GetComponent<T>();
		return c != null ? c : _go.AddComponent<T>();
	}

	public static EnumBodyPartHit LowerToUpperLimb(this EnumBodyPartHit _part)
	{
		switch (_part)
		{
			case EnumBodyPartHit.LeftLowerArm:
				return EnumBodyPartHit.LeftUpperArm;
			case EnumBodyPartHit.RightLowerArm:
				return EnumBodyPartHit.RightUpperArm;
			case EnumBodyPartHit.LeftLowerLeg:
				return EnumBodyPartHit.LeftUpperLeg;
			case EnumBodyPartHit.RightLowerLeg:
				return EnumBodyPartHit.RightUpperLeg;
			// Upper limbs, Torso, Head and None come back unchanged.
			default:
				return _part;
		}
	}

	public static bool IsLeg(this EnumBodyPartHit _part)
	{
		// Both sides and both segments of each leg count; arms, torso, head and None give false.
		return _part == EnumBodyPartHit.LeftUpperLeg || _part == EnumBodyPartHit.LeftLowerLeg || _part == EnumBodyPartHit.RightUpperLeg || _part == EnumBodyPartHit.RightLowerLeg;
	}
}

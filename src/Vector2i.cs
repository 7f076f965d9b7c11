/*
 * An integer 2D point with value equality, addition and subtraction by component, and scaling by
 * an int. The Vector2 constructor floors each part, so (-0.5, 1.9) becomes (-1, 1), not (0, 1).
 */
using UnityEngine;

public struct Vector2i
{
	public static readonly Vector2i zero = new Vector2i(0, 0);

	public int x;

	public int y;

	public Vector2i(int _x, int _y)
	{
		x = _x;
		y = _y;
	}

	public Vector2i(Vector2 _v)
	{
		x = Mathf.FloorToInt(_v.x);
		y = Mathf.FloorToInt(_v.y);
	}

	public static Vector2i operator +(Vector2i _a, Vector2i _b) => new Vector2i(_a.x + _b.x, _a.y + _b.y);

	public static Vector2i operator -(Vector2i _a, Vector2i _b) => new Vector2i(_a.x - _b.x, _a.y - _b.y);

	public static Vector2i operator *(Vector2i _a, int _i) => new Vector2i(_a.x * _i, _a.y * _i);

	public static bool operator ==(Vector2i _a, Vector2i _b) => _a.x == _b.x && _a.y == _b.y;

	public static bool operator !=(Vector2i _a, Vector2i _b) => !(_a == _b);

	public override bool Equals(object _obj) => _obj is Vector2i && this == (Vector2i)_obj;

	/// <summary>
	/// Equal points always hash the same. Different points can share a hash, because the weighted
	/// sum wraps on overflow.
	/// </summary>
	public override int GetHashCode() => x * 8976890 + y * 981131;

	public override string ToString() => "(" + x + ", " + y + ")";
}

/*
 * An integer 3D point. The float constructor floors each coordinate, so (2.7, -0.1, 0) becomes (2,
 * -1, 0), and Equals compares all three parts.
 */
using UnityEngine;

public struct Vector3i
{
	public int x;

	public int y;

	public int z;

	public Vector3i(int _x, int _y, int _z)
	{
		x = _x;
		y = _y;
		z = _z;
	}

	public Vector3i(float _x, float _y, float _z)
	{
		x = Mathf.FloorToInt(_x);
		y = Mathf.FloorToInt(_y);
		z = Mathf.FloorToInt(_z);
	}

	public override bool Equals(object _obj) => _obj is Vector3i && ((Vector3i)_obj).x == x && ((Vector3i)_obj).y == y && ((Vector3i)_obj).z == z;

	/// <summary>
	/// Uses the same weights as Vector2i, with z added unweighted.
	/// </summary>
	public override int GetHashCode() => x * 8976890 + y * 981131 + z;

	public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
}

// Stand-in for the Unity engine (UnityEngine): the vector, rect, quaternion and colour maths and
// Mathf, with the members the game's code uses.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;

		public float y;

		public Vector2(float _x, float _y)
		{
			x = _x;
			y = _y;
		}

		public static Vector2 zero => new Vector2(0f, 0f);

		public static Vector2 one => new Vector2(1f, 1f);

		public float sqrMagnitude => x * x + y * y;

		public float magnitude => (float)Math.Sqrt(sqrMagnitude);

		public Vector2 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1E-05f ? this / m : zero;
			}
		}

		public static float Dot(Vector2 _a, Vector2 _b) => _a.x * _b.x + _a.y * _b.y;

		public static float Distance(Vector2 _a, Vector2 _b) => (_a - _b).magnitude;

		public static Vector2 operator +(Vector2 _a, Vector2 _b) => new Vector2(_a.x + _b.x, _a.y + _b.y);

		public static Vector2 operator -(Vector2 _a, Vector2 _b) => new Vector2(_a.x - _b.x, _a.y - _b.y);

		public static Vector2 operator *(Vector2 _a, float _d) => new Vector2(_a.x * _d, _a.y * _d);

		public static Vector2 operator /(Vector2 _a, float _d) => new Vector2(_a.x / _d, _a.y / _d);

		public static bool operator ==(Vector2 _a, Vector2 _b) => (_a - _b).sqrMagnitude < 9.99999944E-11f;

		public static bool operator !=(Vector2 _a, Vector2 _b) => !(_a == _b);

		/// <summary>
		/// Equals uses the tolerant == here, so vectors that differ by a hair count as equal;
		/// Unity's Equals compares the components exactly.
		/// </summary>
		public override bool Equals(object _o) => _o is Vector2 && this == (Vector2)_o;

		public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
	}

	public struct Vector3
	{
		public float x;

		public float y;

		public float z;

		public Vector3(float _x, float _y, float _z)
		{
			x = _x;
			y = _y;
			z = _z;
		}

		public static Vector3 zero => new Vector3(0f, 0f, 0f);

		public static Vector3 one => new Vector3(1f, 1f, 1f);

		public static Vector3 up => new Vector3(0f, 1f, 0f);

		public static Vector3 forward => new Vector3(0f, 0f, 1f);

		public float sqrMagnitude => x * x + y * y + z * z;

		public float magnitude => (float)Math.Sqrt(sqrMagnitude);

		public Vector3 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1E-05f ? this / m : zero;
			}
		}

		public static Vector3 operator +(Vector3 _a, Vector3 _b) => new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z);

		public static Vector3 operator -(Vector3 _a, Vector3 _b) => new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z);

		public static Vector3 operator *(Vector3 _a, float _d) => new Vector3(_a.x * _d, _a.y * _d, _a.z * _d);

		public static Vector3 operator *(float _d, Vector3 _a) => _a * _d;

		public static Vector3 operator /(Vector3 _a, float _d) => new Vector3(_a.x / _d, _a.y / _d, _a.z / _d);

		public static bool operator ==(Vector3 _a, Vector3 _b) => (_a - _b).sqrMagnitude < 9.99999944E-11f;

		public static bool operator !=(Vector3 _a, Vector3 _b) => !(_a == _b);

		/// <summary>
		/// As with Vector2, Equals here goes through the tolerant ==, whereas Unity's Equals
		/// compares x, y and z exactly.
		/// </summary>
		public override bool Equals(object _o) => _o is Vector3 && this == (Vector3)_o;

		public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
	}

	public struct Vector2Int
	{
		public int x;

		public int y;

		public Vector2Int(int _x, int _y)
		{
			x = _x;
			y = _y;
		}

		public override string ToString() => "(" + x + ", " + y + ")";
	}

	public struct RectInt
	{
		public int x;

		public int y;

		public int width;

		public int height;

		public RectInt(int _xMin, int _yMin, int _width, int _height)
		{
			x = _xMin;
			y = _yMin;
			width = _width;
			height = _height;
		}

		public int xMin => x;

		public int yMin => y;

		public int xMax => x + width;

		public int yMax => y + height;

		public Vector2Int min => new Vector2Int(xMin, yMin);

		public Vector2Int max => new Vector2Int(xMax, yMax);

		public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
	}

	public struct Rect
	{
		public float x;

		public float y;

		public float width;

		public float height;

		public Rect(float _x, float _y, float _width, float _height)
		{
			x = _x;
			y = _y;
			width = _width;
			height = _height;
		}

		public float xMin
		{
			get { return x; }
			set { width += x - value; x = value; }
		}

		public float yMin
		{
			get { return y; }
			set { height += y - value; y = value; }
		}

		public float xMax
		{
			get { return x + width; }
			set { width = value - x; }
		}

		public float yMax
		{
			get { return y + height; }
			set { height = value - y; }
		}

		public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

		public bool Contains(Vector2 _point) => _point.x >= xMin && _point.x < xMax && _point.y >= yMin && _point.y < yMax;

		public bool Overlaps(Rect _other) => _other.xMax > xMin && _other.xMin < xMax && _other.yMax > yMin && _other.yMin < yMax;
	}

	public struct Quaternion
	{
		// Stored as Euler angles in degrees, applied Z, then X, then Y, as Unity does.
		internal Vector3 eulerAngles;

		/// <summary>
		/// The default value is the identity rotation here, since all Euler angles are zero; in
		/// Unity, new Quaternion() has all four components zero and is not the identity.
		/// </summary>
		public static Quaternion identity => new Quaternion();

		public static Quaternion Euler(float _x, float _y, float _z)
		{
			return new Quaternion { eulerAngles = new Vector3(_x, _y, _z) };
		}

		public static Vector3 operator *(Quaternion _rotation, Vector3 _point)
		{
			const float toRad = (float)(Math.PI / 180.0);
			Vector3 p = _point;
			float cz = (float)Math.Cos(_rotation.eulerAngles.z * toRad), sz = (float)Math.Sin(_rotation.eulerAngles.z * toRad);
			p = new Vector3(p.x * cz - p.y * sz, p.x * sz + p.y * cz, p.z);
			float cx = (float)Math.Cos(_rotation.eulerAngles.x * toRad), sx = (float)Math.Sin(_rotation.eulerAngles.x * toRad);
			p = new Vector3(p.x, p.y * cx - p.z * sx, p.y * sx + p.z * cx);
			float cy = (float)Math.Cos(_rotation.eulerAngles.y * toRad), sy = (float)Math.Sin(_rotation.eulerAngles.y * toRad);
			return new Vector3(p.x * cy + p.z * sy, p.y, -p.x * sy + p.z * cy);
		}
	}

	public struct Color
	{
		public float r;

		public float g;

		public float b;

		public float a;

		public Color(float _r, float _g, float _b, float _a)
		{
			r = _r;
			g = _g;
			b = _b;
			a = _a;
		}

		public Color(float _r, float _g, float _b) : this(_r, _g, _b, 1f)
		{
		}

		public static Color white => new Color(1f, 1f, 1f);

		public static Color black => new Color(0f, 0f, 0f);

		public static Color red => new Color(1f, 0f, 0f);

		public static Color yellow => new Color(1f, 0.921568632f, 0.0156862754f);

		public static Color green => new Color(0f, 1f, 0f);

		public static Color magenta => new Color(1f, 0f, 1f);

		public static Color cyan => new Color(0f, 1f, 1f);

		public static Color grey => new Color(0.5f, 0.5f, 0.5f);

		public static Color clear => new Color(0f, 0f, 0f, 0f);

		public static Color operator *(Color _a, Color _b) => new Color(_a.r * _b.r, _a.g * _b.g, _a.b * _b.b, _a.a * _b.a);

		public static Color operator +(Color _a, Color _b) => new Color(_a.r + _b.r, _a.g + _b.g, _a.b + _b.b, _a.a + _b.a);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
	}

	public struct Color32
	{
		public byte r;

		public byte g;

		public byte b;

		public byte a;

		public Color32(byte _r, byte _g, byte _b, byte _a)
		{
			r = _r;
			g = _g;
			b = _b;
			a = _a;
		}

		public static implicit operator Color(Color32 _c) => new Color(_c.r / 255f, _c.g / 255f, _c.b / 255f, _c.a / 255f);

		public static implicit operator Color32(Color _c) => new Color32(ToByte(_c.r), ToByte(_c.g), ToByte(_c.b), ToByte(_c.a));

		private static byte ToByte(float _f) => (byte)Math.Round(Mathf.Clamp01(_f) * 255f);
	}

	public struct Ray
	{
		public Vector3 origin;

		public Vector3 direction;

		public Ray(Vector3 _origin, Vector3 _direction)
		{
			origin = _origin;
			direction = _direction.normalized;
		}
	}

	public struct Mathf
	{
		public static float Lerp(float _a, float _b, float _t) => _a + (_b - _a) * Clamp01(_t);

		public static float SmoothStep(float _from, float _to, float _t)
		{
			_t = Clamp01(_t);
			_t = -2f * _t * _t * _t + 3f * _t * _t;
			return _to * _t + _from * (1f - _t);
		}

		public static float Max(float _a, float _b) => _a > _b ? _a : _b;

		public static int Max(int _a, int _b) => _a > _b ? _a : _b;

		public static float Min(float _a, float _b) => _a < _b ? _a : _b;

		public static int Min(int _a, int _b) => _a < _b ? _a : _b;

		public static float Abs(float _f) => Math.Abs(_f);

		public static int Abs(int _i) => Math.Abs(_i);

		public static float Clamp(float _v, float _min, float _max) => _v < _min ? _min : (_v > _max ? _max : _v);

		public static int Clamp(int _v, int _min, int _max) => _v < _min ? _min : (_v > _max ? _max : _v);

		public static float Clamp01(float _v) => Clamp(_v, 0f, 1f);

		public static int FloorToInt(float _f) => (int)Math.Floor(_f);

		public static int CeilToInt(float _f) => (int)Math.Ceiling(_f);

		public static int RoundToInt(float _f) => (int)Math.Round(_f);

		public static float Sqrt(float _f) => (float)Math.Sqrt(_f);
	}

	public static class Debug
	{
		/// <summary>
		/// Writes to standard output in this stub, unlike Unity, which sends the message to its own
		/// log and console window.
		/// </summary>
		public static void Log(object _message)
		{
			Console.WriteLine(_message);
		}

		/// <summary>
		/// Prints the exception to standard error, where Unity records it in its log.
		/// </summary>
		public static void LogException(Exception _e)
		{
			Console.Error.WriteLine(_e);
		}
	}

	/// <summary>
	/// Empty in this stub, unlike Unity's Random, which has members such as Range and value.
	/// </summary>
	public static class Random
	{
	}
}

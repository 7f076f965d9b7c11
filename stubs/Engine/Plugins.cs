// Stand-ins for outside libraries: InControl's PlayerAction (a bound input action), UMA's
// ExpressionPlayer, LibNoise's IModule and FastNoise (real seeded gradient noise), and UniLinq,
// which forwards to System.Linq.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	public enum BindingSourceType
	{
		None,
		DeviceBindingSource,
		KeyBindingSource,
		MouseBindingSource
	}

	/// <summary>An input action; IsPressed is the state of its bound control, set by whoever feeds the input.</summary>
	public class PlayerAction
	{
		public string Name;

		public bool IsPressed;

		public PlayerAction(string _name)
		{
			Name = _name;
		}
	}

	/// <summary>A set of actions; LastInputType is the kind of control that gave the last input.</summary>
	public class PlayerActionSet
	{
		public BindingSourceType LastInputType;
	}
}

namespace UMA.PoseTools
{
	public class ExpressionPlayer : MonoBehaviour
	{
	}
}

namespace LibNoise
{
	public interface IModule
	{
		double GetValue(double x, double y, double z);
	}

	/// <summary>Seeded 3D gradient (Perlin) noise in -1..1, scaled by Frequency.</summary>
	public class FastNoise : IModule
	{
		private readonly int[] perm = new int[512];

		public float Frequency = 0.01f;

		public FastNoise(int _seed)
		{
			System.Random random = new System.Random(_seed);
			int[] p = new int[256];
			for (int i = 0; i < 256; i++)
			{
				p[i] = i;
			}
			for (int i = 255; i > 0; i--)
			{
				int j = random.Next(i + 1);
				int t = p[i];
				p[i] = p[j];
				p[j] = t;
			}
			for (int i = 0; i < 512; i++)
			{
				perm[i] = p[i & 255];
			}
		}

		public double GetValue(double x, double y, double z)
		{
			x *= Frequency;
			y *= Frequency;
			z *= Frequency;
			int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y), zi = (int)Math.Floor(z);
			double xf = x - xi, yf = y - yi, zf = z - zi;
			xi &= 255;
			yi &= 255;
			zi &= 255;
			double u = Fade(xf), v = Fade(yf), w = Fade(zf);
			int a = perm[xi] + yi, aa = perm[a] + zi, ab = perm[a + 1] + zi;
			int b = perm[xi + 1] + yi, ba = perm[b] + zi, bb = perm[b + 1] + zi;
			double value = Lerp(w,
				Lerp(v, Lerp(u, Grad(perm[aa], xf, yf, zf), Grad(perm[ba], xf - 1, yf, zf)), Lerp(u, Grad(perm[ab], xf, yf - 1, zf), Grad(perm[bb], xf - 1, yf - 1, zf))),
				Lerp(v, Lerp(u, Grad(perm[aa + 1], xf, yf, zf - 1), Grad(perm[ba + 1], xf - 1, yf, zf - 1)), Lerp(u, Grad(perm[ab + 1], xf, yf - 1, zf - 1), Grad(perm[bb + 1], xf - 1, yf - 1, zf - 1))));
			return Math.Max(-1.0, Math.Min(1.0, value));
		}

		private static double Fade(double _t) => _t * _t * _t * (_t * (_t * 6 - 15) + 10);

		private static double Lerp(double _t, double _a, double _b) => _a + _t * (_b - _a);

		private static double Grad(int _hash, double _x, double _y, double _z)
		{
			int h = _hash & 15;
			double u = h < 8 ? _x : _y;
			double v = h < 4 ? _y : (h == 12 || h == 14 ? _x : _z);
			return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
		}
	}
}

namespace UniLinq
{
	public static class Enumerable
	{
		public static IEnumerable<T> Where<T>(this IEnumerable<T> _source, Func<T, bool> _predicate) => System.Linq.Enumerable.Where(_source, _predicate);

		public static List<T> ToList<T>(this IEnumerable<T> _source) => System.Linq.Enumerable.ToList(_source);

		public static IEnumerable<T> OrderBy<T, TKey>(this IEnumerable<T> _source, Func<T, TKey> _keySelector) => System.Linq.Enumerable.OrderBy(_source, _keySelector);

		public static bool Contains<T>(this IEnumerable<T> _source, T _value) => System.Linq.Enumerable.Contains(_source, _value);
	}
}

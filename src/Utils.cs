using System;
using System.IO;
using UnityEngine;

public static class Utils
{
	public enum EnumHitDirection
	{
		Front,
		Back,
		Left,
		Right,
		Explosion,
		None
	}

	public static float FastMax(float _a, float _b)
	{
		return _a > _b ? _a : _b;
	}

	public static int FastMax(int _a, int _b)
	{
		return _a > _b ? _a : _b;
	}

	/// <summary>Draws a label with a one pixel outline in _color2 around text in _color1.</summary>
	public static void DrawOutline(Rect _rect, string _text, GUIStyle _style, Color _color1, Color _color2)
	{
		GUI.color = _color2;
		GUI.Label(new Rect(_rect.x - 1f, _rect.y - 1f, _rect.width, _rect.height), _text);
		GUI.Label(new Rect(_rect.x + 1f, _rect.y + 1f, _rect.width, _rect.height), _text);
		GUI.color = _color1;
		GUI.Label(_rect, _text);
	}

	/// <summary>A path below the game's folder, the one the build copies Data/ into.</summary>
	public static string GetGameDir(string _subPath)
	{
		return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _subPath);
	}

	/// <summary>Writes an uncompressed 32-bit TGA, rows bottom up as the texture holds them.</summary>
	public static void SaveTextureAsTGA(Texture2D _tex, string _path)
	{
		using (BinaryWriter writer = new BinaryWriter(File.Create(_path)))
		{
			writer.Write(new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
			writer.Write((short)_tex.width);
			writer.Write((short)_tex.height);
			writer.Write((byte)32);
			writer.Write((byte)8);
			for (int y = 0; y < _tex.height; y++)
			{
				for (int x = 0; x < _tex.width; x++)
				{
					Color32 c = _tex.GetPixel(x, y);
					writer.Write(new byte[] { c.b, c.g, c.r, c.a });
				}
			}
		}
	}

	/// <summary>Writes heights (0..255 world units) as 16-bit little-endian values where _max stands for 255.</summary>
	public static void SaveHeightMapRAW(string _path, float[] _data, int _max)
	{
		using (BinaryWriter writer = new BinaryWriter(File.Create(_path)))
		{
			foreach (float h in _data)
			{
				writer.Write((ushort)Mathf.Clamp(Mathf.RoundToInt(h / 255f * _max), 0, _max));
			}
		}
	}

	/// <summary>Reads a square 16-bit little-endian height map into heights of 0..1, indexed [x, y].</summary>
	public static float[,] LoadHeightMapRAWAsStampData(string _path)
	{
		byte[] bytes = File.ReadAllBytes(_path);
		int size = (int)Math.Sqrt(bytes.Length / 2);
		float[,] data = new float[size, size];
		for (int y = 0; y < size; y++)
		{
			for (int x = 0; x < size; x++)
			{
				data[x, y] = BitConverter.ToUInt16(bytes, (x + y * size) * 2) / 65535f;
			}
		}
		return data;
	}

	public static Texture2D LoadTexture(string _path)
	{
		Texture2D tex = new Texture2D(1, 1);
		if (!tex.LoadImage(File.ReadAllBytes(_path)))
		{
			throw new IOException("Not an image: " + _path);
		}
		return tex;
	}

	/// <summary>A grey height map texture (red channel) as heights of 0..1, indexed [x, y].</summary>
	public static float[,] ConvertDTMToTerrainStampData(Texture2D _tex)
	{
		float[,] data = new float[_tex.width, _tex.height];
		for (int y = 0; y < _tex.height; y++)
		{
			for (int x = 0; x < _tex.width; x++)
			{
				data[x, y] = _tex.GetPixel(x, y).r;
			}
		}
		return data;
	}
}

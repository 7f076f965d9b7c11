using System.IO;
using UnityEngine;

public static class GameUtils
{
	/// <summary>Depth-first search of all descendants for a transform with that tag.</summary>
	public static Transform FindTagInChilds(Transform _t, string _tag)
	{
		for (int i = 0; i < _t.childCount; i++)
		{
			Transform child = _t.GetChild(i);
			if (child.tag == _tag)
			{
				return child;
			}
			Transform found = FindTagInChilds(child, _tag);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>The root of a hit: the nearest parent (or _t itself) that holds an Entity; else _t.</summary>
	public static Transform GetHitRootTransform(string _tag, Transform _t)
	{
		if (_t == null)
		{
			return null;
		}
		Entity entity = _t.GetComponentInParent<Entity>();
		return entity != null ? entity.transform : _t;
	}

	/// <summary>The paint on a block face; -1 and an empty name where it has none.</summary>
	public static int FindPaintIdForBlockFace(BlockValue _bv, BlockFace _face, out string _name)
	{
		_name = "";
		return -1;
	}

	/// <summary>A colour from 0xRRGGBB, or 0xAARRGGBB with _includeAlpha.</summary>
	public static Color UIntToColor(uint _color, bool _includeAlpha = false)
	{
		float a = _includeAlpha ? ((_color >> 24) & 0xFF) / 255f : 1f;
		return new Color(((_color >> 16) & 0xFF) / 255f, ((_color >> 8) & 0xFF) / 255f, (_color & 0xFF) / 255f, a);
	}

	/// <summary>Writes the world's main.ttw, which marks the folder as a world and names its chunk provider.</summary>
	public static void CreateRWGCountMainTTWFile(string _path, EnumChunkProviderId _id)
	{
		using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(_path, "main.ttw"))))
		{
			writer.Write(new[] { 't', 't', 'w', '\0' });
			writer.Write(1);
			writer.Write(_id.ToString());
		}
	}
}

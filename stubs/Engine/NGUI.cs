// Stand-in for NGUI's widgets (UIWidget, UILabel, UITexture, UISprite, UIPanel, UIGrid): they keep
// what is set on them, and UIGrid lays its active children out in cells. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight
	}

	public float alpha = 1f;

	public Pivot pivot = Pivot.Center;
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UITexture : UIWidget
{
}

public class UISprite : UIWidget
{
	public string atlas;

	public string spriteName;

	public bool pixelPerfect;

	public void MakePixelPerfect()
	{
		pixelPerfect = true;
	}
}

public class UIPanel : MonoBehaviour
{
	public int depth;

	public int sortingOrder;

	public bool dirty;

	public void SetDirty()
	{
		dirty = true;
	}
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
		CellSnap
	}

	public Arrangement arrangement;

	public int maxPerLine;

	public float cellWidth = 200f;

	public float cellHeight = 200f;

	public bool hideInactive = true;

	public bool repositionNow;

	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;

	private void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>Places each child in the next cell, line by line; a line holds maxPerLine cells (0: no limit).</summary>
	public void Reposition()
	{
		List<Transform> cells = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf)
			{
				cells.Add(child);
			}
		}
		int x = 0, y = 0;
		foreach (Transform cell in cells)
		{
			cell.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, 0f) : new Vector3(cellWidth * y, -cellHeight * x, 0f);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				y++;
			}
		}
	}
}

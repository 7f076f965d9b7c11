/*
 * Lays out child views in rows or columns through a UIGrid, optionally inside its own UIPanel.
 * SetDefaults resets the properties, ParseAttribute fills them from attributes, and InitView
 * copies them onto the components. Changing Columns, Rows or either sort setting raises isDirty,
 * which makes Update reapply the line limit and the panel sort order. Every Update also asks the
 * grid to reposition its children.
 */
using UnityEngine;

/// <summary>
/// Summary description for XUiV_Grid
/// </summary>
public class XUiV_Grid : XUiView
{
    private int columns;
    private int rows;

    //UI sorting order
    private bool allowSortOrder = true;
    /// <summary>
    /// Used as the panel's sorting order only while allowSortOrder is true; otherwise the panel
    /// gets 0.
    /// </summary>
    private int panelSortOrder = 0;

    public UIGrid Grid { get; set; }

    public UIGrid.Arrangement Arrangement { get; set; }

    public int Columns
    {
        get
        {
            return columns;
        }
        set
        {
            columns = value;
            isDirty = true;
        }
    }

    public int Rows
    {
        get
        {
            return rows;
        }
        set
        {
            rows = value;
            isDirty = true;
        }
    }

    public int CellWidth { get; set; }

    public int CellHeight { get; set; }

    public XUiView CellTemplate { get; set; }

    public bool RepeatContent { get; set; }

    /// <summary>
    /// Set only from the no_panel attribute; when true, no UIPanel is added and panel stays null,
    /// so every use of panel checks this first.
    /// </summary>
    private bool NoPanel;

    public bool HideInactive { get; set; }

    public bool AllowSortOrder
    {
        get
        {
            return allowSortOrder;
        }
        set
        {
            if (allowSortOrder != value)
            {
                allowSortOrder = value;
                isDirty = true;
            }
        }
    }

    public int PanelSortOrder
    {
        get
        {
            return panelSortOrder;
        }
        set
        {
            if (panelSortOrder != value)
            {
                panelSortOrder = value;
                isDirty = true;
            }
        }
    }

    UIPanel panel;

    public XUiV_Grid(string _id) : base(_id)
    {
    }

    public override void InitView()
    {
        base.InitView();
        if(!NoPanel)
        {
            panel = uiTransform.gameObject.GetOrAddComponent<UIPanel>();
            // The panel is drawn two depth steps above the view's own Depth.
            panel.depth = Depth + 2;
            panel.sortingOrder = allowSortOrder ? PanelSortOrder : 0;
        }

        Grid = uiTransform.gameObject.GetOrAddComponent<UIGrid>();
        Grid.hideInactive = HideInactive;
        Grid.arrangement = Arrangement;
        Grid.pivot = pivot;
        // maxPerLine counts cells along the arrangement direction: a horizontal grid wraps after
        // Columns cells, and any other arrangement wraps after Rows. For example, cols=4 with a
        // horizontal arrangement gives lines of four.
        if (Arrangement == UIGrid.Arrangement.Horizontal)
        {
            Grid.maxPerLine = Columns;
        }
        else
        {
            Grid.maxPerLine = Rows;
        }
        Grid.cellWidth = CellWidth;
        Grid.cellHeight = CellHeight;
        // Resets the scale and places the grid at the parsed position with z at 0.
        uiTransform.localScale = Vector3.one;
        uiTransform.localPosition = new Vector3(position.x, position.y, 0f);

    }

    public void RefreshGrid()
    {
        if(!NoPanel)
        {
            panel.sortingOrder = allowSortOrder ? PanelSortOrder : 0;
            // Marks the panel dirty so the new sorting order is applied.
            panel.SetDirty();
        }       
    }

    public override void Update(float _dt)
    {
        // Repeats InitView's choice of maxPerLine, because Columns or Rows may have changed after
        // the grid was set up.
        if (isDirty)
        {
            if (Arrangement == UIGrid.Arrangement.Horizontal)
            {
                Grid.maxPerLine = Columns;
            }
            else
            {
                Grid.maxPerLine = Rows;
            }
            RefreshGrid();
        }
        // Set on every frame, not only when dirty, so the grid repositions its children each
        // update.
        Grid.repositionNow = true;
        base.Update(_dt);
    }

    public override void SetDefaults(XUiController _parent)
    {
        base.SetDefaults(_parent);
        // These assignments go through the setters, so Columns and Rows raise isDirty here even
        // when the value is already 0.
        Columns = 0;
        Rows = 0;
        CellWidth = 0;
        CellHeight = 0;
        Arrangement = UIGrid.Arrangement.Horizontal;
        RepeatContent = false;
        PanelSortOrder = 0;
        HideInactive = true;
    }

    public override bool ParseAttribute(string attribute, string value, XUiController _parent)
    {
        // Base attributes take priority; only names the base rejects reach this switch, and any
        // unknown name returns false.
        bool flag = base.ParseAttribute(attribute, value, _parent);
        if (!flag)
        {
            switch (attribute)
            {
                case "cols":
                    // int.Parse throws on non-numeric text rather than returning false.
                    Columns = int.Parse(value);
                    return true;
                case "rows":
                    Rows = int.Parse(value);
                    return true;
                case "cell_width":
                    CellWidth = int.Parse(value);
                    return true;
                case "cell_height":
                    CellHeight = int.Parse(value);
                    return true;
                case "arrangement":
                    Arrangement = EnumUtils.Parse<UIGrid.Arrangement>(value, true);
                    return true;
                case "repeat_content":
                    RepeatContent = StringParsers.ParseBool(value, 0, -1, true);
                    return true;
                case "panel_sort_order":
                    PanelSortOrder = int.Parse(value);
                    return true;
                case "allow_sort_order":
                    AllowSortOrder = StringParsers.ParseBool(value, 0, -1, true);
                    return true;
                case "hide_inactive":
                    HideInactive = StringParsers.ParseBool(value, 0, -1, true);
                    return true;
                case "no_panel":
                    // Must be parsed before InitView runs, since InitView is where the panel is
                    // created or skipped.
                    NoPanel = StringParsers.ParseBool(value, 0, -1, true);
                    return true;
            }
            return false;
        }
        return flag;
    }
}

/*
 * Lays out a table of Control cells from row heights and column widths. Init stores the sizes,
 * accumulates each cell's offset and sets the grid's DesignSize to the total. It then creates one
 * container per row holding that row's cells, plus a Borders container. Every other member reads
 * the arrays Init fills, so Init must run first. Content is placed by assigning to the indexer,
 * and AddBorder draws one-unit-thick lines from a prefab along cell edges.
 */
using UnityEngine;
using Evrerel.Interface;

public class Grid : Control
{
    private Control[] _rows;
    private Control[,] _cells;
    private Transform _borders;

    private float[] _heights;
    private float[] _widths;
    private Vector2[,] _offsets;

    [SerializeField] private GameObject _borderPrefab;
    [SerializeField] private float _borderOffset;

    public void Init(float[] rows, float[] columns)
    {
        _heights = rows;
        _widths = columns;
        
        _rows = new Control[NumRows];
        _cells = new Control[NumRows, NumColumns];

        ComputeOffsets();
        
        CreateCells();

        _borders = CreateControl(null, transform, "Borders", Vector2.zero, Vector2.zero).transform;
    }

    public int NumRows
    {
        get { return _heights.Length; }
    }

    public int NumColumns
    {
        get { return _widths.Length; }
    }

    public float BorderOffset
    {
        get { return _borderOffset; }
    }

    /// <summary>
    /// Horizontal borders run across columns and vertical ones down rows, starting at the cell's
    /// offset and inset by _borderOffset at both ends. For example, widths 30 and 40, offset 5 and
    /// span 2 give a length of 70 - 10 = 60, starting 5 in. Row may equal NumRows for a horizontal
    /// bottom edge, but the spanned indices must stay within the sizes.
    /// </summary>
    public void AddBorder(int row, int column, bool isHorizontal, int span = 1)
    {
        var offset = GetCellOffset(row, column);
        Vector2 size;

        if (isHorizontal)
        {
            offset.x += _borderOffset;
            size = new Vector2(-2 * _borderOffset, 1);
            for (var i = 0; i < span; ++i)
                size.x += _widths[column + i];
        }
        else
        {
            offset.y += _borderOffset;
            size = new Vector2(1, -2 * _borderOffset);
            for (var i = 0; i < span; ++i)
                size.y += _heights[row + i];
        }

        var borderName = string.Format("Border {0}, {1}", row, column);
        CreateControl(_borderPrefab, _borders.transform, borderName, size, offset);
    }

    public Control this[int row, int column]
    {
        get
        {
            var cell = _cells[row, column].transform;
            // Returns the first child placed in the cell, or null when the cell is empty.
            return cell.childCount > 0 ? cell.GetChild(0).GetComponent<Control>() : null;
        }
        set
        {
            // Null is ignored, and an earlier child is not removed.
            if (value != null)
                value.transform.parent = _cells[row, column].transform;
        }
    }

    public Vector2 GetCellOffset(int row, int column)
    {
        return _offsets[row, column];
    }

    public Vector2 GetCellSize(int row, int column)
    {
        return new Vector2(_widths[column], _heights[row]);
    }

    private void ComputeOffsets()
    {
        // One extra row and column hold the far edges, so the last entry is the grid's total size.
        // For example, rows 10, 20 and columns 30, 40 give _offsets[1,1] = (30,10) and
        // _offsets[2,2] = (70,30).
        _offsets = new Vector2[NumRows + 1, NumColumns + 1];
        var offset = Vector2.zero;

        for (var i = 0; i <= NumRows; ++i)
        {
            offset.x = 0;

            for (var j = 0; j <= NumColumns; ++j)
            {
                _offsets[i, j] = offset;
                
                if (j < NumColumns)
                    offset.x += _widths[j];
            }

            if (i < NumRows)
                offset.y += _heights[i];
        }

        DesignSize = offset;
    }

    private void CreateCells()
    {
        for (var i = 0; i < NumRows; ++i)
        {
            _rows[i] = CreateControl(null, transform, "Row " + i, Vector2.zero, Vector2.zero);

            for (var j = 0; j < NumColumns; ++j)
            {
                var cellName = string.Format("Cell {0}, {1}", i, j);
                _cells[i, j] = CreateControl(null, _rows[i].transform, cellName, GetCellSize(i, j), GetCellOffset(i, j));
            }
        }
    }

    private Control CreateControl(GameObject prefab, Transform parent, string name, Vector2 size, Vector2 offset)
    {
        var control = prefab != null
            ? Instantiate(prefab).GetComponent<Control>()
            : new GameObject().AddComponent<Control>();
        control.name = name;
        control.transform.parent = parent;
        // Every created control gets the same min-side anchor on both axes, with its offset
        // written to BorderMin.
        control.Anchor = new [] {Control.anchor.MIN_SIDE, Control.anchor.MIN_SIDE};
        control.DesignSize = size;
        control.BorderMin = offset;

        return control;
    }
}

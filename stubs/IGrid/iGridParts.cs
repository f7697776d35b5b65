// Replaces the iGrid control (TenTec.Windows.iGridLib): its columns, rows and cells, handed on to WinForms' DataGridView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TenTec.Windows.iGridLib
{
    public class iGColCollection
    {
        private readonly DataGridView _grid;

        internal iGColCollection(DataGridView grid) => _grid = grid;

        /// <summary>
        /// Setting a smaller count removes the last columns.
        /// </summary>
        public int Count
        {
            get => _grid.Columns.Count;
            // Setting a larger count does nothing in this stub, unlike iGrid, where setting Count
            // adds columns until the grid has that many.
            set
            {
                while (_grid.Columns.Count > value)
                {
                    _grid.Columns.RemoveAt(_grid.Columns.Count - 1);
                }
            }
        }

        public iGCol this[int index] => new iGCol(_grid.Columns[index]);

        /// <summary>
        /// The key names the column for row.Cells[key]; the text is its header.
        /// </summary>
        public void Add(string key, string text)
        {
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = key, HeaderText = text });
        }

        public void AutoWidth() => _grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
    }

    public class iGCol
    {
        private readonly DataGridViewColumn _column;

        internal iGCol(DataGridViewColumn column) => _column = column;

        public string Text => _column.HeaderText;
    }

    public class iGRowCollection
    {
        private readonly DataGridView _grid;

        internal iGRowCollection(DataGridView grid) => _grid = grid;

        /// <summary>
        /// Setting a smaller count removes the last rows.
        /// </summary>
        public int Count
        {
            get => _grid.Rows.Count;
            // Setting a larger count does nothing in this stub, unlike iGrid, where setting Count
            // adds rows until the grid has that many.
            set
            {
                if (value == 0)
                {
                    _grid.Rows.Clear();
                }
                while (_grid.Rows.Count > value)
                {
                    _grid.Rows.RemoveAt(_grid.Rows.Count - 1);
                }
            }
        }

        public iGRow Add() => new iGRow(_grid.Rows[_grid.Rows.Add()]);
    }

    public class iGRow
    {
        internal iGRow(DataGridViewRow row) => Cells = new iGRowCellCollection(row);

        public iGRowCellCollection Cells { get; }
    }

    public class iGRowCellCollection
    {
        private readonly DataGridViewRow _row;

        internal iGRowCellCollection(DataGridViewRow row) => _row = row;

        public iGCell this[string colKey] => new iGCell(_row.Cells[colKey]);
    }

    /// <summary>
    /// The row new rows are made from. A DataGridView row has one height, so both properties set it.
    /// </summary>
    public class iGRowPattern
    {
        private readonly DataGridView _grid;

        internal iGRowPattern(DataGridView grid) => _grid = grid;

        public int Height
        {
            get => _grid.RowTemplate.Height;
            set => _grid.RowTemplate.Height = value;
        }

        public int NormalCellHeight
        {
            get => _grid.RowTemplate.Height;
            set => _grid.RowTemplate.Height = value;
        }
    }

    public class iGCell
    {
        private readonly DataGridViewCell _cell;

        internal iGCell(DataGridViewCell cell) => _cell = cell;

        public int RowIndex => _cell.RowIndex;

        public int ColIndex => _cell.ColumnIndex;

        public object Value
        {
            get => _cell.Value;
            set => _cell.Value = value;
        }

        /// <summary>
        /// The value as the grid shows it; empty for no value.
        /// </summary>
        public string Text => Convert.ToString(_cell.Value);
    }

    public class iGCellCollection
    {
        private readonly DataGridView _grid;

        internal iGCellCollection(DataGridView grid) => _grid = grid;

        public iGCell this[int rowIndex, int colIndex] => new iGCell(_grid.Rows[rowIndex].Cells[colIndex]);
    }

    public class iGSelectedCellsCollection : IEnumerable<iGCell>
    {
        private readonly DataGridViewSelectedCellCollection _cells;

        internal iGSelectedCellsCollection(DataGridViewSelectedCellCollection cells) => _cells = cells;

        public int Count => _cells.Count;

        public IEnumerator<iGCell> GetEnumerator()
        {
            foreach (DataGridViewCell cell in _cells)
            {
                yield return new iGCell(cell);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

// Replaces the commercial spreadsheet library: the FarPoint face of a worksheet (SheetView, Cell, rows, columns).
using System.Globalization;
using FarPoint.Win.Spread.Model;
using GrapeCity.Spreadsheet;

namespace FarPoint.Win.Spread.Model
{
    /// <summary>A rectangle of cells, zero-based.</summary>
    public class CellRange
    {
        public CellRange(int row, int column, int rowCount, int columnCount)
        {
            Row = row;
            Column = column;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        public int Row { get; }
        public int Column { get; }
        public int RowCount { get; }
        public int ColumnCount { get; }
        public int Row2 => Row + RowCount - 1;
        public int Column2 => Column + ColumnCount - 1;
    }
}

namespace FarPoint.Win.Spread.CellType
{
    /// <summary>Cell type holding .NET number and date formats.</summary>
    public class GeneralCellType
    {
        public NumberFormatInfo NumberFormat { get; set; }
        public DateTimeFormatInfo DateTimeFormat { get; set; }
    }
}

namespace FarPoint.Excel
{
    public enum ExcelSaveFlags
    {
        NoFlagsSet = 0,
        UseOOXMLFormat = 1,
    }

    public static class ExcelXMLHelpers
    {
        /// <summary>"A1" text of a zero-based cell.</summary>
        public static string GetCellCoords(int row, int column)
        {
            return GrapeCity.CalcEngine.FormulaEngine.UnparseA1Reference(new GrapeCity.CalcEngine.CellReference(row, column));
        }
    }
}

namespace FarPoint.Win.Spread
{
    /// <summary>A cell or a rectangle of cells of a SheetView.</summary>
    public class Cell
    {
        private readonly Worksheet _sheet;

        internal Cell(Worksheet sheet, int row, int column, int row2, int column2)
        {
            _sheet = sheet;
            Row = row;
            Column = column;
            Row2 = row2;
            Column2 = column2;
        }

        private int Row { get; }
        private int Column { get; }
        private int Row2 { get; }
        private int Column2 { get; }

        private IRange Range => _sheet.Range(new Reference(Row, Column, Row2, Column2));

        public object Value
        {
            get => Range.Value;
            set => Range.Value = value;
        }

        public string Text
        {
            get => Range.Text;
            // The string is stored as the cell's value as it stands, so text such as "12" stays a
            // string, whereas Spread's Text setter parses the text through the cell's type and
            // would store a number for a general cell.
            set => Range.Value = value;
        }

        /// <summary>The formula without "=", or null.</summary>
        public string Formula
        {
            get => _sheet.GetFormulaText(Row, Column);
            set => Range.Formula = value;
        }

        public string FormulaArray
        {
            get => Range.FormulaArray?.Substring(1);
            set => Range.FormulaArray = value;
        }

        /// <summary>Number of columns the cell spans (a merge of one row).</summary>
        public int ColumnSpan
        {
            get
            {
                var m = _sheet.MergeAt(Row, Column);
                return m != null && m.Row == Row && m.Column == Column ? m.ColumnCount : 1;
            }
            set => _sheet.AddMerge(new Reference(Row, Column, Row + RowSpan - 1, Column + System.Math.Max(1, value) - 1));
        }

        /// <summary>Number of rows the cell spans (a merge of one column).</summary>
        public int RowSpan
        {
            get
            {
                var m = _sheet.MergeAt(Row, Column);
                return m != null && m.Row == Row && m.Column == Column ? m.RowCount : 1;
            }
            set => _sheet.AddMerge(new Reference(Row, Column, Row + System.Math.Max(1, value) - 1, Column + ColumnSpan - 1));
        }
    }

    public class Cells
    {
        private readonly Worksheet _sheet;

        internal Cells(Worksheet sheet)
        {
            _sheet = sheet;
        }

        public Cell this[int row, int column] => new Cell(_sheet, row, column, row, column);

        public Cell this[int row, int column, int row2, int column2] => new Cell(_sheet, row, column, row2, column2);
    }

    public class Row
    {
        private readonly Worksheet _sheet;
        private readonly int _index;

        internal Row(Worksheet sheet, int index)
        {
            _sheet = sheet;
            _index = index;
        }

        public float Height
        {
            get => _sheet.RowHeight(_index);
            set
            {
                _sheet.RowHeights[_index] = value;
                _sheet.Book.Changed(false);
            }
        }

        public bool Visible
        {
            get => !_sheet.HiddenRows.Contains(_index);
            set
            {
                if (value) _sheet.HiddenRows.Remove(_index); else _sheet.HiddenRows.Add(_index);
                _sheet.Book.Changed(false);
            }
        }
    }

    public class Column
    {
        private readonly Worksheet _sheet;
        private readonly int _index;

        internal Column(Worksheet sheet, int index)
        {
            _sheet = sheet;
            _index = index;
        }

        public float Width
        {
            get => _sheet.ColumnWidth(_index);
            set
            {
                _sheet.ColumnWidths[_index] = value;
                _sheet.Book.Changed(false);
            }
        }

        public bool Visible
        {
            get => !_sheet.HiddenColumns.Contains(_index);
            set
            {
                if (value) _sheet.HiddenColumns.Remove(_index); else _sheet.HiddenColumns.Add(_index);
                _sheet.Book.Changed(false);
            }
        }
    }

    public class Rows
    {
        private readonly Worksheet _sheet;

        internal Rows(Worksheet sheet)
        {
            _sheet = sheet;
        }

        public Row this[int index] => new Row(_sheet, index);
    }

    public class Columns
    {
        private readonly Worksheet _sheet;

        internal Columns(Worksheet sheet)
        {
            _sheet = sheet;
        }

        public Column this[int index] => new Column(_sheet, index);
    }

    /// <summary>The FarPoint face of one worksheet; same cells as AsWorksheet().</summary>
    public class SheetView
    {
        internal readonly Worksheet Sheet;
        private bool _rowHeaderVisible = true;
        private bool _columnHeaderVisible = true;

        internal SheetView(Worksheet sheet)
        {
            Sheet = sheet;
        }

        public IWorksheet AsWorksheet() => Sheet;

        public Cells Cells => new Cells(Sheet);

        public Rows Rows => new Rows(Sheet);

        public Columns Columns => new Columns(Sheet);

        public int RowCount
        {
            get => Sheet.RowCount;
            set => Sheet.RowCount = value;
        }

        public int ColumnCount
        {
            get => Sheet.ColumnCount;
            set => Sheet.ColumnCount = value;
        }

        public bool RowHeaderVisible
        {
            get => _rowHeaderVisible;
            set
            {
                _rowHeaderVisible = value;
                Sheet.Book.Changed(false);
            }
        }

        public bool ColumnHeaderVisible
        {
            get => _columnHeaderVisible;
            set
            {
                _columnHeaderVisible = value;
                Sheet.Book.Changed(false);
            }
        }

        public Cell ActiveCell => Cells[Sheet.ActiveRow, Sheet.ActiveColumn];

        public void SetActiveCell(int row, int column)
        {
            Sheet.ActiveRow = row;
            Sheet.ActiveColumn = column;
            Sheet.Book.Changed(false);
        }

        /// <summary>The index-th selected rectangle; the active cell when nothing is selected.</summary>
        public CellRange GetSelection(int index)
        {
            if (index < Sheet.Selections.Count)
            {
                var s = Sheet.Selections[index];
                return new CellRange(s.Row, s.Column, s.RowCount, s.ColumnCount);
            }
            return index == 0 ? new CellRange(Sheet.ActiveRow, Sheet.ActiveColumn, 1, 1) : null;
        }

        public void ClearSelection()
        {
            Sheet.Selections.Clear();
            Sheet.Book.Changed(false);
        }

        public void AddSelection(int row, int column, int rowCount, int columnCount)
        {
            Sheet.Selections.Add(new Reference(row, column, row + rowCount - 1, column + columnCount - 1));
            if (Sheet.Selections.Count == 1)
            {
                Sheet.ActiveRow = row;
                Sheet.ActiveColumn = column;
            }
            Sheet.Book.Changed(false);
        }

        /// <summary>The formula of a cell without "=", or null.</summary>
        public string GetFormula(int row, int column) => Sheet.GetFormulaText(row, column);

        /// <summary>
        /// The formula of the array formula holding the cell, and its range; null when none (the range is
        /// then the cell itself).
        /// </summary>
        public string GetFormulaArray(int row, int column, out CellRange range)
        {
            var cell = Sheet.Find(row, column);
            if (cell == null || cell.Formula == null || cell.ArrayRange.IsEmpty())
            {
                range = new CellRange(row, column, 1, 1);
                return null;
            }
            var a = cell.ArrayRange;
            range = new CellRange(a.Row, a.Column, a.RowCount, a.ColumnCount);
            return cell.Formula;
        }

        /// <summary>Defines a name local to this sheet referring to formula text.</summary>
        public void AddCustomName(string name, string formula, int baseRow, int baseColumn, bool replace, string comment)
        {
            // Only the name and formula text are kept; baseRow, baseColumn, replace and comment
            // are not read, and an existing name is always overwritten, whereas Spread resolves
            // relative references in the formula against the base cell.
            Sheet.CustomNames[name] = formula;
            Sheet.Book.Changed(true);
        }

        public void RemoveCustomName(string name, bool ignoreMissing)
        {
            if (Sheet.CustomNames.Remove(name))
                Sheet.Book.Changed(true);
        }

        /// <summary>The formula text of a sheet name, or null.</summary>
        public string GetCustomName(string name) => Sheet.CustomNames.TryGetValue(name, out var f) ? f : null;
    }
}

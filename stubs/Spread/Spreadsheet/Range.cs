// Replaces the commercial spreadsheet library: ranges of cells (IRange).
using System;
using System.Globalization;
using System.Text;
using GrapeCity.CalcEngine;

namespace GrapeCity.Spreadsheet
{
    public interface IFont
    {
        bool Bold { get; set; }
    }

    /// <summary>Count of the rows or columns of a range.</summary>
    public sealed class RangeLines
    {
        internal RangeLines(int count)
        {
            Count = count;
        }

        public int Count { get; }
    }

    public interface IRange
    {
        IWorksheet Worksheet { get; }
        int Row { get; }
        int Column { get; }
        int Row2 { get; }
        int Column2 { get; }
        int RowCount { get; }
        int ColumnCount { get; }
        RangeLines Rows { get; }
        RangeLines Columns { get; }
        IRange Cells { get; }

        /// <summary>The cell at (row, column) relative to the range's top-left cell.</summary>
        IRange this[int row, int column] { get; }

        /// <summary>The rectangle (row, column)-(row2, column2) relative to the range's top-left cell.</summary>
        IRange this[int row, int column, int row2, int column2] { get; }

        /// <summary>The index-th cell, counted row by row.</summary>
        IRange this[int index] { get; }

        object Value { get; set; }
        string Text { get; }
        string FormattedValue { get; }
        string Formula { get; set; }
        string FormulaArray { get; set; }
        bool HasFormula { get; }
        bool HasArray { get; }
        IRange Offset(int rows, int columns);
        IRange Resize(int rows, int columns);
        IRange EntireRow { get; }
        void Merge();
        void Merge(bool across, bool a, bool b);
        void ApplyStyle(string styleName);
        void ApplyStyleFormat(ref StyleFormat format);
        IFont Font { get; }
        HorizontalAlignment HorizontalAlignment { get; set; }
        VerticalAlignment VerticalAlignment { get; set; }
        bool Locked { get; set; }
        void BorderAround(BorderLineStyle lineStyle, Color color);
        void Clear(ManipulationOptions options);
        void ClearContents();
        void Select();

        /// <summary>"$A$1" style A1 text; relativeTo and quoteSheetName are ignored; external adds the sheet name.</summary>
        string Address(bool rowAbsolute = true, bool columnAbsolute = true, ReferenceStyle referenceStyle = ReferenceStyle.A1,
            bool external = false, object relativeTo = null, bool quoteSheetName = false);
    }

    internal sealed class Range : IRange, IFont
    {
        private readonly Worksheet _sheet;

        internal Range(Worksheet sheet, int row, int column, int row2, int column2)
        {
            _sheet = sheet;
            Row = Math.Min(row, row2);
            Column = Math.Min(column, column2);
            Row2 = Math.Max(row, row2);
            Column2 = Math.Max(column, column2);
        }

        public IWorksheet Worksheet => _sheet;
        public int Row { get; }
        public int Column { get; }
        public int Row2 { get; }
        public int Column2 { get; }
        public int RowCount => Row2 - Row + 1;
        public int ColumnCount => Column2 - Column + 1;
        public RangeLines Rows => new RangeLines(RowCount);
        public RangeLines Columns => new RangeLines(ColumnCount);
        public IRange Cells => this;

        public IRange this[int row, int column] => new Range(_sheet, Row + row, Column + column, Row + row, Column + column);

        public IRange this[int row, int column, int row2, int column2] => new Range(_sheet, Row + row, Column + column, Row + row2, Column + column2);

        public IRange this[int index] => this[index / ColumnCount, index % ColumnCount];

        private bool IsWholeSheet => Row == 0 && Column == 0 && Row2 >= _sheet.RowCount - 1 && Column2 >= _sheet.ColumnCount - 1;

        private void ForEach(Action<int, int> action)
        {
            for (int r = Row; r <= Row2; r++)
                for (int c = Column; c <= Column2; c++)
                    action(r, c);
        }

        public object Value
        {
            get => _sheet.GetCellValue(Row, Column);
            set => ForEach((r, c) => _sheet.SetCellValue(r, c, value));
        }

        public string Text => _sheet.GetText(Row, Column);

        public string FormattedValue => _sheet.GetText(Row, Column);

        public string Formula
        {
            get
            {
                var f = _sheet.GetFormulaText(Row, Column);
                return f == null ? null : "=" + f;
            }
            set => ForEach((r, c) => _sheet.SetCellFormula(r, c, value, Reference.Empty));
        }

        public string FormulaArray
        {
            get
            {
                var cell = _sheet.Find(Row, Column);
                return cell != null && !cell.ArrayRange.IsEmpty() ? "=" + cell.Formula : null;
            }
            set
            {
                var area = new Reference(Row, Column, Row2, Column2);
                ForEach((r, c) => _sheet.SetCellFormula(r, c, value, area));
            }
        }

        public bool HasFormula => _sheet.Find(Row, Column)?.Formula != null;

        public bool HasArray => _sheet.Find(Row, Column)?.ArrayRange.IsEmpty() == false;

        public IRange Offset(int rows, int columns) => new Range(_sheet, Row + rows, Column + columns, Row2 + rows, Column2 + columns);

        public IRange Resize(int rows, int columns) => new Range(_sheet, Row, Column, Row + rows - 1, Column + columns - 1);

        public IRange EntireRow => new Range(_sheet, Row, 0, Row2, _sheet.ColumnCount - 1);

        public void Merge() => _sheet.AddMerge(new Reference(Row, Column, Row2, Column2));

        /// <summary>
        /// All three flags are ignored, and the whole rectangle becomes one merge. In the
        /// Excel-style model that this interface follows, a true across flag merges each row of the
        /// range separately.
        /// </summary>
        public void Merge(bool across, bool a, bool b) => Merge();

        public void ApplyStyle(string styleName)
        {
            ForEach((r, c) =>
            {
                var cell = _sheet.Get(r, c);
                cell.StyleName = styleName;
                cell.NumberFormat = null;
            });
            _sheet.Book.Changed(false);
        }

        /// <summary>Only the parts the add-in sets are kept (none affect display here).</summary>
        public void ApplyStyleFormat(ref StyleFormat format)
        {
        }

        public IFont Font => this;

        bool IFont.Bold
        {
            get => _sheet.Find(Row, Column)?.Bold ?? false;
            set
            {
                ForEach((r, c) => _sheet.Get(r, c).Bold = value);
                _sheet.Book.Changed(false);
            }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get => _sheet.Find(Row, Column)?.HorizontalAlignment ?? HorizontalAlignment.General;
            set
            {
                ForEach((r, c) => _sheet.Get(r, c).HorizontalAlignment = value);
                _sheet.Book.Changed(false);
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get => _sheet.Find(Row, Column)?.VerticalAlignment ?? VerticalAlignment.Bottom;
            set
            {
                ForEach((r, c) => _sheet.Get(r, c).VerticalAlignment = value);
                _sheet.Book.Changed(false);
            }
        }

        public bool Locked
        {
            get => _sheet.Find(Row, Column)?.Locked ?? _sheet.AllLocked;
            set
            {
                if (IsWholeSheet)
                {
                    _sheet.AllLocked = value;
                    foreach (var cell in _sheet.Data.Values)
                        cell.Locked = null;
                    return;
                }
                ForEach((r, c) => _sheet.Get(r, c).Locked = value);
            }
        }

        /// <summary>Draws a border around each cell of the range (the add-in calls it on single cells).</summary>
        public void BorderAround(BorderLineStyle lineStyle, Color color)
        {
            // Each cell gets its own full border, so a range of several cells also shows the inner
            // lines. The real method borders only the outer edge of the range.
            ForEach((r, c) =>
            {
                var cell = _sheet.Get(r, c);
                cell.Border = lineStyle;
                cell.BorderColor = color.Value;
            });
            _sheet.Book.Changed(false);
        }

        /// <summary>Removes values, formulas and array formulas; the format stays.</summary>
        public void Clear(ManipulationOptions options)
        {
            ForEach((r, c) =>
            {
                if (_sheet.Find(r, c)?.HasContent == true)
                    _sheet.SetCellValue(r, c, null);
            });
        }

        public void ClearContents() => Clear(ManipulationOptions.Contents);

        public void Select()
        {
            _sheet.Selections.Clear();
            _sheet.Selections.Add(new Reference(Row, Column, Row2, Column2));
            _sheet.ActiveRow = Row;
            _sheet.ActiveColumn = Column;
            _sheet.Book.Changed(false);
        }

        public string Address(bool rowAbsolute = true, bool columnAbsolute = true, ReferenceStyle referenceStyle = ReferenceStyle.A1,
            bool external = false, object relativeTo = null, bool quoteSheetName = false)
        {
            var sb = new StringBuilder();
            if (external)
                sb.Append(SheetPrefix(_sheet.Name));
            sb.Append(CellAddress(Row, Column, rowAbsolute, columnAbsolute));
            if (RowCount > 1 || ColumnCount > 1)
                sb.Append(':').Append(CellAddress(Row2, Column2, rowAbsolute, columnAbsolute));
            return sb.ToString();
        }

        internal static string SheetPrefix(string name)
        {
            foreach (var ch in name)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '.')
                    return "'" + name.Replace("'", "''") + "'!";
            }
            return name + "!";
        }

        private static string CellAddress(int row, int column, bool rowAbsolute, bool columnAbsolute)
        {
            return (columnAbsolute ? "$" : "") + FormulaEngine.ColumnName(column) + (rowAbsolute ? "$" : "") + (row + 1).ToString(CultureInfo.InvariantCulture);
        }

        public override string ToString() => Address(false, false, ReferenceStyle.A1, true);
    }
}

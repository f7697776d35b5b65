// Replaces the commercial spreadsheet library: a worksheet and its cell storage.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GrapeCity.CalcEngine;

namespace GrapeCity.Spreadsheet
{
    public interface IWorksheet
    {
        string Name { get; set; }
        int Index { get; }
        IWorkbook Workbook { get; }
        IRange Cells { get; }
        int RowCount { get; set; }
        int ColumnCount { get; set; }
        IRange UsedRange { get; }
        IRange ActiveCell { get; }
        IRange Selection { get; }
        IRange Range(Reference reference);
        IRange Range(int row, int column, int rowCount, int columnCount);

        /// <summary>The spill range of the dynamic array that holds the cell, or Reference.Empty.</summary>
        Reference GetDynamicArrayRange(int row, int column, bool includeAnchor, bool evaluate);
        void Protect(WorksheetLocks locks, string password);
        void Delete();
        void AddPicture(Image image, int row, int column);
    }

    /// <summary>What one cell holds: content, the formula's current result and its format.</summary>
    internal sealed class CellData
    {
        public object Value;
        public string Formula;
        public object Parsed;
        public Reference ArrayRange = Reference.Empty;
        public Reference SpillRange = Reference.Empty;
        public int Generation = -1;
        public bool Evaluating;
        public object ArrayResult;
        public int ArrayGeneration = -1;

        public string StyleName;
        public string NumberFormat;
        public bool Bold;
        public HorizontalAlignment HorizontalAlignment;
        public VerticalAlignment VerticalAlignment = VerticalAlignment.Bottom;
        public BorderLineStyle Border;
        public System.Drawing.Color BorderColor;
        public bool? Locked;

        public bool HasContent => Value != null || Formula != null;
    }

    /// <summary>A picture placed at a cell (saved to xlsx, drawn in PDF).</summary>
    internal sealed class Picture
    {
        public Image Image;
        public int Row;
        public int Column;
    }

    public class Worksheet : IWorksheet, IReferenceSource
    {
        internal const float DefaultRowHeight = 20;
        internal const float DefaultColumnWidth = 64;

        internal readonly Workbook Book;
        internal readonly Dictionary<(int, int), CellData> Data = new Dictionary<(int, int), CellData>();
        internal readonly Dictionary<(int, int), (int, int)> SpillOwner = new Dictionary<(int, int), (int, int)>();
        internal readonly Dictionary<(int, int), object> SpillValues = new Dictionary<(int, int), object>();
        internal readonly List<Reference> Merges = new List<Reference>();
        internal readonly Dictionary<int, float> RowHeights = new Dictionary<int, float>();
        internal readonly Dictionary<int, float> ColumnWidths = new Dictionary<int, float>();
        internal readonly HashSet<int> HiddenRows = new HashSet<int>();
        internal readonly HashSet<int> HiddenColumns = new HashSet<int>();
        internal readonly Dictionary<string, string> CustomNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<Reference> Selections = new List<Reference>();
        internal readonly List<Picture> Pictures = new List<Picture>();
        internal bool AllLocked = true;
        internal bool IsProtected;
        internal string ProtectPassword;
        internal int ActiveRow;
        internal int ActiveColumn;
        private int _rowCount = 200;
        private int _columnCount = 26;
        private FarPoint.Win.Spread.SheetView _view;

        internal Worksheet(Workbook book, string name)
        {
            Book = book;
            Name = name;
        }

        public string Name { get; set; }

        public int Index => Book.Sheets.IndexOf(this);

        public IWorkbook Workbook => Book;

        public int RowCount
        {
            get => _rowCount;
            set
            {
                _rowCount = Math.Max(1, value);
                Book.Changed(false);
            }
        }

        public int ColumnCount
        {
            get => _columnCount;
            set
            {
                _columnCount = Math.Max(1, value);
                Book.Changed(false);
            }
        }

        public IRange Cells => new Range(this, 0, 0, RowCount - 1, ColumnCount - 1);

        /// <summary>The rectangle from the first to the last cell that holds something (A1 for an empty sheet).</summary>
        public IRange UsedRange
        {
            get
            {
                var keys = Data.Where(kv => kv.Value.HasContent).Select(kv => kv.Key).Concat(SpillValues.Keys).ToList();
                if (keys.Count == 0)
                    return new Range(this, 0, 0, 0, 0);
                return new Range(this, keys.Min(k => k.Item1), keys.Min(k => k.Item2), keys.Max(k => k.Item1), keys.Max(k => k.Item2));
            }
        }

        public IRange ActiveCell => new Range(this, ActiveRow, ActiveColumn, ActiveRow, ActiveColumn);

        public IRange Selection
        {
            get
            {
                if (Selections.Count == 0)
                    return ActiveCell;
                var s = Selections[0];
                return new Range(this, s.Row, s.Column, s.Row2, s.Column2);
            }
        }

        public IRange Range(Reference reference) => new Range(this, reference.Row, reference.Column, reference.Row2, reference.Column2);

        public IRange Range(int row, int column, int rowCount, int columnCount) => new Range(this, row, column, row + rowCount - 1, column + columnCount - 1);

        /// <summary>
        /// The locks argument is ignored in this stub, which only records the protected flag and
        /// the password. In Spread the locks choose which actions stay allowed on the protected
        /// sheet.
        /// </summary>
        public void Protect(WorksheetLocks locks, string password)
        {
            IsProtected = true;
            ProtectPassword = password;
        }

        public void Delete()
        {
            Book.RemoveSheet(this);
        }

        public void AddPicture(Image image, int row, int column)
        {
            Pictures.Add(new Picture { Image = image, Row = row, Column = column });
            Book.Changed(false);
        }

        /// <summary>The spill range of the dynamic array that holds the cell, or Reference.Empty.</summary>
        public Reference GetDynamicArrayRange(int row, int column, bool includeAnchor, bool evaluate)
        {
            // includeAnchor and evaluate are ignored in this stub. The anchor's formula is always
            // brought up to date through GetCellValue before its spill range is returned. In
            // Spread these two arguments choose whether the anchor cell is part of the result and
            // whether the formula is calculated first.
            var key = (row, column);
            if (SpillOwner.TryGetValue(key, out var owner))
                key = owner;
            if (Data.TryGetValue(key, out var cell) && cell.Formula != null && cell.ArrayRange.IsEmpty())
            {
                GetCellValue(key.Item1, key.Item2);
                return cell.SpillRange;
            }
            return Reference.Empty;
        }

        internal FarPoint.Win.Spread.SheetView View => _view ?? (_view = new FarPoint.Win.Spread.SheetView(this));

        // ---- cell storage ----

        internal CellData Find(int row, int column) => Data.TryGetValue((row, column), out var cell) ? cell : null;

        internal CellData Get(int row, int column)
        {
            if (!Data.TryGetValue((row, column), out var cell))
            {
                cell = new CellData();
                Data[(row, column)] = cell;
                if (row >= _rowCount) _rowCount = row + 1;
                if (column >= _columnCount) _columnCount = column + 1;
            }
            return cell;
        }

        /// <summary>The current value of a cell; a formula (or the formula spilling into it) is evaluated first when stale.</summary>
        internal object GetCellValue(int row, int column)
        {
            var key = (row, column);
            if (Data.TryGetValue(key, out var cell) && cell.Formula != null)
            {
                Book.Engine.EnsureEvaluated(this, row, column, cell);
                return cell.Value;
            }
            if (SpillOwner.TryGetValue(key, out var owner) && Data.TryGetValue(owner, out var anchor))
            {
                Book.Engine.EnsureEvaluated(this, owner.Item1, owner.Item2, anchor);
                return SpillValues.TryGetValue(key, out var v) ? v : null;
            }
            return cell?.Value;
        }

        internal void SetCellValue(int row, int column, object value)
        {
            var cell = Get(row, column);
            ClearSpill(row, column, cell);
            cell.Formula = null;
            cell.Parsed = null;
            cell.ArrayRange = Reference.Empty;
            cell.Value = CalcValue.Normalize(value);
            Book.Changed(true);
        }

        internal void SetCellFormula(int row, int column, string formula, Reference arrayRange)
        {
            formula = formula?.Trim();
            if (string.IsNullOrEmpty(formula) || formula == "=")
            {
                SetCellValue(row, column, null);
                return;
            }
            var cell = Get(row, column);
            ClearSpill(row, column, cell);
            cell.Formula = formula.StartsWith("=") ? formula.Substring(1) : formula;
            cell.Parsed = null;
            cell.ArrayRange = arrayRange;
            cell.Value = null;
            cell.Generation = -1;
            Book.Changed(true);
        }

        internal void ClearSpill(int row, int column, CellData cell)
        {
            if (cell.SpillRange.IsEmpty())
                return;
            var s = cell.SpillRange;
            for (int r = s.Row; r <= s.Row2; r++)
            {
                for (int c = s.Column; c <= s.Column2; c++)
                {
                    if (SpillOwner.TryGetValue((r, c), out var owner) && owner == (row, column))
                    {
                        SpillOwner.Remove((r, c));
                        SpillValues.Remove((r, c));
                    }
                }
            }
            cell.SpillRange = Reference.Empty;
        }

        /// <summary>The formula text of a cell without "=", or null.</summary>
        internal string GetFormulaText(int row, int column) => Find(row, column)?.Formula;

        internal float RowHeight(int row) => RowHeights.TryGetValue(row, out var h) ? h : DefaultRowHeight;

        internal float ColumnWidth(int column) => ColumnWidths.TryGetValue(column, out var w) ? w : DefaultColumnWidth;

        internal Reference MergeAt(int row, int column)
        {
            foreach (var m in Merges)
            {
                if (m.Contains(row, column))
                    return m;
            }
            return null;
        }

        internal void AddMerge(Reference merge)
        {
            Merges.RemoveAll(m => !(m.Row2 < merge.Row || m.Row > merge.Row2 || m.Column2 < merge.Column || m.Column > merge.Column2));
            if (merge.RowCount > 1 || merge.ColumnCount > 1)
                Merges.Add(merge);
            Book.Changed(false);
        }

        /// <summary>The number format of a cell: through its named style and the style's parents.</summary>
        internal string NumberFormat(int row, int column)
        {
            var cell = Find(row, column);
            if (cell == null && SpillOwner.TryGetValue((row, column), out var owner))
                cell = Find(owner.Item1, owner.Item2);
            return cell?.NumberFormat ?? Book.StyleNumberFormat(cell?.StyleName);
        }

        internal string GetText(int row, int column)
        {
            return CellText.FormatValue(GetCellValue(row, column), NumberFormat(row, column));
        }

        // ---- IReferenceSource ----

        void IReferenceSource.GetValue(IEvaluationContext context, int row, int column, int row2, int column2, IValuesArray target, bool convert)
        {
            for (int r = row; r <= row2; r++)
            {
                for (int c = column; c <= column2; c++)
                    target[r - row, c - column].SetValue(GetCellValue(r, c));
            }
        }

        void IReferenceSource.GetValue(IEvaluationContext context, int row, int column, IValue target)
        {
            target.SetValue(GetCellValue(row, column));
        }

        public override string ToString() => Name;
    }

    internal static class CellText
    {
        /// <summary>A value as a cell shows it through an Excel number format.</summary>
        internal static string FormatValue(object value, string format)
        {
            switch (value)
            {
                case null: return string.Empty;
                case string s: return s;
                case bool b: return b ? "TRUE" : "FALSE";
                case CalcError e: return e.Text;
                case IVisualValue _: return string.Empty;
                case double d:
                    if (IsGeneral(format))
                        return d.ToString("0.##########", System.Globalization.CultureInfo.CurrentCulture);
                    return Format(d, format);
                case DateTime t:
                    if (IsGeneral(format))
                        return t.ToString(System.Globalization.CultureInfo.CurrentCulture);
                    return Format(t, format);
                default:
                    return Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        /// <summary>Whether a number format is General (also when none is set).</summary>
        internal static bool IsGeneral(string format) => string.IsNullOrEmpty(format) || format.Equals("General", StringComparison.OrdinalIgnoreCase);

        private static string Format(object value, string format)
        {
            try
            {
                var nf = new ExcelNumberFormat.NumberFormat(format);
                if (!nf.IsValid)
                    return Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
                if (value is DateTime t && !nf.IsDateTimeFormat)
                    value = t.ToOADate();
                return nf.Format(value, System.Globalization.CultureInfo.CurrentCulture, false);
            }
            catch (Exception)
            {
                return Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
            }
        }
    }
}

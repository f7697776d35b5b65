// Replaces the commercial spreadsheet library: cell and range references and their text forms.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace GrapeCity.CalcEngine
{
    /// <summary>One cell, zero-based.</summary>
    public struct CellReference
    {
        public static readonly CellReference Empty = new CellReference(-1, -1);

        public CellReference(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; }
        public int Column { get; }
    }

    /// <summary>
    /// A rectangle, zero-based and inclusive. Parts marked relative hold offsets that ToAbsolute adds
    /// to a base cell.
    /// </summary>
    public struct RangeReference
    {
        public static readonly RangeReference Empty = new RangeReference(-1, -1, -1, -1);

        public RangeReference(int row, int column, int row2, int column2)
            : this(row, column, row2, column2, false, false, false, false)
        {
        }

        public RangeReference(int row, int column, int row2, int column2, bool rowRelative, bool columnRelative, bool row2Relative, bool column2Relative)
        {
            Row = row;
            Column = column;
            Row2 = row2;
            Column2 = column2;
            RowRelative = rowRelative;
            ColumnRelative = columnRelative;
            Row2Relative = row2Relative;
            Column2Relative = column2Relative;
        }

        public int Row { get; }
        public int Column { get; }
        public int Row2 { get; }
        public int Column2 { get; }
        public bool RowRelative { get; }
        public bool ColumnRelative { get; }
        public bool Row2Relative { get; }
        public bool Column2Relative { get; }

        public bool IsEmpty() => Row < 0 && !RowRelative && Column < 0 && !ColumnRelative;

        public RangeReference ToAbsolute(int baseRow, int baseColumn)
        {
            return new RangeReference(
                RowRelative ? baseRow + Row : Row,
                ColumnRelative ? baseColumn + Column : Column,
                Row2Relative ? baseRow + Row2 : Row2,
                Column2Relative ? baseColumn + Column2 : Column2);
        }
    }

    public static class FormulaEngine
    {
        private static readonly Regex R1C1 = new Regex(
            @"^\s*R(?:\[(?<rr>-?\d+)\]|(?<ra>\d+))?C(?:\[(?<cr>-?\d+)\]|(?<ca>\d+))?" +
            @"(?::R(?:\[(?<rr2>-?\d+)\]|(?<ra2>\d+))?C(?:\[(?<cr2>-?\d+)\]|(?<ca2>\d+))?)?\s*$",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Parses R1C1 text such as "R3C2", "R[1]C[-1]" or "R0C[-1]". A bracketed, omitted or zero
        /// part is relative; a positive number is an absolute one-based row or column.
        /// </summary>
        public static bool TryParseR1C1Reference(string text, ref RangeReference reference)
        {
            var m = R1C1.Match(text ?? string.Empty);
            if (!m.Success)
            {
                return false;
            }

            Part(m, "rr", "ra", out var row, out var rowRel);
            Part(m, "cr", "ca", out var column, out var columnRel);
            var row2 = row;
            var column2 = column;
            var row2Rel = rowRel;
            var column2Rel = columnRel;
            if (text.Contains(":"))
            {
                Part(m, "rr2", "ra2", out row2, out row2Rel);
                Part(m, "cr2", "ca2", out column2, out column2Rel);
            }
            reference = new RangeReference(row, column, row2, column2, rowRel, columnRel, row2Rel, column2Rel);
            return true;
        }

        private static void Part(Match m, string relativeGroup, string absoluteGroup, out int value, out bool relative)
        {
            if (m.Groups[absoluteGroup].Success && int.Parse(m.Groups[absoluteGroup].Value, CultureInfo.InvariantCulture) > 0)
            {
                value = int.Parse(m.Groups[absoluteGroup].Value, CultureInfo.InvariantCulture) - 1;
                relative = false;
                return;
            }
            value = m.Groups[relativeGroup].Success ? int.Parse(m.Groups[relativeGroup].Value, CultureInfo.InvariantCulture) : 0;
            relative = true;
        }

        /// <summary>"A1" text of a zero-based cell.</summary>
        public static string UnparseA1Reference(CellReference cell)
        {
            return ColumnName(cell.Column) + (cell.Row + 1).ToString(CultureInfo.InvariantCulture);
        }

        internal static string ColumnName(int column)
        {
            var sb = new StringBuilder();
            column++;
            while (column > 0)
            {
                var m = (column - 1) % 26;
                sb.Insert(0, (char)('A' + m));
                column = (column - m - 1) / 26;
            }
            return sb.ToString();
        }
    }
}

// Replaces the commercial spreadsheet library: small value types and enums of the worksheet model.
using System;

namespace GrapeCity.Core
{
    public enum KnownColor
    {
        /// <summary>
        /// Only two known colors are defined here, far fewer than in the library's enumeration.
        /// </summary>
        Black,
        Gray,
    }
}

namespace GrapeCity.Spreadsheet
{
    /// <summary>A value that draws itself into its cell (grid, PDF, picture in the Excel export).</summary>
    public interface IVisualValue
    {
        void Draw(System.Drawing.Graphics graphics, System.Drawing.Rectangle cellRect, string sheetName, int row, int column);
    }

    public enum HorizontalAlignment
    {
        General,
        Left,
        Center,
        Right,
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
    }

    public enum ReferenceStyle
    {
        A1,
    }

    public enum BorderLineStyle
    {
        None,
        Hair,
    }

    public enum ManipulationOptions
    {
        Contents,
    }

    [Flags]
    public enum WorkbookLocks
    {
        Structure = 1,
        Windows = 2,
    }

    [Flags]
    public enum WorksheetLocks
    {
        None = 0,
    }

    /// <summary>A color of the worksheet model.</summary>
    public struct Color
    {
        private Color(System.Drawing.Color value)
        {
            Value = value;
        }

        public System.Drawing.Color Value { get; }

        public static Color FromKnownColor(GrapeCity.Core.KnownColor color)
        {
            return new Color(System.Drawing.Color.FromName(color.ToString()));
        }
    }

    public struct Alignment
    {
        public static readonly Alignment Empty = new Alignment();

        public bool ShrinkToFit { get; set; }
    }

    public struct StyleFormat
    {
        public static readonly StyleFormat Empty = new StyleFormat();

        public Alignment Alignment { get; set; }
    }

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

        public static explicit operator GrapeCity.CalcEngine.CellReference(CellReference cell)
        {
            return new GrapeCity.CalcEngine.CellReference(cell.Row, cell.Column);
        }
    }

    /// <summary>A rectangle of cells, zero-based and inclusive.</summary>
    public sealed class Reference
    {
        public static readonly Reference Empty = new Reference(-1, -1, -1, -1);

        public Reference(int row, int column, int row2, int column2)
        {
            Row = row;
            Column = column;
            Row2 = row2;
            Column2 = column2;
        }

        public int Row { get; }
        public int Column { get; }
        public int Row2 { get; }
        public int Column2 { get; }
        public int RowCount => Row2 - Row + 1;
        public int ColumnCount => Column2 - Column + 1;

        public bool IsEmpty() => Row < 0 || Column < 0;

        public bool Contains(int row, int column) => !IsEmpty() && row >= Row && row <= Row2 && column >= Column && column <= Column2;
    }
}

namespace GrapeCity.Spreadsheet.Commands
{
    /// <summary>An undoable action run by the UndoManager.</summary>
    public abstract class Command
    {
        public abstract bool Execute();

        public abstract void Undo();
    }
}

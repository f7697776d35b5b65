using GrapeCity.Spreadsheet;

namespace ReviewSheet.Undo
{
    /// <summary>
    /// One cell's content and alignment, as a CellCommand writes or restores it.
    /// </summary>
    public class CellState
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public object Value { get; set; }
        public string Formula { get; set; }
        public bool HasArray { get; set; }
        public bool HasFormula { get; set; }
        public bool HasSpill { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
    }
}

using System.Collections.Generic;
using System.Linq;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;

namespace ReviewSheet.Undo
{
    /// <summary>
    /// Writes the listed cells' values, formulas and alignment as one undoable command; Undo puts
    /// back what the cells held before.
    /// </summary>
    public class CellCommand : Command
    {
        private readonly IWorksheet _worksheet;
        private readonly List<CellState> _cells;
        private readonly IRange _selectionAfter;
        private List<CellState> _previous;

        public CellCommand(IWorksheet worksheet, IEnumerable<CellState> cells, IRange selectionAfter)
        {
            _worksheet = worksheet;
            _cells = cells.ToList();
            _selectionAfter = selectionAfter;
        }

        public override bool Execute()
        {
            // Read before writing, so a redo after an undo keeps the same previous state.
            _previous = _cells.Select(c => Read(c.Row, c.Column)).ToList();
            foreach (var cell in _cells)
            {
                Write(cell);
            }
            _selectionAfter?.Select();
            return true;
        }

        public override void Undo()
        {
            // In reverse, so a cell listed twice ends with its first previous state.
            for (var i = _previous.Count - 1; i >= 0; i--)
            {
                Write(_previous[i]);
            }
        }

        private CellState Read(int row, int column)
        {
            var cell = _worksheet.Cells[row, column];
            var formula = cell.Formula;
            var hasFormula = !string.IsNullOrEmpty(formula);
            return new CellState
            {
                Row = row,
                Column = column,
                Value = hasFormula ? null : cell.Value,
                Formula = hasFormula ? formula : null,
                HasFormula = hasFormula,
                HorizontalAlignment = cell.HorizontalAlignment,
                VerticalAlignment = cell.VerticalAlignment
            };
        }

        private void Write(CellState state)
        {
            var cell = _worksheet.Cells[state.Row, state.Column];
            if (state.HasFormula)
            {
                cell.Formula = state.Formula;
            }
            else
            {
                cell.Value = state.Value;
            }
            cell.HorizontalAlignment = state.HorizontalAlignment;
            cell.VerticalAlignment = state.VerticalAlignment;
        }
    }
}

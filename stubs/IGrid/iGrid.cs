// Replaces the iGrid control (TenTec.Windows.iGridLib): the grid itself, handed on to WinForms' DataGridView.
using System.Drawing;
using System.Windows.Forms;

namespace TenTec.Windows.iGridLib
{
    public enum iGSelectionMode
    {
        MultiExtended
    }

    public enum iGActions
    {
        SelectAllCells
    }

    /// <summary>
    /// A DataGridView with the iGrid members CalibrationTableForm calls; Rows, SelectedCells and
    /// SelectionMode hide the DataGridView ones.
    /// </summary>
    public class iGrid : DataGridView
    {
        private iGSelectionMode _selectionMode;

        public iGrid()
        {
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            RowHeadersVisible = false;
            // The form copies the selection itself; the grid's own copy would replace that text.
            ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
            Cols = new iGColCollection(this);
            Rows = new iGRowCollection(this);
            Cells = new iGCellCollection(this);
            DefaultRow = new iGRowPattern(this);
        }

        public iGColCollection Cols { get; }

        public new iGRowCollection Rows { get; }

        public iGCellCollection Cells { get; }

        public iGRowPattern DefaultRow { get; }

        public new iGSelectedCellsCollection SelectedCells => new iGSelectedCellsCollection(base.SelectedCells);

        /// <summary>
        /// True selects whole rows, false single cells.
        /// </summary>
        public bool RowMode
        {
            get => base.SelectionMode == DataGridViewSelectionMode.FullRowSelect;
            set => base.SelectionMode = value ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.CellSelect;
        }

        public new iGSelectionMode SelectionMode
        {
            get => _selectionMode;
            set
            {
                _selectionMode = value;
                MultiSelect = value == iGSelectionMode.MultiExtended;
            }
        }

        /// <summary>
        /// False draws selected cells in the normal colours.
        /// </summary>
        public bool HighlightSelCells
        {
            get => DefaultCellStyle.SelectionBackColor == SystemColors.Highlight;
            set
            {
                DefaultCellStyle.SelectionBackColor = value ? SystemColors.Highlight : SystemColors.Window;
                DefaultCellStyle.SelectionForeColor = value ? SystemColors.HighlightText : SystemColors.WindowText;
            }
        }

        public void BeginUpdate() => SuspendLayout();

        public void EndUpdate() => ResumeLayout();

        public void PerformAction(iGActions action)
        {
            if (action == iGActions.SelectAllCells)
            {
                SelectAll();
            }
        }
    }
}

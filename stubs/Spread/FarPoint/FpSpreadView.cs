// Replaces the commercial spreadsheet library: the grid view of the FpSpread control (DataGridView, formula bar, sheet selector).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using Color = System.Drawing.Color;

namespace FarPoint.Win.Spread
{
    public partial class FpSpread
    {
        private DataGridView _grid;
        private ComboBox _sheetSelector;
        private Label _addressLabel;
        private TextBox _formulaBar;
        private bool _refreshPending;
        private bool _calculatePending;
        private bool _syncing;
        private bool _viewReady;
        private Font _boldFont;
        private readonly Dictionary<(string, int, int), (int, Size, Bitmap)> _pictures = new Dictionary<(string, int, int), (int, Size, Bitmap)>();

        private Worksheet ActiveWorksheet => (Worksheet)Book.ActiveSheet;

        private void InitializeView()
        {
            // The grid is read-only in this stub, so a user can change a cell only through the
            // formula bar, unlike Spread's control, which lets the user edit cells in place.
            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                VirtualMode = true,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = true,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                MultiSelect = true,
                RowHeadersWidth = 50,
                BackgroundColor = SystemColors.Window,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
                RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing,
            };
            _grid.CellValueNeeded += (s, e) => e.Value = e.RowIndex >= 0 && e.ColumnIndex >= 0 ? ActiveWorksheet?.GetText(e.RowIndex, e.ColumnIndex) : null;
            _grid.CellPainting += OnCellPainting;
            _grid.SelectionChanged += (s, e) => SelectionFromGrid();
            _grid.CellClick += (s, e) =>
            {
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
                    OnCellClick(new CellClickEventArgs(e.RowIndex, e.ColumnIndex));
            };
            _grid.ColumnWidthChanged += (s, e) =>
            {
                if (!_syncing)
                    ActiveWorksheet.ColumnWidths[e.Column.Index] = e.Column.Width;
            };
            _grid.RowHeightChanged += (s, e) =>
            {
                if (!_syncing)
                    ActiveWorksheet.RowHeights[e.Row.Index] = e.Row.Height;
            };

            // Sheets are chosen from a drop-down list above the grid in this stub, unlike Spread's
            // control, which shows a row of sheet tabs.
            _sheetSelector = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Left, Width = 140 };
            _sheetSelector.SelectedIndexChanged += (s, e) =>
            {
                if (!_syncing && _sheetSelector.SelectedIndex >= 0)
                    Book.ActiveIndex = _sheetSelector.SelectedIndex;
            };
            _addressLabel = new Label { Dock = DockStyle.Left, Width = 70, TextAlign = ContentAlignment.MiddleCenter };
            _formulaBar = new TextBox { Dock = DockStyle.Fill };
            _formulaBar.KeyDown += OnFormulaBarKeyDown;

            var bar = new Panel { Dock = DockStyle.Top, Height = _formulaBar.PreferredHeight + 2 };
            bar.Controls.Add(_formulaBar);
            bar.Controls.Add(_addressLabel);
            bar.Controls.Add(_sheetSelector);

            Controls.Add(_grid);
            Controls.Add(bar);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            _refreshPending = true;
            BeginInvoke(new Action(RefreshView));
        }

        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);
            DropPictures();
            _grid?.Invalidate();
        }

        /// <summary>Visual cells draw again from their values.</summary>
        private void DropPictures()
        {
            foreach (var picture in _pictures.Values)
                picture.Item3.Dispose();
            _pictures.Clear();
        }

        /// <summary>After changes of the workbook: one deferred recalculation and repaint.</summary>
        private void OnBookChanged(bool content)
        {
            if (_syncing)
                return;
            if (content)
                _calculatePending = true;
            if (_refreshPending || !IsHandleCreated || IsDisposed)
                return;
            _refreshPending = true;
            BeginInvoke(new Action(RefreshView));
        }

        /// <summary>Brings sheet list, grid size, row heights, column widths, visibility and selection in line with the active sheet.</summary>
        private void RefreshView()
        {
            _refreshPending = false;
            if (_grid == null || IsDisposed)
                return;
            _syncing = true;
            try
            {
                if (_calculatePending)
                {
                    _calculatePending = false;
                    Book.Calculate();
                }
                var sheet = ActiveWorksheet;
                var names = Book.Sheets.Select(s => s.Name).ToList();
                if (!_sheetSelector.Items.Cast<string>().SequenceEqual(names))
                {
                    _sheetSelector.Items.Clear();
                    _sheetSelector.Items.AddRange(names.Cast<object>().ToArray());
                }
                _sheetSelector.SelectedIndex = Book.ActiveIndex;
                if (sheet == null)
                    return;

                _grid.CurrentCell = null;
                if (_grid.ColumnCount != sheet.ColumnCount)
                {
                    _grid.Columns.Clear();
                    var columns = new DataGridViewColumn[sheet.ColumnCount];
                    for (int c = 0; c < columns.Length; c++)
                    {
                        columns[c] = new DataGridViewTextBoxColumn
                        {
                            HeaderText = FormulaEngine.ColumnName(c),
                            SortMode = DataGridViewColumnSortMode.NotSortable,
                            FillWeight = 1,
                        };
                    }
                    _grid.Columns.AddRange(columns);
                }
                if (_grid.RowCount != sheet.RowCount)
                    _grid.RowCount = sheet.RowCount;
                for (int c = 0; c < sheet.ColumnCount; c++)
                {
                    var column = _grid.Columns[c];
                    column.Width = Math.Max(2, (int)sheet.ColumnWidth(c));
                    column.Visible = !sheet.HiddenColumns.Contains(c);
                }
                for (int r = 0; r < sheet.RowCount; r++)
                {
                    var height = Math.Max(2, (int)sheet.RowHeight(r));
                    var hidden = sheet.HiddenRows.Contains(r);
                    var row = _grid.Rows.SharedRow(r);
                    if (row.Height != height || row.Visible == hidden)
                    {
                        row = _grid.Rows[r];
                        row.Height = height;
                        row.Visible = !hidden;
                    }
                }
                _grid.RowHeadersVisible = sheet.View.RowHeaderVisible;
                _grid.ColumnHeadersVisible = sheet.View.ColumnHeaderVisible;

                SelectionToGrid(sheet);
                DropPictures();
            }
            finally
            {
                _syncing = false;
            }
            _viewReady = true;
            UpdateFormulaBar();
            _grid.Invalidate();
        }

        private void SelectionToGrid(Worksheet sheet)
        {
            _grid.ClearSelection();
            if (sheet.ActiveRow < _grid.RowCount && sheet.ActiveColumn < _grid.ColumnCount
                && _grid.Rows[sheet.ActiveRow].Visible && _grid.Columns[sheet.ActiveColumn].Visible)
            {
                _grid.CurrentCell = _grid[sheet.ActiveColumn, sheet.ActiveRow];
            }
            foreach (var s in sheet.Selections)
            {
                for (int r = s.Row; r <= Math.Min(s.Row2, _grid.RowCount - 1); r++)
                    for (int c = s.Column; c <= Math.Min(s.Column2, _grid.ColumnCount - 1); c++)
                        _grid[c, r].Selected = true;
            }
        }

        private void SelectionFromGrid()
        {
            if (_syncing || !_viewReady)
                return;
            var sheet = ActiveWorksheet;
            if (sheet == null)
                return;
            if (_grid.CurrentCell != null)
            {
                sheet.ActiveRow = _grid.CurrentCell.RowIndex;
                sheet.ActiveColumn = _grid.CurrentCell.ColumnIndex;
            }
            sheet.Selections.Clear();
            var cells = _grid.SelectedCells.Cast<DataGridViewCell>().ToList();
            if (cells.Count > 0)
            {
                sheet.Selections.Add(new Reference(cells.Min(c => c.RowIndex), cells.Min(c => c.ColumnIndex),
                    cells.Max(c => c.RowIndex), cells.Max(c => c.ColumnIndex)));
            }
            UpdateFormulaBar();
        }

        private void UpdateFormulaBar()
        {
            var sheet = ActiveWorksheet;
            if (sheet == null)
                return;
            _addressLabel.Text = FormulaEngine.UnparseA1Reference(new GrapeCity.CalcEngine.CellReference(sheet.ActiveRow, sheet.ActiveColumn));
            var cell = sheet.Find(sheet.ActiveRow, sheet.ActiveColumn);
            if (cell?.Formula != null)
                _formulaBar.Text = (cell.ArrayRange.IsEmpty() ? "=" : "{=") + cell.Formula + (cell.ArrayRange.IsEmpty() ? "" : "}");
            else
                _formulaBar.Text = cell?.Value is double d ? d.ToString(CultureInfo.CurrentCulture) : Convert.ToString(cell?.Value, CultureInfo.CurrentCulture);
        }

        /// <summary>Enter writes the text into the active cell: "=..." as a formula, else a number, TRUE/FALSE or text.</summary>
        private void OnFormulaBarKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                UpdateFormulaBar();
                e.SuppressKeyPress = true;
                return;
            }
            if (e.KeyCode != Keys.Enter)
                return;
            e.SuppressKeyPress = true;
            var sheet = ActiveWorksheet;
            var text = _formulaBar.Text;
            if (text.StartsWith("="))
                sheet.SetCellFormula(sheet.ActiveRow, sheet.ActiveColumn, text, Reference.Empty);
            else if (text.Length == 0)
                sheet.SetCellValue(sheet.ActiveRow, sheet.ActiveColumn, null);
            else if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var number))
                sheet.SetCellValue(sheet.ActiveRow, sheet.ActiveColumn, number);
            else if (bool.TryParse(text, out var logical))
                sheet.SetCellValue(sheet.ActiveRow, sheet.ActiveColumn, logical);
            else
                sheet.SetCellValue(sheet.ActiveRow, sheet.ActiveColumn, text);
        }

        // ---- painting ----

        private void OnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            var sheet = ActiveWorksheet;
            if (sheet == null || e.RowIndex < 0 && e.ColumnIndex < 0)
                return;
            if (e.ColumnIndex < 0)
            {
                e.PaintBackground(e.ClipBounds, false);
                TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(CultureInfo.InvariantCulture), _grid.Font, e.CellBounds,
                    SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                e.Handled = true;
                return;
            }
            if (e.RowIndex < 0)
                return;

            int row = e.RowIndex, column = e.ColumnIndex;
            var merge = sheet.MergeAt(row, column);
            var rect = e.CellBounds;
            if (merge != null)
            {
                rect = MergedBounds(sheet, merge, row, column, e.CellBounds);
                row = merge.Row;
                column = merge.Column;
            }
            var g = e.Graphics;
            var state = g.Save();
            g.SetClip(e.CellBounds);
            g.FillRectangle(Brushes.White, e.CellBounds);

            var value = sheet.GetCellValue(row, column);
            if (value is IVisualValue visual)
                DrawVisual(g, sheet, visual, row, column, rect);
            else
                DrawText(g, sheet, value, row, column, rect);

            using (var gridPen = new Pen(Color.FromArgb(218, 220, 224)))
            {
                if (merge == null || e.ColumnIndex == merge.Column2)
                    g.DrawLine(gridPen, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
                if (merge == null || e.RowIndex == merge.Row2)
                    g.DrawLine(gridPen, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
            }
            var cell = sheet.Find(row, column);
            if (cell != null && cell.Border != BorderLineStyle.None)
            {
                using (var pen = new Pen(cell.BorderColor.IsEmpty ? Color.Black : cell.BorderColor))
                    g.DrawRectangle(pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
            }
            if ((e.State & DataGridViewElementStates.Selected) != 0)
            {
                using (var brush = new SolidBrush(Color.FromArgb(60, SystemColors.Highlight)))
                    g.FillRectangle(brush, e.CellBounds);
            }
            if (_grid.CurrentCell != null && _grid.CurrentCell.RowIndex == e.RowIndex && _grid.CurrentCell.ColumnIndex == e.ColumnIndex)
            {
                using (var pen = new Pen(SystemColors.Highlight, 2))
                    g.DrawRectangle(pen, e.CellBounds.X + 1, e.CellBounds.Y + 1, e.CellBounds.Width - 3, e.CellBounds.Height - 3);
            }
            g.Restore(state);
            e.Handled = true;
        }

        /// <summary>The screen rectangle of a merge, found from the bounds of one of its cells.</summary>
        private Rectangle MergedBounds(Worksheet sheet, Reference merge, int row, int column, Rectangle cellBounds)
        {
            int Width(int c) => sheet.HiddenColumns.Contains(c) ? 0 : _grid.Columns[c].Width;
            int Height(int r) => sheet.HiddenRows.Contains(r) ? 0 : _grid.Rows.SharedRow(r).Height;
            int x = cellBounds.X, y = cellBounds.Y, w = 0, h = 0;
            for (int c = merge.Column; c < column; c++) x -= Width(c);
            for (int r = merge.Row; r < row; r++) y -= Height(r);
            for (int c = merge.Column; c <= Math.Min(merge.Column2, _grid.ColumnCount - 1); c++) w += Width(c);
            for (int r = merge.Row; r <= Math.Min(merge.Row2, _grid.RowCount - 1); r++) h += Height(r);
            return new Rectangle(x, y, w, h);
        }

        private void DrawText(Graphics g, Worksheet sheet, object value, int row, int column, Rectangle rect)
        {
            var format = sheet.NumberFormat(row, column);
            var text = CellText.FormatValue(value, format);
            if (text.Length == 0)
                return;
            var cell = sheet.Find(row, column);
            var font = _grid.Font;
            if (cell != null && cell.Bold)
                font = _boldFont ?? (_boldFont = new Font(_grid.Font, FontStyle.Bold));
            var flags = TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine;
            flags |= CellAlignment(cell, value);
            var vertical = cell?.VerticalAlignment ?? GrapeCity.Spreadsheet.VerticalAlignment.Bottom;
            flags |= vertical == GrapeCity.Spreadsheet.VerticalAlignment.Top ? TextFormatFlags.Top
                : vertical == GrapeCity.Spreadsheet.VerticalAlignment.Center ? TextFormatFlags.VerticalCenter : TextFormatFlags.Bottom;
            var inner = new Rectangle(rect.X + 2, rect.Y + 1, rect.Width - 4, rect.Height - 3);
            if (value is double || value is DateTime)
                text = FitNumber(g, value, format, text, font, rect.Width, flags);
            var color = value is CalcError ? Color.DarkRed : Color.Black;
            TextRenderer.DrawText(g, text, font, inner, color, flags);
        }

        /// <summary>A number as wide as its cell allows (measured with its padding): in General rounded to the digits that fit, else "#" filling the cell.</summary>
        private static string FitNumber(Graphics g, object value, string format, string text, Font font, int width, TextFormatFlags flags)
        {
            bool Fits(string s) => TextRenderer.MeasureText(g, s, font, new Size(int.MaxValue, int.MaxValue), flags).Width <= width;
            if (Fits(text))
                return text;
            if (value is double d && CellText.IsGeneral(format))
            {
                foreach (var pattern in new[] { "0.", "0.E+00" })
                {
                    for (int decimals = 9; decimals >= 0; decimals--)
                    {
                        var rounded = d.ToString(pattern.Insert(2, new string('#', decimals)), CultureInfo.CurrentCulture);
                        if (Fits(rounded) && (d == 0 || rounded.TrimStart('-') != "0"))
                            return rounded;
                    }
                }
            }
            var hashes = "#";
            while (Fits(hashes + "#"))
                hashes += "#";
            return hashes;
        }

        internal static TextFormatFlags CellAlignment(CellData cell, object value)
        {
            switch (cell?.HorizontalAlignment ?? GrapeCity.Spreadsheet.HorizontalAlignment.General)
            {
                case GrapeCity.Spreadsheet.HorizontalAlignment.Left: return TextFormatFlags.Left;
                case GrapeCity.Spreadsheet.HorizontalAlignment.Center: return TextFormatFlags.HorizontalCenter;
                case GrapeCity.Spreadsheet.HorizontalAlignment.Right: return TextFormatFlags.Right;
                default:
                    return value is double || value is DateTime ? TextFormatFlags.Right
                        : value is bool || value is CalcError ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left;
            }
        }

        /// <summary>Draws a visual value once into a bitmap of its (merged) cell and reuses it until the workbook changes.</summary>
        private void DrawVisual(Graphics g, Worksheet sheet, IVisualValue visual, int row, int column, Rectangle rect)
        {
            if (rect.Width <= 2 || rect.Height <= 2)
                return;
            var key = (sheet.Name, row, column);
            if (!_pictures.TryGetValue(key, out var picture) || picture.Item1 != Book.Generation || picture.Item2 != rect.Size)
            {
                picture.Item3?.Dispose();
                picture = (Book.Generation, rect.Size, RenderVisual(visual, sheet.Name, row, column, rect.Size));
                _pictures[key] = picture;
            }
            g.DrawImageUnscaled(picture.Item3, rect.Location);
        }

        internal static Bitmap RenderVisual(IVisualValue visual, string sheetName, int row, int column, Size size)
        {
            var bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                try
                {
                    visual.Draw(g, new Rectangle(Point.Empty, size), sheetName, row, column);
                }
                catch (Exception ex)
                {
                    TextRenderer.DrawText(g, ex.Message, SystemFonts.DefaultFont, new Rectangle(Point.Empty, size), Color.DarkRed,
                        TextFormatFlags.WordBreak);
                }
            }
            return bitmap;
        }
    }
}

/*
 * Puts on the clipboard the method's compound names that do not already appear in the selected
 * cells, one name per line, and reports how many there are. When every name is already present, it
 * only shows a message and leaves the clipboard alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GrapeCity.Spreadsheet;
using ReviewSheet.Functions;
using Clipboard = System.Windows.Forms.Clipboard;

namespace ReviewSheet.RibbonCommands.Utilities
{
    internal class AddCompoundNamesToClipboard : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                var spread = reviewSheetControl.Spread;
                var methodCompoundNames = FunctionContext.GetMethodCompoundNames();
                var selectedTexts = new HashSet<string>();
                var actualSelection = spread.AsWorkbook().ActiveSheet.Selection;

                // Indexes are relative to the selection, so row 0, column 0 is its top-left cell.
                // Empty cells are skipped.
                for (var row = 0; row < actualSelection.RowCount; row++)
                {
                    for (var column = 0; column < actualSelection.ColumnCount; column++)
                    {
                        var cellText = actualSelection[row, column].Text;
                        if (!string.IsNullOrEmpty(cellText))
                        {
                            selectedTexts.Add(cellText);
                        }
                    }
                }

                // Except compares whole texts exactly and case-sensitively, and drops duplicates.
                // Names A, B and C against a selection holding A and x leave B and C, which is
                // reported as 2.
                var newCompoundNames = methodCompoundNames.Except(selectedTexts).ToList();
                if (!newCompoundNames.Any())
                {
                    MessageBox.Show(@"No new compounds", AddIn.ProductName, MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                MessageBox.Show($@"New compounds on the clipboard: {newCompoundNames.Count}", AddIn.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Names are joined with the platform's newline, so each one lands on its own line
                // when pasted.
                Clipboard.SetText(string.Join(Environment.NewLine, newCompoundNames));
            }
        }
    }
}

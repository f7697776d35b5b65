/*
 * Builds a fixed-size modal WinForms dialog with a prompt, a NumericUpDown and OK and Cancel
 * buttons. ShowDialog returns the dialog's result and passes the number back through the ref
 * parameter.
 */
using System.Windows.Forms;

namespace ReviewSheet.Utilities
{
    /// <summary>
    /// A small modal dialog asking for a whole number within bounds.
    /// </summary>
    public static class QueryInt
    {
        /// <summary>
        /// On OK the entered number is written back to value; otherwise value stays as it was.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, string title, string prompt, ref int value, int min, int max)
        {
            // The using disposes the form and its controls, since a form shown with ShowDialog is
            // not disposed when it closes.
            using (var form = new Form())
            {
                var label = new Label { Text = prompt, AutoSize = true, Left = 12, Top = 14 };
                // The starting value is clamped because NumericUpDown rejects a Value outside
                // Minimum and Maximum; for example min 1, max 100 and value 0 show 1.
                var number = new NumericUpDown { Minimum = min, Maximum = max, Value = System.Math.Max(min, System.Math.Min(max, value)), Left = 12, Top = 38, Width = 200 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 56, Top = 72 };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 137, Top = 72 };

                form.Text = title;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new System.Drawing.Size(224, 108);
                form.Controls.AddRange(new Control[] { label, number, ok, cancel });
                // Enter presses OK and Escape presses Cancel; each button's DialogResult closes
                // the form with that result.
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                var result = form.ShowDialog(owner);
                if (result == DialogResult.OK)
                {
                    // NumericUpDown holds a decimal with no decimal places here, so the cast keeps
                    // a whole number between min and max.
                    value = (int)number.Value;
                }
                return result;
            }
        }
    }
}

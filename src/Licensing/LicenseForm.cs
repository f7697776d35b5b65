/*
 * Builds a modal, read-only report of the licence state. The report first lists the distinct
 * instrument serial numbers found for the open batch's data files. Next comes either the identity
 * licence found for the current user and machine, or one line for each serial number that has an
 * active licence row for this product. Errors reading the licence table turn into a message line
 * instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls;
using LicenseServer;
using ReviewSheet.MassHunter;

namespace ReviewSheet.Licensing
{
    /// <summary>
    /// Shows the licence state: the instrument serial numbers of the open batch's data files and
    /// the licence rows that cover them or this user and machine.
    /// </summary>
    public class LicenseForm : Form
    {
        public LicenseForm()
        {
            Text = AddIn.ProductName + " licence";
            StartPosition = FormStartPosition.CenterScreen;
            Size = new System.Drawing.Size(560, 400);

            // The serial numbers are found first, because DescribeLicence matches licence rows
            // against them.
            List<string> serialNumbers = FindSerialNumbers();
            List<string> lines = new List<string>();
            lines.Add("Instrument serial numbers of the batch's data files:");
            // An empty list is shown as "(none)" so that the section is never blank.
            lines.AddRange(serialNumbers.Count == 0 ? new[] { "(none)" } : serialNumbers);
            lines.Add("");
            lines.AddRange(DescribeLicence(serialNumbers));

            TextBox text = new TextBox();
            text.Multiline = true;
            text.ReadOnly = true;
            text.ScrollBars = ScrollBars.Vertical;
            text.Dock = DockStyle.Fill;
            // The Close button takes the focus, so the text is not shown selected.
            text.TabStop = false;
            text.Lines = lines.ToArray();

            Button close = new Button();
            close.Text = "Close";
            close.Dock = DockStyle.Bottom;
            // Setting Close as both the accept and the cancel button means Enter or Escape also
            // closes the dialog with OK.
            close.DialogResult = DialogResult.OK;
            AcceptButton = close;
            CancelButton = close;

            Controls.Add(text);
            Controls.Add(close);
        }

        public static void ShowLicenseForm()
        {
            // The form is disposed once the modal dialog returns.
            using (LicenseForm form = new LicenseForm())
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// The plausible serial numbers of the data files in the batch file's folder, each once.
        /// </summary>
        private static List<string> FindSerialNumbers()
        {
            List<string> serialNumbers = new List<string>();
            UIState uiState = AddIn.UiState;
            // With no UI state, command context or batch data set, the list stays empty.
            BatchDataSet bds = uiState?._AppCommandContext?.BatchDataSet;
            if (bds == null)
            {
                return serialNumbers;
            }

            // Data file names are resolved against the folder of the current batch file.
            string batchFolder = Path.GetDirectoryName(bds.GetFullBatchFilePath(uiState.CurrentBatchId));
            foreach (QuantitationDataSet.BatchRow row in bds.Batch)
            {
                // Batch rows without a data file name are skipped.
                if (string.IsNullOrEmpty(row.DataFileName))
                {
                    continue;
                }

                string serialNumber = SerialNumberFinder.FindSerialNumber(batchFolder, row.DataFileName);
                // Values are trimmed before the duplicate check, so "X1 " and "X1" count once; the
                // check is case-sensitive.
                if (SerialNumberFilter.IsPlausible(serialNumber) && !serialNumbers.Contains(serialNumber.Trim()))
                {
                    serialNumbers.Add(serialNumber.Trim());
                }
            }
            return serialNumbers;
        }

        /// <summary>
        /// An identity licence covers every serial number; otherwise each serial number shows the
        /// active row of this product with its value and the latest expiry.
        /// </summary>
        private static IEnumerable<string> DescribeLicence(List<string> serialNumbers)
        {
            DataTable license;
            try
            {
                // Any failure while reading becomes a single line with its message.
                license = LicenseServerConnection.ReadLicenseTable();
            }
            catch (Exception ex)
            {
                return new[] { "No licence was found: " + ex.Message };
            }

            DateTime now = DateTime.Now;
            // Product names are compared ignoring case.
            Func<string, bool> productMatches = product => string.Equals(product, AddIn.ProductName, StringComparison.OrdinalIgnoreCase);
            // An identity licence for the current user and machine takes precedence, and its own
            // lines replace the serial-number list.
            IdentityLicense identity = IdentityLicensing.Find(license, productMatches, now, LicenseIdentity.Current());
            if (identity != null)
            {
                return identity.DescriptionLines();
            }

            // Keeps rows that are not deleted, have a serial number and an expiry later than now,
            // and match the product after trimming. Sorting by latest expiry first means that, of
            // two rows for one serial number, the later-expiring one is shown.
            List<DataRow> active = license.Rows.Cast<DataRow>()
                .Where(r => r.RowState != DataRowState.Deleted && !r.IsNull("SerialNumber") && !r.IsNull("ExpireDate")
                    && (DateTime)r["ExpireDate"] > now && productMatches(Convert.ToString(r["Product"]).Trim()))
                .OrderByDescending(r => (DateTime)r["ExpireDate"])
                .ToList();
            List<string> lines = new List<string>();
            foreach (string serialNumber in serialNumbers)
            {
                // Serial numbers are compared trimmed and ignoring case; a serial number without
                // an active row adds no line.
                DataRow row = active.FirstOrDefault(r => string.Equals(Convert.ToString(r["SerialNumber"]).Trim(), serialNumber, StringComparison.OrdinalIgnoreCase));
                if (row != null)
                {
                    lines.Add(string.Format("{0}: {1}, valid until {2:yyyy-MM-dd}", serialNumber, row["Company"], row["ExpireDate"]));
                }
            }
            if (lines.Count == 0)
            {
                // Also reached when no serial numbers were found at all.
                lines.Add("No licence was found.");
            }
            return lines;
        }
    }
}

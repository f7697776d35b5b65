/*
 * Holds one export, import or report definition and turns it into a '|'-separated escaped string
 * kept as the text of a workbook name, and back again. Edit loads the kept definition or makes a
 * default one, shows a dialog whose rows depend on import, report or export, and stores the result
 * on OK. CreateExporter then picks the exporter class for the file kind. DefineExport,
 * DefineImport and DefineReport each call Edit with their own workbook name, so the three
 * definitions live side by side in one workbook.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ReviewSheet.Reporting;

namespace ReviewSheet
{
    /// <summary>
    /// Picks the exporter class in CreateExporter; the names are written into the kept text and
    /// read back by Enum.Parse.
    /// </summary>
    public enum DefinitionFileKind { Tsv, Excel, Pdf }

    /// <summary>
    /// Offered only in the report dialog, in the row where an export shows the file name.
    /// </summary>
    public enum DefinitionItems { Batch, AllSamples, AllCompounds }

    /// <summary>
    /// A defined export, import or report, kept in a workbook name so it travels with the
    /// template. Name: the export's file name, the import's file path. SheetNames: the sheets
    /// written, or the one sheet an import fills.
    /// </summary>
    public class ReportDefinition
    {
        /// <summary>
        /// Empty-string defaults give Serialize text for every field of a new definition.
        /// </summary>
        public string Name = "", AdditionalFolder = "", Command = "";
        public string[] SheetNames = new string[0];
        public DefinitionFileKind Kind = DefinitionFileKind.Pdf;
        public DefinitionItems Items = DefinitionItems.Batch;

        /// <summary>
        /// Escaped fields joined by '|': no quote, no line break in the name's text.
        /// </summary>
        public string Serialize()
        {
            // Each sheet name is escaped before the join and the whole field again, so commas or
            // bars in names survive. Example: sheet A,B becomes A%2CB, then A%252CB; Parse
            // unescapes once, splits on commas (none left) and unescapes A%2CB back to A,B.
            return string.Join("|", new[] { Name, string.Join(",", SheetNames.Select(Uri.EscapeDataString)), $"{Kind}", AdditionalFolder, Command, $"{Items}" }
                .Select(Uri.EscapeDataString));
        }

        public static ReportDefinition Parse(string text)
        {
            // Expects the six fields in Serialize's order; the enum fields are matched by name.
            var fields = text.Split('|').Select(Uri.UnescapeDataString).ToArray();
            // RemoveEmptyEntries turns the empty field of a definition with no sheets into no
            // names instead of one empty name.
            return new ReportDefinition
            {
                Name = fields[0],
                SheetNames = fields[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray(),
                Kind = (DefinitionFileKind)Enum.Parse(typeof(DefinitionFileKind), fields[2]),
                AdditionalFolder = fields[3],
                Command = fields[4],
                Items = (DefinitionItems)Enum.Parse(typeof(DefinitionItems), fields[5]),
            };
        }

        /// <summary>
        /// The definition kept under the workbook name, null when there is none.
        /// </summary>
        public static ReportDefinition Load(ReviewSheetControl reviewSheetControl, string workbookName)
        {
            // RefersTo holds a formula of the form ="text"; the leading '=' and the outer quotes
            // are stripped before parsing.
            var refersTo = reviewSheetControl.Spread.AsWorkbook().Names[workbookName]?.RefersTo;
            return refersTo == null ? null : Parse(refersTo.TrimStart('=').Trim('"'));
        }

        public void Store(ReviewSheetControl reviewSheetControl, string workbookName)
        {
            // The text is stored quoted, as a string constant, which Load strips again.
            reviewSheetControl.Spread.AsWorkbook().Names.Add(workbookName, $"\"{Serialize()}\"");
        }

        /// <summary>
        /// A definition's post-processing is its folder and command: nothing is opened.
        /// </summary>
        public Exporter CreateExporter(ReviewSheetControl reviewSheetControl)
        {
            // The cast on the middle branch gives the nested conditional the common type Exporter.
            Exporter exporter = Kind == DefinitionFileKind.Tsv ? new TsvExporter(reviewSheetControl)
                : Kind == DefinitionFileKind.Excel ? (Exporter)new ExcelExporter(reviewSheetControl)
                : new PdfExporter(reviewSheetControl);
            // PrintFile is left at its default, false.
            exporter.OpenFile = exporter.OpenFolder = false;
            return exporter;
        }

        /// <summary>
        /// Edits the kept definition (a new one when there is none) and keeps it on OK; null on
        /// Cancel.
        /// </summary>
        internal static ReportDefinition Edit(ReviewSheetControl reviewSheetControl, string workbookName, string title, bool import, bool report)
        {
            // With nothing kept, an import starts with an empty path and the others with the name
            // Export; the current sheet is preselected either way.
            var definition = Load(reviewSheetControl, workbookName)
                ?? new ReportDefinition { Name = import ? "" : "Export", SheetNames = new[] { reviewSheetControl.CurrentSheetName } };
            using (var form = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
                       StartPosition = FormStartPosition.CenterParent, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink })
            {
                var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
                form.Controls.Add(table);
                // The table has two columns and fills cell by cell, so each call makes one row:
                // label left, control right.
                void Row(string label, Control control)
                {
                    table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
                    control.Width = 300;
                    table.Controls.Add(control);
                }

                var name = new TextBox { Text = definition.Name };
                var sheets = new CheckedListBox { CheckOnClick = true, Height = 100 };
                // The combo box is editable, so the import's target sheet can be picked from the
                // list or typed.
                var sheet = new ComboBox { Text = definition.SheetNames.FirstOrDefault() ?? "" };
                foreach (var s in reviewSheetControl.SheetNames())
                {
                    // Sheets of the kept definition start checked; names are compared exactly.
                    sheets.Items.Add(s, definition.SheetNames.Contains(s));
                    sheet.Items.Add(s);
                }
                var kind = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(DefinitionFileKind)) };
                var items = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(DefinitionItems)) };
                var folder = new TextBox { Text = definition.AdditionalFolder };
                var command = new TextBox { Text = definition.Command };
                // An import shows only the file path and target sheet; a report shows Items where
                // an export shows the file name, and both show sheets, kind, folder and command.
                if (import)
                {
                    Row("TSV file", name);
                    Row("Into sheet", sheet);
                }
                else
                {
                    Row(report ? "Items" : "File name", report ? (Control)items : name);
                    Row("Sheets", sheets);
                    Row("File kind", kind);
                    Row("Additional folder", folder);
                    Row("Command", command);
                }

                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
                // Right-to-left flow puts Cancel, added first, at the right edge and OK to its
                // left.
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                table.Controls.Add(buttons);
                // Spanning both columns keeps the button row below all field rows.
                table.SetColumnSpan(buttons, 2);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // Bound combo boxes take a selection only once shown.
                form.Load += (sender, e) =>
                {
                    kind.SelectedItem = definition.Kind;
                    items.SelectedItem = definition.Items;
                };
                // On Cancel nothing is changed or stored.
                if (form.ShowDialog(reviewSheetControl) != DialogResult.OK) return null;

                definition.Name = name.Text;
                // An import keeps exactly one sheet, the combo box text, even when it is empty.
                definition.SheetNames = import ? new[] { sheet.Text } : sheets.CheckedItems.Cast<string>().ToArray();
                // Combo boxes not on the form are never bound: their SelectedItem is null.
                if (!import) definition.Kind = (DefinitionFileKind)kind.SelectedItem;
                if (report) definition.Items = (DefinitionItems)items.SelectedItem;
                // For an import these boxes were never shown, so they write back the loaded folder
                // and command unchanged.
                definition.AdditionalFolder = folder.Text;
                definition.Command = command.Text;
            }
            // Stored only after OK; the object returned is the one just written.
            definition.Store(reviewSheetControl, workbookName);
            return definition;
        }
    }

    /// <summary>
    /// Export: file name, sheets, kind, additional folder and command.
    /// </summary>
    public static class DefineExport
    {
        public const string WorkbookName = "ReviewSheet.DefinedExport";

        public static ReportDefinition ShowTheDialog(ReviewSheetControl reviewSheetControl) =>
            ReportDefinition.Edit(reviewSheetControl, WorkbookName, "Define Export", false, false);
    }

    /// <summary>
    /// Import: a TSV file path and the one sheet it fills.
    /// </summary>
    public static class DefineImport
    {
        public const string WorkbookName = "ReviewSheet.DefinedImport";

        public static ReportDefinition ShowTheDialog(ReviewSheetControl reviewSheetControl) =>
            ReportDefinition.Edit(reviewSheetControl, WorkbookName, "Define Import", true, false);
    }

    /// <summary>
    /// Report: items instead of a file name, with sheets, kind, folder and command.
    /// </summary>
    public static class DefineReport
    {
        public const string WorkbookName = "ReviewSheet.DefinedReport";

        public static ReportDefinition ShowTheDialog(ReviewSheetControl reviewSheetControl) =>
            ReportDefinition.Edit(reviewSheetControl, WorkbookName, "Define Report", false, true);
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ReviewSheet.Reporting;

namespace ReviewSheet
{
    public enum DefinitionFileKind
    {
        Tsv,
        Excel,
        Pdf
    }

    public enum DefinitionItems
    {
        Batch,
        AllSamples,
        AllCompounds
    }

    /// <summary>
    /// What a defined export, import or report does. The workbook keeps it as a custom name
    /// holding a string, so it travels with the template.
    /// </summary>
    public class ReportDefinition
    {
        /// <summary>
        /// Export: the file name. Import: the path of the file read.
        /// </summary>
        public string Name = string.Empty;

        /// <summary>
        /// Export and report: the sheets written. Import: the one sheet filled.
        /// </summary>
        public string[] SheetNames = new string[0];

        public DefinitionFileKind Kind = DefinitionFileKind.Pdf;

        public string AdditionalFolder = string.Empty;

        public string Command = string.Empty;

        public DefinitionItems Items = DefinitionItems.Batch;

        /// <summary>
        /// Fields as escaped key=value pairs joined by '&amp;', so the text holds no quote and no
        /// line break.
        /// </summary>
        public string Serialize()
        {
            return string.Join("&",
                "name=" + Uri.EscapeDataString(Name ?? string.Empty),
                "sheets=" + string.Join(",", SheetNames.Select(Uri.EscapeDataString)),
                "kind=" + Kind,
                "folder=" + Uri.EscapeDataString(AdditionalFolder ?? string.Empty),
                "command=" + Uri.EscapeDataString(Command ?? string.Empty),
                "items=" + Items);
        }

        public static ReportDefinition Parse(string text)
        {
            var fields = new Dictionary<string, string>();
            foreach (var pair in text.Split('&'))
            {
                var i = pair.IndexOf('=');
                if (i > 0) fields[pair.Substring(0, i)] = pair.Substring(i + 1);
            }

            string Field(string key) => fields.TryGetValue(key, out var value) ? value : string.Empty;

            return new ReportDefinition
            {
                Name = Uri.UnescapeDataString(Field("name")),
                SheetNames = Field("sheets").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(Uri.UnescapeDataString).ToArray(),
                Kind = Enum.TryParse(Field("kind"), out DefinitionFileKind kind) ? kind : DefinitionFileKind.Pdf,
                AdditionalFolder = Uri.UnescapeDataString(Field("folder")),
                Command = Uri.UnescapeDataString(Field("command")),
                Items = Enum.TryParse(Field("items"), out DefinitionItems items) ? items : DefinitionItems.Batch,
            };
        }

        /// <summary>
        /// The definition kept in the workbook name, or null when there is none.
        /// </summary>
        public static ReportDefinition Load(ReviewSheetControl reviewSheetControl, string workbookName)
        {
            var refersTo = reviewSheetControl.Spread.AsWorkbook().Names[workbookName]?.RefersTo;
            if (string.IsNullOrEmpty(refersTo)) return null;
            // The name holds a string constant: ="..." with doubled quotes inside.
            var text = refersTo.TrimStart('=').Trim();
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                text = text.Substring(1, text.Length - 2).Replace("\"\"", "\"");
            return Parse(text);
        }

        public void Store(ReviewSheetControl reviewSheetControl, string workbookName)
        {
            reviewSheetControl.Spread.AsWorkbook().Names.Add(workbookName, "\"" + Serialize().Replace("\"", "\"\"") + "\"");
        }

        public Exporter CreateExporter(ReviewSheetControl reviewSheetControl)
        {
            Exporter exporter;
            switch (Kind)
            {
                case DefinitionFileKind.Tsv:
                    exporter = new TsvExporter(reviewSheetControl);
                    break;
                case DefinitionFileKind.Excel:
                    exporter = new ExcelExporter(reviewSheetControl);
                    break;
                default:
                    exporter = new PdfExporter(reviewSheetControl);
                    break;
            }

            // A definition's own post-processing is its additional folder and command; nothing
            // is opened.
            exporter.OpenFile = false;
            exporter.OpenFolder = false;
            return exporter;
        }

        /// <summary>
        /// Edits the definition kept under <paramref name="workbookName"/> (a new one when there is
        /// none) in a small dialog and keeps it when OK is pressed.
        /// </summary>
        internal static ReportDefinition Edit(ReviewSheetControl reviewSheetControl, string workbookName, string title, bool import, bool report)
        {
            var definition = Load(reviewSheetControl, workbookName) ?? new ReportDefinition
            {
                Name = import ? string.Empty : "Export",
                SheetNames = new[] { reviewSheetControl.CurrentSheetName },
            };
            var sheetNames = reviewSheetControl.SheetNames().ToArray();

            using (var form = new Form())
            {
                form.Text = title;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = form.MaximizeBox = false;
                form.StartPosition = FormStartPosition.CenterParent;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
                form.Controls.Add(table);

                void AddRow(string label, Control control)
                {
                    table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
                    control.Width = 300;
                    table.Controls.Add(control);
                }

                var name = new TextBox { Text = definition.Name };
                var sheets = new CheckedListBox { CheckOnClick = true, Height = 100 };
                var sheet = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
                foreach (var s in sheetNames)
                {
                    sheets.Items.Add(s, definition.SheetNames.Contains(s));
                    sheet.Items.Add(s);
                }
                sheet.Text = definition.SheetNames.FirstOrDefault() ?? string.Empty;
                var kind = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(DefinitionFileKind)) };
                var items = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(DefinitionItems)) };
                var folder = new TextBox { Text = definition.AdditionalFolder };
                var command = new TextBox { Text = definition.Command };

                if (import)
                {
                    AddRow("TSV file", name);
                    AddRow("Into sheet", sheet);
                }
                else
                {
                    if (report) AddRow("Items", items);
                    else AddRow("File name", name);
                    AddRow("Sheets", sheets);
                    AddRow("File kind", kind);
                    AddRow("Additional folder", folder);
                    AddRow("Command", command);
                }

                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                table.Controls.Add(buttons);
                table.SetColumnSpan(buttons, 2);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // Enum combo boxes take their selection only once their data is bound.
                form.Load += (sender, args) =>
                {
                    kind.SelectedItem = definition.Kind;
                    items.SelectedItem = definition.Items;
                };

                if (form.ShowDialog(reviewSheetControl) != DialogResult.OK) return null;

                definition.Name = name.Text;
                definition.SheetNames = import
                    ? new[] { sheet.Text }
                    : sheets.CheckedItems.Cast<string>().ToArray();
                definition.Kind = (DefinitionFileKind)kind.SelectedItem;
                definition.Items = (DefinitionItems)items.SelectedItem;
                definition.AdditionalFolder = folder.Text;
                definition.Command = command.Text;
            }

            definition.Store(reviewSheetControl, workbookName);
            return definition;
        }
    }

    /// <summary>
    /// The defined export: the listed sheets written as one file.
    /// </summary>
    public static class DefineExport
    {
        public const string WorkbookName = "ReviewSheet.DefinedExport";

        public static ReportDefinition ShowTheDialog(ReviewSheetControl reviewSheetControl)
        {
            return ReportDefinition.Edit(reviewSheetControl, WorkbookName, "Define Export", false, false);
        }
    }

    /// <summary>
    /// The defined import: a tab-separated file, as the TSV export writes it, read into a sheet.
    /// </summary>
    public static class DefineImport
    {
        public const string WorkbookName = "ReviewSheet.DefinedImport";

        public static ReportDefinition ShowTheDialog(ReviewSheetControl reviewSheetControl)
        {
            return ReportDefinition.Edit(reviewSheetControl, WorkbookName, "Define Import", true, false);
        }
    }

    /// <summary>
    /// The defined report: the listed sheets written once per item (the batch, every sample or
    /// every compound).
    /// </summary>
    public static class DefineReport
    {
        public const string WorkbookName = "ReviewSheet.DefinedReport";

        public static ReportDefinition ShowTheDialog(ReviewSheetControl reviewSheetControl)
        {
            return ReportDefinition.Edit(reviewSheetControl, WorkbookName, "Define Report", false, true);
        }
    }
}

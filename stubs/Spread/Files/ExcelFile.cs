// Replaces the commercial spreadsheet library: reading and writing .xlsx through ClosedXML.
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;

namespace FarPoint.Win.Spread
{
    /// <summary>
    /// Saves and opens a workbook as .xlsx: values, formulas as text (array formulas over their range),
    /// number formats, bold, alignment, borders, locks, merges, column widths, row heights, hidden rows
    /// and columns, names, pictures and protection.
    /// </summary>
    internal static class ExcelFile
    {
        private const double PixelsPerPoint = 4.0 / 3.0;

        public static void Write(Workbook book, Stream stream)
        {
            using (var xl = new XLWorkbook())
            {
                foreach (var sheet in book.Sheets)
                    WriteSheet(xl.Worksheets.Add(sheet.Name), sheet);
                foreach (var name in book.NameTable)
                    AddName(xl.DefinedNames, name.Key, name.Value, xl.Worksheets.First().Name);
                if (book.Sheets.Count > 0)
                {
                    xl.Worksheets.ToList().ForEach(s => s.TabActive = false);
                    xl.Worksheet(book.ActiveIndex + 1).SetTabActive();
                }
                if (book.IsProtected)
                    xl.Protect(book.ProtectPassword);
                xl.SaveAs(stream);
            }
        }

        private static void WriteSheet(IXLWorksheet xs, Worksheet sheet)
        {
            foreach (var kv in sheet.Data)
            {
                int row = kv.Key.Item1, column = kv.Key.Item2;
                var cell = kv.Value;
                var xc = xs.Cell(row + 1, column + 1);
                if (cell.Formula != null)
                {
                    var a = cell.ArrayRange;
                    if (a.IsEmpty())
                        xc.FormulaA1 = cell.Formula;
                    else if (a.Row == row && a.Column == column)
                        xs.Range(a.Row + 1, a.Column + 1, a.Row2 + 1, a.Column2 + 1).FormulaArrayA1 = cell.Formula;
                }
                else
                {
                    SetValue(xc, cell.Value);
                }
                var format = sheet.NumberFormat(row, column);
                if (format != "General")
                    xc.Style.NumberFormat.Format = format;
                if (cell.Bold)
                    xc.Style.Font.Bold = true;
                if (cell.HorizontalAlignment != GrapeCity.Spreadsheet.HorizontalAlignment.General)
                    xc.Style.Alignment.Horizontal = cell.HorizontalAlignment == GrapeCity.Spreadsheet.HorizontalAlignment.Left ? XLAlignmentHorizontalValues.Left
                        : cell.HorizontalAlignment == GrapeCity.Spreadsheet.HorizontalAlignment.Center ? XLAlignmentHorizontalValues.Center : XLAlignmentHorizontalValues.Right;
                xc.Style.Alignment.Vertical = cell.VerticalAlignment == GrapeCity.Spreadsheet.VerticalAlignment.Top ? XLAlignmentVerticalValues.Top
                    : cell.VerticalAlignment == GrapeCity.Spreadsheet.VerticalAlignment.Center ? XLAlignmentVerticalValues.Center : XLAlignmentVerticalValues.Bottom;
                if (cell.Border != BorderLineStyle.None)
                {
                    // Any border style other than None is saved as a hair outline on all four
                    // sides, so the line style and per-side borders are lost, unlike Spread's own
                    // Excel export, which keeps them.
                    xc.Style.Border.OutsideBorder = XLBorderStyleValues.Hair;
                    if (!cell.BorderColor.IsEmpty)
                        xc.Style.Border.OutsideBorderColor = XLColor.FromColor(cell.BorderColor);
                }
                var locked = cell.Locked ?? sheet.AllLocked;
                if (!locked)
                    xc.Style.Protection.Locked = false;
            }
            foreach (var m in sheet.Merges)
                xs.Range(m.Row + 1, m.Column + 1, m.Row2 + 1, m.Column2 + 1).Merge();
            foreach (var w in sheet.ColumnWidths)
                xs.Column(w.Key + 1).Width = Math.Max(0, (w.Value - 5) / 7.0);
            foreach (var h in sheet.RowHeights)
                xs.Row(h.Key + 1).Height = h.Value / PixelsPerPoint;
            foreach (var c in sheet.HiddenColumns)
                xs.Column(c + 1).Hide();
            foreach (var r in sheet.HiddenRows)
                xs.Row(r + 1).Hide();
            foreach (var name in sheet.CustomNames)
                AddName(xs.DefinedNames, name.Key, name.Value, xs.Name);
            foreach (var picture in sheet.Pictures)
            {
                var png = new MemoryStream();
                picture.Image.Save(png, ImageFormat.Png);
                png.Position = 0;
                xs.AddPicture(png).MoveTo(xs.Cell(picture.Row + 1, picture.Column + 1));
            }
            if (sheet.IsProtected)
                xs.Protect(sheet.ProtectPassword);
        }

        /// <summary>A name refers to any formula text; ClosedXML takes a range first, then the formula.</summary>
        private static void AddName(IXLDefinedNames names, string name, string refersTo, string sheetName)
        {
            var formula = refersTo.StartsWith("=") ? refersTo.Substring(1) : refersTo;
            names.Add(name, "'" + sheetName.Replace("'", "''") + "'!$A$1").SetRefersTo(formula);
        }

        private static void SetValue(IXLCell xc, object value)
        {
            switch (value)
            {
                case null:
                    break;
                case double d:
                    xc.Value = d;
                    break;
                case bool b:
                    xc.Value = b;
                    break;
                case DateTime t:
                    xc.Value = t;
                    break;
                case string s:
                    xc.Value = s;
                    break;
                case CalcError e:
                    // The error is saved as its text, so Excel and ClosedXML read the cell back as
                    // text, and GetValue then returns a string rather than a CalcError, unlike
                    // Spread's export, which writes an error cell.
                    xc.Value = XLCellValue.FromObject(e.Text);
                    break;
                case IVisualValue _:
                    break;
                default:
                    xc.Value = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                    break;
            }
        }

        public static Workbook Read(Stream stream)
        {
            var book = new Workbook();
            book.Sheets.Clear();
            using (var xl = new XLWorkbook(stream))
            {
                foreach (var xs in xl.Worksheets)
                {
                    var sheet = new Worksheet(book, xs.Name);
                    book.Sheets.Add(sheet);
                    ReadSheet(xs, sheet);
                    if (xs.TabActive)
                        book.ActiveIndex = book.Sheets.Count - 1;
                }
                foreach (var name in xl.DefinedNames)
                    book.NameTable[name.Name] = name.RefersTo;
            }
            if (book.Sheets.Count == 0)
                book.Sheets.Add(new Worksheet(book, "Sheet1"));
            return book;
        }

        private static void ReadSheet(IXLWorksheet xs, Worksheet sheet)
        {
            foreach (var xc in xs.CellsUsed(XLCellsUsedOptions.All))
            {
                int row = xc.Address.RowNumber - 1, column = xc.Address.ColumnNumber - 1;
                var cell = sheet.Get(row, column);
                if (xc.HasArrayFormula)
                {
                    var a = xc.FormulaReference;
                    cell.Formula = xc.FormulaA1.Replace("_xlfn.", "");
                    cell.ArrayRange = new Reference(a.FirstAddress.RowNumber - 1, a.FirstAddress.ColumnNumber - 1,
                        a.LastAddress.RowNumber - 1, a.LastAddress.ColumnNumber - 1);
                }
                else if (xc.HasFormula)
                {
                    cell.Formula = xc.FormulaA1.Replace("_xlfn.", "");
                }
                else
                {
                    cell.Value = GetValue(xc.Value);
                }
                var style = xc.Style;
                var format = style.NumberFormat.Format;
                if (!string.IsNullOrEmpty(format) && format != "General")
                    cell.NumberFormat = format;
                cell.Bold = style.Font.Bold;
                switch (style.Alignment.Horizontal)
                {
                    case XLAlignmentHorizontalValues.Left: cell.HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment.Left; break;
                    case XLAlignmentHorizontalValues.Center: cell.HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment.Center; break;
                    case XLAlignmentHorizontalValues.Right: cell.HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment.Right; break;
                }
                cell.VerticalAlignment = style.Alignment.Vertical == XLAlignmentVerticalValues.Top ? GrapeCity.Spreadsheet.VerticalAlignment.Top
                    : style.Alignment.Vertical == XLAlignmentVerticalValues.Center ? GrapeCity.Spreadsheet.VerticalAlignment.Center
                    : GrapeCity.Spreadsheet.VerticalAlignment.Bottom;
                if (style.Border.TopBorder != XLBorderStyleValues.None)
                {
                    // Only the top border is checked, and any style becomes Hair; a non-RGB colour
                    // such as a theme or indexed colour falls back to gray.
                    cell.Border = BorderLineStyle.Hair;
                    var color = style.Border.TopBorderColor;
                    cell.BorderColor = color.ColorType == XLColorType.Color ? color.Color : System.Drawing.Color.Gray;
                }
                if (!style.Protection.Locked)
                    cell.Locked = false;
            }
            foreach (var m in xs.MergedRanges)
            {
                sheet.Merges.Add(new Reference(m.RangeAddress.FirstAddress.RowNumber - 1, m.RangeAddress.FirstAddress.ColumnNumber - 1,
                    m.RangeAddress.LastAddress.RowNumber - 1, m.RangeAddress.LastAddress.ColumnNumber - 1));
            }
            var lastRow = Math.Max(xs.LastRowUsed(XLCellsUsedOptions.All)?.RowNumber() ?? 0, 1);
            var lastColumn = Math.Max(xs.LastColumnUsed(XLCellsUsedOptions.All)?.ColumnNumber() ?? 0, 1);
            sheet.RowCount = Math.Max(sheet.RowCount, lastRow + 10);
            sheet.ColumnCount = Math.Max(sheet.ColumnCount, lastColumn + 2);
            foreach (var xcol in xs.Columns(1, sheet.ColumnCount))
            {
                var c = xcol.ColumnNumber() - 1;
                if (Math.Abs(xcol.Width - xs.ColumnWidth) > 0.01)
                    sheet.ColumnWidths[c] = (float)Math.Round(xcol.Width * 7 + 5);
                if (xcol.IsHidden)
                    sheet.HiddenColumns.Add(c);
            }
            foreach (var xrow in xs.Rows(1, sheet.RowCount))
            {
                var r = xrow.RowNumber() - 1;
                if (Math.Abs(xrow.Height - xs.RowHeight) > 0.01)
                    sheet.RowHeights[r] = (float)Math.Round(xrow.Height * PixelsPerPoint);
                if (xrow.IsHidden)
                    sheet.HiddenRows.Add(r);
            }
            foreach (var name in xs.DefinedNames)
                sheet.CustomNames[name.Name] = name.RefersTo;
            foreach (var picture in xs.Pictures)
            {
                var image = System.Drawing.Image.FromStream(new MemoryStream(picture.ImageStream.ToArray()));
                sheet.Pictures.Add(new Picture { Image = image, Row = picture.TopLeftCell.Address.RowNumber - 1, Column = picture.TopLeftCell.Address.ColumnNumber - 1 });
            }
            if (xs.IsProtected)
                sheet.IsProtected = true;
        }

        private static object GetValue(XLCellValue value)
        {
            switch (value.Type)
            {
                case XLDataType.Number: return value.GetNumber();
                case XLDataType.Text: return value.GetText();
                case XLDataType.Boolean: return value.GetBoolean();
                case XLDataType.DateTime: return value.GetDateTime();
                case XLDataType.TimeSpan: return value.GetTimeSpan().TotalDays;
                case XLDataType.Error: return CalcError.Parse(value.ToString());
                default: return null;
            }
        }
    }
}

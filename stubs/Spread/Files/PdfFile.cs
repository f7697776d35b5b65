// Replaces the commercial spreadsheet library: drawing sheets onto PDF pages through PDFsharp.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace FarPoint.Win.Spread
{
    /// <summary>
    /// Draws the used range of each listed sheet onto A4 pages: cell text as shown, grid lines,
    /// borders, visual values and pictures. A sheet wider than the page is scaled down; rows that do
    /// not fit go on the next page.
    /// </summary>
    internal static class PdfFile
    {
        private const double Margin = 36;
        private const double PointsPerPixel = 0.75;

        static PdfFile()
        {
            if (GlobalFontSettings.FallbackFontResolver == null)
                GlobalFontSettings.FallbackFontResolver = new FileFontResolver();
        }

        public static void Write(Workbook book, string path, IEnumerable<string> sheetNames)
        {
            using (var document = new PdfDocument())
            {
                foreach (var name in sheetNames)
                {
                    var sheet = book.Sheet(name);
                    if (sheet != null)
                        WriteSheet(document, sheet);
                }
                if (document.PageCount == 0)
                    document.AddPage();
                document.Save(path);
            }
        }

        private static void WriteSheet(PdfDocument document, Worksheet sheet)
        {
            var used = sheet.UsedRange;
            int row2 = used.Row2, column2 = used.Column2;
            foreach (var p in sheet.Pictures)
            {
                row2 = Math.Max(row2, p.Row);
                column2 = Math.Max(column2, p.Column);
            }
            foreach (var m in sheet.Merges.Where(m => m.Row <= row2 && m.Column <= column2))
            {
                row2 = Math.Max(row2, m.Row2);
                column2 = Math.Max(column2, m.Column2);
            }
            var rows = Enumerable.Range(0, row2 + 1).Where(r => !sheet.HiddenRows.Contains(r)).ToList();
            var columns = Enumerable.Range(0, column2 + 1).Where(c => !sheet.HiddenColumns.Contains(c)).ToList();

            var left = new Dictionary<int, double>();
            double x = 0;
            foreach (var c in columns)
            {
                left[c] = x;
                x += sheet.ColumnWidth(c) * PointsPerPixel;
            }
            var totalWidth = x;

            var font = new XFont("Arial", 8);
            var boldFont = new XFont("Arial", 8, XFontStyleEx.Bold);
            PdfPage page = null;
            XGraphics gfx = null;
            double scale = 1, y = 0, pageHeight = 0;
            var top = new Dictionary<int, double>();
            var pageRows = new List<int>();

            void FinishPage()
            {
                if (gfx == null)
                    return;
                DrawRows(gfx, sheet, pageRows, columns, left, top, font, boldFont);
                gfx.Dispose();
                gfx = null;
            }

            foreach (var r in rows)
            {
                var height = sheet.RowHeight(r) * PointsPerPixel;
                if (gfx == null || y + height > pageHeight && pageRows.Count > 0)
                {
                    FinishPage();
                    page = document.AddPage();
                    gfx = XGraphics.FromPdfPage(page);
                    var usableWidth = page.Width.Point - 2 * Margin;
                    scale = totalWidth > usableWidth ? usableWidth / totalWidth : 1;
                    gfx.TranslateTransform(Margin, Margin);
                    gfx.ScaleTransform(scale);
                    pageHeight = (page.Height.Point - 2 * Margin) / scale;
                    y = 0;
                    top.Clear();
                    pageRows.Clear();
                }
                top[r] = y;
                pageRows.Add(r);
                y += height;
            }
            FinishPage();
        }

        private static void DrawRows(XGraphics gfx, Worksheet sheet, List<int> rows, List<int> columns, Dictionary<int, double> left,
            Dictionary<int, double> top, XFont font, XFont boldFont)
        {
            var gridPen = new XPen(XColor.FromArgb(210, 210, 210), 0.25);
            foreach (var r in rows)
            {
                foreach (var c in columns)
                {
                    var merge = sheet.MergeAt(r, c);
                    if (merge != null && (merge.Row != r || merge.Column != c))
                        continue;
                    var rect = CellRect(sheet, r, c, merge, left, top);
                    gfx.DrawRectangle(gridPen, rect);
                    var value = sheet.GetCellValue(r, c);
                    var cell = sheet.Find(r, c);
                    if (value is IVisualValue visual)
                        DrawImage(gfx, FpSpread.RenderVisual(visual, sheet.Name, r, c,
                            new System.Drawing.Size((int)(rect.Width / PointsPerPixel), (int)(rect.Height / PointsPerPixel))), rect);
                    else
                        DrawText(gfx, CellText.FormatValue(value, sheet.NumberFormat(r, c)), cell, value, rect, cell != null && cell.Bold ? boldFont : font);
                    if (cell != null && cell.Border != BorderLineStyle.None)
                    {
                        var color = cell.BorderColor.IsEmpty ? XColors.Black : XColor.FromArgb(cell.BorderColor.ToArgb());
                        gfx.DrawRectangle(new XPen(color, 0.5), rect);
                    }
                }
            }
            foreach (var picture in sheet.Pictures.Where(p => top.ContainsKey(p.Row) && left.ContainsKey(p.Column)))
            {
                var rect = new XRect(left[picture.Column], top[picture.Row],
                    picture.Image.Width * PointsPerPixel, picture.Image.Height * PointsPerPixel);
                DrawImage(gfx, picture.Image, rect);
            }
        }

        private static XRect CellRect(Worksheet sheet, int row, int column, Reference merge, Dictionary<int, double> left, Dictionary<int, double> top)
        {
            double width = sheet.ColumnWidth(column) * PointsPerPixel;
            double height = sheet.RowHeight(row) * PointsPerPixel;
            if (merge != null)
            {
                width = Enumerable.Range(merge.Column, merge.ColumnCount).Where(c => !sheet.HiddenColumns.Contains(c)).Sum(c => sheet.ColumnWidth(c)) * PointsPerPixel;
                height = Enumerable.Range(merge.Row, merge.RowCount).Where(r => !sheet.HiddenRows.Contains(r)).Sum(r => sheet.RowHeight(r)) * PointsPerPixel;
            }
            return new XRect(left[column], top[row], width, height);
        }

        private static void DrawText(XGraphics gfx, string text, CellData cell, object value, XRect rect, XFont font)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var alignment = FpSpread.CellAlignment(cell, value);
            var vertical = cell?.VerticalAlignment ?? GrapeCity.Spreadsheet.VerticalAlignment.Bottom;
            var format = new XStringFormat
            {
                Alignment = (alignment & System.Windows.Forms.TextFormatFlags.Right) != 0 ? XStringAlignment.Far
                    : (alignment & System.Windows.Forms.TextFormatFlags.HorizontalCenter) != 0 ? XStringAlignment.Center : XStringAlignment.Near,
                LineAlignment = vertical == GrapeCity.Spreadsheet.VerticalAlignment.Top ? XLineAlignment.Near
                    : vertical == GrapeCity.Spreadsheet.VerticalAlignment.Center ? XLineAlignment.Center : XLineAlignment.Far,
            };
            var inner = new XRect(rect.X + 1.5, rect.Y + 1, Math.Max(0, rect.Width - 3), Math.Max(0, rect.Height - 2));
            var state = gfx.Save();
            gfx.IntersectClip(rect);
            gfx.DrawString(text, font, value is CalcError ? XBrushes.DarkRed : XBrushes.Black, inner, format);
            gfx.Restore(state);
        }

        private static void DrawImage(XGraphics gfx, System.Drawing.Image image, XRect rect)
        {
            var png = new MemoryStream();
            image.Save(png, ImageFormat.Png);
            png.Position = 0;
            using (var xImage = XImage.FromStream(png))
                gfx.DrawImage(xImage, rect);
        }

        /// <summary>Finds TrueType files of Arial or DejaVu Sans when the platform gives no font (Linux, Mono).</summary>
        private sealed class FileFontResolver : IFontResolver
        {
            private static readonly string[] Folders =
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
                "/usr/share/fonts/truetype/dejavu",
                "/usr/share/fonts/truetype/liberation",
                "/usr/share/fonts/dejavu",
            };

            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                // The family name and the italic flag are ignored. Every request resolves to one
                // of two faces, regular or bold, so every family and every italic request gets the
                // same regular or bold font file.
                return new FontResolverInfo(bold ? "bold" : "regular");
            }

            public byte[] GetFont(string faceName)
            {
                var names = faceName == "bold"
                    ? new[] { "arialbd.ttf", "DejaVuSans-Bold.ttf", "LiberationSans-Bold.ttf" }
                    : new[] { "arial.ttf", "DejaVuSans.ttf", "LiberationSans-Regular.ttf" };
                foreach (var folder in Folders.Where(f => !string.IsNullOrEmpty(f)))
                {
                    foreach (var name in names)
                    {
                        var file = Path.Combine(folder, name);
                        if (File.Exists(file))
                            return File.ReadAllBytes(file);
                    }
                }
                return null;
            }
        }
    }
}

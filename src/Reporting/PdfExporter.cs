using System.Diagnostics;
using System.IO;

namespace ReviewSheet.Reporting
{
    /// <summary>
    /// Writes the listed sheets as PDF pages: their used ranges with the values as shown and the
    /// VF pictures in their cells.
    /// </summary>
    public class PdfExporter : Exporter
    {
        public PdfExporter(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl)
        {
        }

        public override string Extension => ".pdf";

        public override void Export(string name, string[] sheetNames, string additionalFolder, string command)
        {
            var fileName = GetFileName(name);
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            if (!DeleteIfExist(fileName)) return;

            // The same preparation as the Excel export, so both files show the same content.
            ConvertVfDynamicArrayToFixedArray(sheetNames);
            ConvertVfFunctionsToShapes(sheetNames);
            ConvertAllFormulasToValues(sheetNames);
            DeleteSheets(sheetNames);

            ReviewSheetControl.Spread.SavePdf(fileName, sheetNames);

            PostProcess(fileName, additionalFolder, command);

            if (PrintFile)
                Process.Start(new ProcessStartInfo(fileName) { Verb = "Print" });
            if (OpenFile)
                Process.Start(fileName);
        }
    }
}

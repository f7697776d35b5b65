/*
 * Ribbon command that reports the current sheet to a PDF file using MyBatch data, opening the file
 * afterwards but not its folder.
 */
using QuantUIScriptIFImpls.AnalysisUtilities.BatchUtilities;
using ReviewSheet.Batch;
using ReviewSheet.Reporting;

namespace ReviewSheet.RibbonCommands
{
  class ReportPdfCurrentSheet : RibbonCommand
    {
      public override void Do(ReviewSheetControl reviewSheetControl)
      {
          PdfExporter pdfExporter = new PdfExporter(reviewSheetControl)
          {
              OpenFile = true,
              OpenFolder = false,
          };
        // Only the Batch table and the current sheet are reported, with no table filter and no
        // progress reporting.
        reviewSheetControl.Report<MyBatch>(
          pdfExporter,
          new[]{ TableName.Batch.ToString() },
          new[] { reviewSheetControl.CurrentSheetName },
          reportTableFilter: null,
          progress: null);
      }
    }
}

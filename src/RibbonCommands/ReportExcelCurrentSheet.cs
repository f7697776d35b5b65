/*
 * Ribbon command that reports the current sheet to an Excel file using MyBatch data, opening the
 * file afterwards but not its folder.
 */
using QuantUIScriptIFImpls.AnalysisUtilities.BatchUtilities;
using ReviewSheet.Batch;
using ReviewSheet.Reporting;

namespace ReviewSheet.RibbonCommands
{
  class ReportExcelCurrentSheet : RibbonCommand
    {
      public override void Do(ReviewSheetControl reviewSheetControl)
      {
          ExcelExporter excelExporter = new ExcelExporter(reviewSheetControl)
          {
              OpenFile = true,
              OpenFolder = false,
          };
        // Only the Batch table and the current sheet are reported, with no table filter and no
        // progress reporting.
        reviewSheetControl.Report<MyBatch>(
          excelExporter,
          new[]{ TableName.Batch.ToString() },
          new[] { reviewSheetControl.CurrentSheetName },
          reportTableFilter: null,
          progress: null);
      }
    }
}

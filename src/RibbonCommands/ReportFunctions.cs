/*
 * Ribbon commands that each build a PDF or Excel exporter over the review sheet control and pass
 * it to the control's generic Report method, along with a list of item names and a list of sheet
 * names. The type argument picks the report level: batch, sample or compound. The sheet scope is
 * either every sheet name the control lists or only the current sheet.
 */
using ReviewSheet.Batch;
using ReviewSheet.Reporting;
using System.Windows.Forms;

namespace ReviewSheet.RibbonCommands
{
    class ReportPdf : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            // Only the batch commands set OpenFile to true and OpenFolder to false; the other
            // commands keep whatever defaults the exporter constructor gives.
            var exporter = new PdfExporter(reviewSheetControl)
            {
                OpenFile = true,
                OpenFolder = false,
            };

            // The batch level takes one literal item name, "Batch", so a single entry is reported
            // across every sheet the control lists.
            reviewSheetControl.Report<MyBatch>(exporter, new[] { "Batch" }, reviewSheetControl.SheetNames());
        }
    }

    class ReportExcel : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            var exporter = new ExcelExporter(reviewSheetControl)
            {
                OpenFile = true,
                OpenFolder = false,
            };

            // This is the same call as the PDF batch command; only the exporter type differs, so
            // both outputs cover the same items and sheets.
            reviewSheetControl.Report<MyBatch>(exporter, new[] { "Batch" }, reviewSheetControl.SheetNames());
        }
    }

    class ReportPdfAllSamplesCurrentSheet : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            var exporter = new PdfExporter(reviewSheetControl);
            // The item names are read from the exporter itself rather than passed in from the
            // control.
            var samples = exporter.Samples();
            // The sheet list is a one-element array holding the current sheet name, which narrows
            // the report to that sheet.
            reviewSheetControl.Report<MySample>(exporter, samples, new[] { reviewSheetControl.CurrentSheetName });
        }
    }

    class ReportExcelAllSamplesCurrentSheet : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            var exporter = new ExcelExporter(reviewSheetControl);
            var samples = exporter.Samples();
            reviewSheetControl.Report<MySample>(exporter, samples, new[] { reviewSheetControl.CurrentSheetName });
        }
    }

    class ReportPdfAllSamples : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            var exporter = new PdfExporter(reviewSheetControl);
            var samples = exporter.Samples();
            // The samples are the same as in the current-sheet variant, but every sheet name is
            // passed, so the report spans all sheets.
            reviewSheetControl.Report<MySample>(exporter, samples, reviewSheetControl.SheetNames());
        }
    }

    class ReportExcelAllSamples : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            var exporter = new ExcelExporter(reviewSheetControl);
            var samples = exporter.Samples();
            reviewSheetControl.Report<MySample>(exporter, samples, reviewSheetControl.SheetNames());
        }
    }

    class ReportPdfAllCompoundsCurrentSheet : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            var exporter = new PdfExporter(reviewSheetControl);
            // Compound names likewise come from the exporter, and the MyCompound type argument
            // selects the compound-level report.
            var compounds = exporter.Compounds();
            reviewSheetControl.Report<MyCompound>(exporter, compounds, new[] { reviewSheetControl.CurrentSheetName });
        }
    }

    class ReportExcelAllCompoundsCurrentSheet : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            var exporter = new ExcelExporter(reviewSheetControl);
            var compounds = exporter.Compounds();
            reviewSheetControl.Report<MyCompound>(exporter, compounds, new[] { reviewSheetControl.CurrentSheetName });
        }
    }

    class ReportPdfAllCompounds : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            var exporter = new PdfExporter(reviewSheetControl);
            var compounds = exporter.Compounds();
            reviewSheetControl.Report<MyCompound>(exporter, compounds, reviewSheetControl.SheetNames());
        }
    }

    class ReportExcelAllCompounds : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            var exporter = new ExcelExporter(reviewSheetControl);
            var compounds = exporter.Compounds();
            // This is the widest compound report: every compound over every sheet, written through
            // the Excel exporter.
            reviewSheetControl.Report<MyCompound>(exporter, compounds, reviewSheetControl.SheetNames());
        }
    }
}

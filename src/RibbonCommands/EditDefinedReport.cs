/*
 * Ribbon command that opens the report definition dialog for the control, with the wait cursor
 * turned off.
 */
namespace ReviewSheet.RibbonCommands
{
    class EditDefinedReport : RibbonCommand
    {
        public EditDefinedReport()
        {
            UseWaitCursor = false;
        }

        public override void Do(ReviewSheetControl reviewSheetControl)
        {
          DefineReport.ShowTheDialog(reviewSheetControl);
        }
    }
}

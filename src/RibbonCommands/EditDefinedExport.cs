/*
 * Ribbon command that opens the export definition dialog for the control, with the wait cursor
 * turned off.
 */
namespace ReviewSheet.RibbonCommands
{
    class EditDefinedExport : RibbonCommand
    {
        public EditDefinedExport()
        {
            UseWaitCursor = false;
        }

        public override void Do(ReviewSheetControl reviewSheetControl)
        {
          DefineExport.ShowTheDialog(reviewSheetControl);
        }
    }
}

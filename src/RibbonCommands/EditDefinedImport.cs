/*
 * Ribbon command that opens the import definition dialog for the control, with the wait cursor
 * turned off.
 */
namespace ReviewSheet.RibbonCommands
{
    class EditDefinedImport : RibbonCommand
    {
        public EditDefinedImport()
        {
            UseWaitCursor = false;
        }

        public override void Do(ReviewSheetControl reviewSheetControl)
        {
          DefineImport.ShowTheDialog(reviewSheetControl);
        }
    }
}

/*
 * Ribbon command that runs the control's defined export when invoked.
 */
namespace ReviewSheet.RibbonCommands
{
  class CreateDefinedExport : RibbonCommand
  {
    public override void Do(ReviewSheetControl reviewSheetControl)
    {
      reviewSheetControl.DefinedExport();
    }
  }
}

/*
 * Ribbon command that runs the control's defined import when invoked.
 */
namespace ReviewSheet.RibbonCommands
{
  class CreateDefinedImport : RibbonCommand
  {
    public override void Do(ReviewSheetControl reviewSheetControl)
    {
      reviewSheetControl.DefinedImport();
    }
  }
}

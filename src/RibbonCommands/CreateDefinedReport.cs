/*
 * Ribbon command that runs the control's defined report when invoked.
 */
namespace ReviewSheet.RibbonCommands
{
  class CreateDefinedReport : RibbonCommand
  {
    public override void Do(ReviewSheetControl reviewSheetControl)
    {
      reviewSheetControl.DefinedReport();
    }
  }
}

/*
 * Ribbon command that shows the license form; it passes the form no owner window.
 */
using ReviewSheet.Licensing;

namespace ReviewSheet.RibbonCommands
{
  class HelpLicenseCommand : RibbonCommand
  {
    public override void Do(ReviewSheetControl reviewSheetControl)
    {
      LicenseForm.ShowLicenseForm();
    }
  }
}

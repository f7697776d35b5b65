/*
 * Ribbon command that shows the About dialog, owned by the control's form, with the wait cursor
 * turned off.
 */
namespace ReviewSheet.RibbonCommands
{
    class HelpAboutCommand : RibbonCommand
    {
        public HelpAboutCommand()
        {
            UseWaitCursor = false;
        }

        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            About.ShowAboutDialog(reviewSheetControl.FindForm());
        }
    }
}

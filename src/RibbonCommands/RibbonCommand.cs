using System;
using System.Windows.Forms;

namespace ReviewSheet.RibbonCommands
{
    /// <summary>
    /// Base of every ribbon item's command. Run is the one way an item runs it: the input dialog
    /// first, then Do under the wait cursor, an exception going to the logbook.
    /// </summary>
    public abstract class RibbonCommand
    {
        public bool UseWaitCursor { get; protected set; } = true;

        public abstract void Do(ReviewSheetControl reviewSheetControl);

        /// <summary>
        /// Asks for the command's input; anything but OK cancels the command.
        /// </summary>
        protected virtual DialogResult InputDialogResult(ReviewSheetControl reviewSheetControl)
        {
            return DialogResult.OK;
        }

        public void Run(ReviewSheetControl reviewSheetControl)
        {
            var cursor = Cursor.Current;
            try
            {
                if (InputDialogResult(reviewSheetControl) != DialogResult.OK)
                {
                    return;
                }

                if (UseWaitCursor)
                {
                    Cursor.Current = Cursors.WaitCursor;
                }

                Do(reviewSheetControl);
            }
            catch (Exception ex)
            {
                Logbook.Exception(GetType().Name, ex);
            }
            finally
            {
                Cursor.Current = cursor;
            }
        }
    }
}

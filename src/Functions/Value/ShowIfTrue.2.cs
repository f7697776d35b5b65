using ReviewSheet.Functions.Value.Base;

namespace ReviewSheet.Functions.Value
{
    /// <summary>
    /// Shows the cell only when its value is the boolean TRUE.
    /// </summary>
    public class ShowIfTrue : HideShowFunction
    {
        public ShowIfTrue(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, HideShowIfFunction, "MH.ShowIfTrue")
        {
        }

        private static bool HideShowIfFunction(object value)
        {
            // A FALSE value returns true (hide). Non-boolean values, including text "TRUE", return
            // false and so are not hidden.
            if (value is bool v)
            {
                return !v;
            }

            return false;
        }
    }
}

/*
 * MH.HideIfFalse hide-show function: its test hides only when the value is the boolean false,
 * never for true or non-boolean values.
 */
using ReviewSheet.Functions.Value.Base;

namespace ReviewSheet.Functions.Value
{
    public class HideIfFalse : HideShowFunction
    {
        public HideIfFalse(ReviewSheetControl reviewSheetControl) : base(reviewSheetControl, HideIfFunction, "MH.HideIfFalse")
        {
        }

        private static bool HideIfFunction(object value)
        {
            if (value is bool b)
            {
                return !b;
            }
            return false;
        }
    }
}

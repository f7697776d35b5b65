using GrapeCity.CalcEngine;
using ReviewSheet.Functions.Value.Base;

namespace ReviewSheet.Functions.Value
{
    /// <summary>
    /// Hides the cell when its value is a calculation error.
    /// </summary>
    public class HideIfError : HideShowFunction
    {
        public HideIfError(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, HideIfFunction, "MH.HideIfError")
        {
        }

        private static bool HideIfFunction(object value)
        {
            // Only CalcError values cause hiding. Any other value, including null, stays visible.
            return value is CalcError;
        }
    }
}

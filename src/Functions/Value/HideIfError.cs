/*
 * Defines MH.HideIfError: its predicate, handed to HideShowFunction, returns true only when the
 * value is a CalcEngine CalcError.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Functions.Value.Base;

namespace ReviewSheet.Functions.Value
{
	public class HideIfError : HideShowFunction
	{
		public HideIfError(ReviewSheetControl reviewSheetControl)
			: base(reviewSheetControl, HideIfFunction, "MH.HideIfError")
		{
		}

		private static bool HideIfFunction(object value)
		{
			return value is GrapeCity.CalcEngine.CalcError;
		}
	}
}

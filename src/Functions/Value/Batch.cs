/*
 * Returns one batch-level field, named by argument 0, as a 1 by 1 array. The value comes from the
 * batch indexer. When the indexer gives null and the name is not in MyBatch.Names (compared
 * case-insensitively), the unknown field is logged. A known field without a value is left blank
 * and not logged. The other overrides describe the single text argument and offer the batch fields
 * as options.
 */
using System;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Batch;
using ReviewSheet.Functions.Value.Base;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace ReviewSheet.Functions.Value
{
    public class Batch : ValueFunction
    {
        public Batch(ReviewSheetControl reviewSheetControl) : base(reviewSheetControl, "MH.Batch", 1, 1, (FunctionAttributes)0x0800000000000003L)
        {

        }

        public override void TryEvaluate(IArguments arguments, IValue result)
        {
            var ctx = arguments.EvaluationContext;
            var fieldName = arguments[0].GetText(ctx, true) ?? "";

            var vaResult = result.CreateValuesArray(rows: 1, columns: 1);
            // The cell stays unset when the lookup returns null, but the 1 by 1 array is still
            // returned in every branch.
            var oRelated= ReviewSheetControl.MyBatch[fieldName];

            if (oRelated != null)
            {
                vaResult[0, 0].SetValue(oRelated);
            }
            else if (!MyBatch.Names.Exists(n => string.Equals(n, fieldName, StringComparison.OrdinalIgnoreCase)))
            {
                Logbook.UnknownField(ctx, "Batch", fieldName);
            }

            result.SetValue(vaResult);
        }

        public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
        {
            if (index == 0)
            {
                return "Returned field";
            }
            return null;
        }

        public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            if (index == 0)
            {
                // Return field
                return "Return field";
            }

            return string.Empty;
        }

        public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            if (index == 0)
            {
                return GetBatchFields(ReviewSheetControl);
            }

            return Array.Empty<object>();
        }

        public override ValueType GetArgumentType(Function function, int index, int argCount, int overload = 0)
        {
            if (index == 0)
            {
                return ValueType.Text;
            }
            return ValueType.Any;
        }
    }
}

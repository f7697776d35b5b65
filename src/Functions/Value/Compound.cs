/*
 * Looks up one field of the compounds addressed by data file name and compound name, element by
 * element over array arguments. TryEvaluate reads the field name from argument 0 and the file and
 * compound names from arguments 1 and 2. It resolves each pair through the batch and records each
 * output cell's sheet position together with the file and compound the value came from. Missing
 * compounds or values give empty strings. The other overrides describe the three argument slots.
 */
using System;
using System.Linq;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Batch;
using ReviewSheet.Functions.Value.Base;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace ReviewSheet.Functions.Value
{
    public class Compound : ValueFunction
    {
        public Compound(ReviewSheetControl reviewSheetControl) : base(reviewSheetControl, "MH.Compound", 1, 3, (FunctionAttributes)0x0800000000000003L)
        {

        }

        /// <summary>
        /// Returns the same name the constructor passes to the base.
        /// </summary>
        protected override string GetFunctionName(ICalcEngineLanguagePackage languagePackage)
        {
            return "MH.Compound";
        }

        public override string GetDescription2(LanguagePackage languagePackage)
        {
            return "Get values from a compound";
        }

        public override void TryEvaluate(IArguments arguments, IValue result)
        {
            var ctx = arguments.EvaluationContext;
            var fieldName = arguments[0].GetText(ctx, true) ?? "";
            var vaFilename = (ObjectTable)arguments[1].GetValueArray(ctx);

            // When the argument's type is Any, its first element is replaced by the control's
            // current data file name, so the lookup uses that file.
            if (arguments[1].ValueType == ValueType.Any)
            {
                vaFilename.Objects[0, 0] = ReviewSheetControl.GetCurrentDataFileName();
            }

            var vaCompoundName = (ObjectTable)arguments[2].GetValueArray(ctx);

            if (arguments[2].ValueType == ValueType.Any)
            {
                vaCompoundName.Objects[0, 0] = ReviewSheetControl.GetCurrentCompoundName();
            }

            // The size comes from ObjectTable.GetMaxSize over both tables, and each cell reads
            // both tables at the same position.
            var (rows, columns) = ObjectTable.GetMaxSize(vaFilename, vaCompoundName);
            var vaResult = result.CreateValuesArray(rows, columns);

            for (int r = 0; r < rows; ++r)
            {
                // Row and column are offsets from the formula's context cell, giving the sheet
                // cell that matches this element.
                int row = ctx.ContextRow + r;

                for (int c = 0; c < columns; ++c)
                {
                    int col = ctx.ContextColumn + c;
                    var dataFileName = vaFilename.GetString(r, c);
                    var compound = vaCompoundName.GetString(r, c);
                    MyCompound oCompound = ReviewSheetControl.MyBatch.GetCompound(dataFileName, compound);

                    var myResult = oCompound?.GetRelatedValue(ctx, fieldName);
                    // oCompound is replaced by the item the value navigates to, so a field that
                    // leads to another compound records that compound. If the item is not a
                    // MyCompound, null names are recorded.
                    oCompound = myResult?.NavigateItem as MyCompound;
                    FunctionContext.AddToMassHunterCoordinates(arguments.EvaluationContext, row, col, oCompound?.Sample.DataFileName, oCompound?.CompoundName);
                    // A missing compound or value yields an empty string rather than an error.
                    vaResult[r, c].SetValue(myResult?.Value ?? string.Empty, true);
                }
            }

            result.SetValue(vaResult);
        }

        public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
        {
            switch (index)
            {
                case 0:
                    return "Returned field";

                case 1:
                    return "DataFileName";

                case 2:
                    return "CompoundName";
            }

            return string.Empty;
        }

        public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            switch (index)
            {
                case 0:
                    // ResultField
                    return FunctionDescriptionCompoundFieldPrefix;

                case 1:
                case 2:
                    return "Arrays are supported";
            }

            return string.Empty;
        }

        public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            switch (index)
            {
                case 0:
                    return GetCompoundRelatedFields(ReviewSheetControl);

                case 1:
                    return new object[] { $"{nameof(MH)}.{nameof(MH.FirstDataFileName)}", $"{nameof(MH)}.{nameof(MH.DataFileName)}" };

                case 2:
                    return new object[] { $"{nameof(MH)}.{nameof(MH.CompoundName)}" };
            }

            return Array.Empty<object>();
        }

        public override ValueType GetArgumentType(Function function, int index, int argCount, int overload = 0)
        {
            switch (index)
            {
                case 0:
                    return ValueType.Text;

                case 1:
                    return (ValueType)18;

                case 2:
                    return (ValueType)18;
            }

            return ValueType.Any;
        }
    }
}

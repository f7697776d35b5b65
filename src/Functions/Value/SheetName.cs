/*
 * Formula function with no arguments that returns the name of the evaluation context's reference
 * source. Because no arguments are declared, its argument metadata methods return empty values.
 */
using System;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Functions.Value.Base;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace ReviewSheet.Functions.Value;

// value functions provide a value such as info

public class SheetName : ValueFunction
{
    public SheetName(ReviewSheetControl reviewSheetControl) : base(reviewSheetControl, "MH.SheetName", 0, 0, (FunctionAttributes)0x0800000000000003L)
    {
    }

    public override void TryEvaluate(IArguments arguments, IValue result)
    {
        var evaluationContext = arguments.EvaluationContext;
        // The name is read from the context on each evaluation, so it follows whichever source the
        // formula is evaluated against.
        result.SetValue(evaluationContext.ReferenceSource.Name);
    }

    public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
    {
        return string.Empty;
    }

    public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
    {
        return string.Empty;
    }

    public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
    {
        return Array.Empty<object>();
    }

    public override ValueType GetArgumentType(Function function, int index, int argCount, int overload = 0)
    {
        // String is reported for every index, since there are no arguments to type.
        return ValueType.String;
    }
}

/*
 * Formula function with no arguments that returns the control's file name without its folder and
 * extension. Because no arguments are declared, its argument metadata methods return empty values.
 */
using System;
using System.IO;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Functions.Value.Base;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace ReviewSheet.Functions.Value;

// value functions provide a value such as info

public class TemplateName : ValueFunction
{
    /// <summary>
    /// Kept so that the file name is read when the formula is evaluated rather than when the
    /// function is constructed.
    /// </summary>
    private readonly ReviewSheetControl _reviewSheetControl;

    public TemplateName(ReviewSheetControl reviewSheetControl
    ) : base(reviewSheetControl, "MH.TemplateName", 0, 0, (FunctionAttributes)0x0800000000000003L)
    {
        _reviewSheetControl = reviewSheetControl;
    }

    public override void TryEvaluate(IArguments arguments, IValue result)
    {
        // GetFileNameWithoutExtension drops the directory and only the last extension, so
        // reports/Review.v2.xlsx becomes Review.v2.
        result.SetValue(Path.GetFileNameWithoutExtension(_reviewSheetControl.FileName));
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
        return ValueType.String;
    }
}

// Replaces the commercial spreadsheet library: base class of the custom sheet functions.
using GrapeCity.Spreadsheet.Localization;

namespace GrapeCity.CalcEngine
{
    /// <summary>
    /// A custom function callable from formulas by its Name (case-insensitive). The engine checks the
    /// argument count against MinArgs and MaxArgs and calls Evaluate; false or an exception gives #VALUE!.
    /// </summary>
    public abstract class Function
    {
        protected Function(string name, int minArgs, int maxArgs, FunctionAttributes attributes)
        {
            Name = name;
            MinArgs = minArgs;
            MaxArgs = maxArgs;
            Attributes = attributes;
        }

        public string Name { get; }
        public int MinArgs { get; }
        public int MaxArgs { get; }
        public FunctionAttributes Attributes { get; }

        protected internal abstract bool Evaluate(IArguments arguments, IValue result);

        protected virtual string GetFunctionName(ICalcEngineLanguagePackage languagePackage)
        {
            return Name;
        }

        public virtual string GetDescription2(LanguagePackage languagePackage)
        {
            return string.Empty;
        }

        public virtual string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
        {
            return string.Empty;
        }

        public virtual string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            return string.Empty;
        }

        public virtual object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            return new object[0];
        }

        public virtual ValueType GetArgumentType(Function function, int index, int argCount, int overload = 0)
        {
            return ValueType.Any;
        }

        public virtual bool GetGroupedArguments(int index, out int lowerIndex, out int upperIndex)
        {
            lowerIndex = upperIndex = index;
            return false;
        }
    }
}

// Replaces the commercial spreadsheet library: values, arguments and errors of the calculation engine.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.CalcEngine
{
    /// <summary>
    /// Kind of an argument or result. Several names stand for one value: an omitted argument is
    /// Any = None = IllegalFormula, a cell reference is Reference = Range = Cells, an array is
    /// ValuesArray = Array = InMemoryArray, text is String = Text.
    /// </summary>
    public enum ValueType
    {
        Any = 0,
        None = 0,
        IllegalFormula = 0,
        Undefined = 0,
        Unknown = 0,
        Number = 1,
        String = 2,
        Text = 2,
        Logical = 3,
        Error = 4,
        Reference = 5,
        Range = 5,
        Cells = 5,
        ValuesArray = 6,
        Array = 6,
        InMemoryArray = 6,
        Delegate = 7,
        Object = 8,
        Empty = 9,
        ReferenceWithArguments = 10,
        AnyValue = 11,
        ArrayOrt = 12,
    }

    /// <summary>Kind of one element of a values array.</summary>
    public enum PrimitiveValueType
    {
        Empty,
        Number,
        Text,
        Logical,
        Error,
        Object,
    }

    [Flags]
    public enum FunctionAttributes : long
    {
        Default = 0,
        Volatile = 1,
        Bulk = 2,
        Caching = 4,
        Arrayable = 8,
        NoGroup = 16,
    }

    /// <summary>An error value such as #N/A; shown by its text.</summary>
    public sealed class CalcError
    {
        public static readonly CalcError NotApplicable = new CalcError("#N/A");
        public static readonly CalcError NotRecognized = new CalcError("#NAME?");
        public static readonly CalcError Value = new CalcError("#VALUE!");
        public static readonly CalcError Reference = new CalcError("#REF!");
        public static readonly CalcError Division = new CalcError("#DIV/0!");
        public static readonly CalcError Number = new CalcError("#NUM!");
        public static readonly CalcError Null = new CalcError("#NULL!");
        public static readonly CalcError Spill = new CalcError("#SPILL!");
        public static readonly CalcError Calc = new CalcError("#CALC!");

        private CalcError(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public override string ToString() => Text;

        internal static CalcError Parse(string text)
        {
            foreach (var e in new[] { NotApplicable, NotRecognized, Value, Reference, Division, Number, Null, Spill, Calc })
            {
                if (string.Equals(e.Text, text, StringComparison.OrdinalIgnoreCase))
                    return e;
            }
            return Value;
        }
    }

    public interface IReadonlyPrimitiveValue
    {
        string GetText(IEvaluationContext context, bool convert = true);
        double GetNumber(IEvaluationContext context, bool convert = true);
        bool GetLogical(IEvaluationContext context, bool convert = true);
        object GetValue(IEvaluationContext context, bool convert = true);
    }

    public interface IPrimitiveValue : IReadonlyPrimitiveValue
    {
        PrimitiveValueType ValueType { get; }
        void SetValue(object value);
        void SetValue(object value, bool convert);
    }

    public interface IValuesArray
    {
        int RowCount { get; }
        int ColumnCount { get; }
        IPrimitiveValue this[int row, int column] { get; }
    }

    public interface IValue : IReadonlyPrimitiveValue
    {
        ValueType ValueType { get; }
        int GetRowCount(IEvaluationContext context);
        int GetColumnCount(IEvaluationContext context);
        IValuesArray GetValuesArray();
        IReferenceSource GetReferenceSource(IEvaluationContext context);
        RangeReference GetReference(IEvaluationContext context);
        LambdaDelegate GetDelegate();
        IValuesArray CreateValuesArray(int rows, int columns);
        void SetValue(object value);
        void SetValue(object value, bool convert);
        void SetValue(IEvaluationContext context, object value);
    }

    public interface IArguments
    {
        IEvaluationContext EvaluationContext { get; }
        int Count { get; }
        IValue this[int index] { get; }
    }

    /// <summary>A sheet whose cells formulas can read.</summary>
    public interface IReferenceSource
    {
        string Name { get; }
        void GetValue(IEvaluationContext context, int row, int column, int row2, int column2, IValuesArray target, bool convert);
        void GetValue(IEvaluationContext context, int row, int column, IValue target);
    }

    public interface IEvaluationContext
    {
        IReferenceSource ReferenceSource { get; }
        int ContextRow { get; }
        int ContextColumn { get; }
        int ArrayRowOffset { get; }
        int ArrayColumnOffset { get; }
        void Evaluate(LambdaDelegate lambda, IValue result);
    }

    public interface ICalcEngineLanguagePackage
    {
    }

    /// <summary>Marker of an omitted argument.</summary>
    internal sealed class Missing
    {
        public static readonly Missing Instance = new Missing();
    }

    /// <summary>A rectangle of cells on a sheet, as a formula value.</summary>
    internal sealed class RefValue
    {
        public RefValue(IReferenceSource sheet, int row, int column, int row2, int column2)
        {
            Sheet = sheet;
            Row = Math.Min(row, row2);
            Column = Math.Min(column, column2);
            Row2 = Math.Max(row, row2);
            Column2 = Math.Max(column, column2);
        }

        public IReferenceSource Sheet;
        public int Row, Column, Row2, Column2;
        public int RowCount => Row2 - Row + 1;
        public int ColumnCount => Column2 - Column + 1;
    }

    /// <summary>A LAMBDA value: parameter slots and a body evaluated by IEvaluationContext.Evaluate.</summary>
    public sealed class LambdaDelegate
    {
        internal LambdaDelegate(IList<string> names, object body, IDictionary<string, CalcValue> closure)
        {
            foreach (var n in names)
                Parameters.Add(new LambdaParameter(n));
            Body = body;
            Closure = closure;
        }

        internal readonly List<LambdaParameter> Parameters = new List<LambdaParameter>();
        internal readonly object Body;
        internal readonly IDictionary<string, CalcValue> Closure;

        public LambdaParameter this[int index] => Parameters[index];
    }

    public sealed class LambdaParameter
    {
        internal LambdaParameter(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        public IValue Value { get; } = new CalcValue();
    }

    /// <summary>A rectangular array of values.</summary>
    internal sealed class ValuesArray : IValuesArray
    {
        private readonly CalcValue[,] _items;
        private readonly CalcValue _outside = new CalcValue();

        public ValuesArray(int rows, int columns)
        {
            RowCount = Math.Max(0, rows);
            ColumnCount = Math.Max(0, columns);
            _items = new CalcValue[RowCount, ColumnCount];
            for (int r = 0; r < RowCount; r++)
                for (int c = 0; c < ColumnCount; c++)
                    _items[r, c] = new CalcValue();
        }

        public int RowCount { get; }
        public int ColumnCount { get; }

        /// <summary>Writes outside the array go nowhere; reads outside give an empty value.</summary>
        public IPrimitiveValue this[int row, int column] => At(row, column);

        internal CalcValue At(int row, int column)
        {
            if (row < 0 || column < 0 || row >= RowCount || column >= ColumnCount)
                return _outside;
            return _items[row, column];
        }

        /// <summary>The raw value at (row, column), a 1-row or 1-column array repeating along its single line.</summary>
        internal object Broadcast(int row, int column)
        {
            if (RowCount == 1) row = 0;
            if (ColumnCount == 1) column = 0;
            if (row >= RowCount || column >= ColumnCount)
                return CalcError.NotApplicable;
            return _items[row, column].Raw;
        }
    }

    /// <summary>
    /// The one value class of the engine: a number (double), text, logical, CalcError, empty (null),
    /// a cell reference, a values array, a LAMBDA or any other object set by a function.
    /// </summary>
    public sealed class CalcValue : IValue, IPrimitiveValue
    {
        internal object Raw;

        public CalcValue()
        {
        }

        public CalcValue(object value)
        {
            SetValue(value);
        }

        public ValueType ValueType
        {
            get
            {
                switch (Raw)
                {
                    case null: return ValueType.Empty;
                    case Missing _: return ValueType.Any;
                    case double _: return ValueType.Number;
                    case DateTime _: return ValueType.Number;
                    case string _: return ValueType.String;
                    case bool _: return ValueType.Logical;
                    case CalcError _: return ValueType.Error;
                    case RefValue _: return ValueType.Reference;
                    case ValuesArray _: return ValueType.ValuesArray;
                    case LambdaDelegate _: return ValueType.Delegate;
                    default: return ValueType.Object;
                }
            }
        }

        PrimitiveValueType IPrimitiveValue.ValueType
        {
            get
            {
                switch (Scalar(Raw))
                {
                    case null: return PrimitiveValueType.Empty;
                    case Missing _: return PrimitiveValueType.Empty;
                    case double _: return PrimitiveValueType.Number;
                    case DateTime _: return PrimitiveValueType.Number;
                    case string _: return PrimitiveValueType.Text;
                    case bool _: return PrimitiveValueType.Logical;
                    case CalcError _: return PrimitiveValueType.Error;
                    default: return PrimitiveValueType.Object;
                }
            }
        }

        public object GetValue(IEvaluationContext context, bool convert = true)
        {
            var v = Scalar(Raw);
            return v is Missing ? null : v;
        }

        public string GetText(IEvaluationContext context, bool convert = true) => ToText(Scalar(Raw));

        public double GetNumber(IEvaluationContext context, bool convert = true) => ToNumber(Scalar(Raw));

        public bool GetLogical(IEvaluationContext context, bool convert = true) => ToLogical(Scalar(Raw));

        public int GetRowCount(IEvaluationContext context)
        {
            switch (Raw)
            {
                case RefValue r: return r.RowCount;
                case ValuesArray a: return a.RowCount;
                default: return 1;
            }
        }

        public int GetColumnCount(IEvaluationContext context)
        {
            switch (Raw)
            {
                case RefValue r: return r.ColumnCount;
                case ValuesArray a: return a.ColumnCount;
                default: return 1;
            }
        }

        public IValuesArray GetValuesArray() => ToArray(Raw);

        public IReferenceSource GetReferenceSource(IEvaluationContext context) => (Raw as RefValue)?.Sheet;

        public RangeReference GetReference(IEvaluationContext context)
        {
            return Raw is RefValue r ? new RangeReference(r.Row, r.Column, r.Row2, r.Column2) : RangeReference.Empty;
        }

        public LambdaDelegate GetDelegate() => Raw as LambdaDelegate;

        public IValuesArray CreateValuesArray(int rows, int columns) => new ValuesArray(rows, columns);

        public void SetValue(object value) => Raw = Normalize(value);

        public void SetValue(object value, bool convert) => Raw = Normalize(value);

        public void SetValue(IEvaluationContext context, object value) => Raw = Normalize(value);

        public override string ToString() => ToText(Scalar(Raw));

        // ---- conversions shared by the engine ----

        internal static object Normalize(object value)
        {
            switch (value)
            {
                case CalcValue v: return v.Raw;
                case IValue v: return v.GetValue(null);
                case IPrimitiveValue p: return p.GetValue(null);
                case DBNull _: return null;
                case byte _:
                case sbyte _:
                case short _:
                case ushort _:
                case int _:
                case uint _:
                case long _:
                case ulong _:
                case float _:
                case decimal _:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                default: return value;
            }
        }

        /// <summary>The single value behind a reference (its top-left cell) or an array (its first element).</summary>
        internal static object Scalar(object raw)
        {
            switch (raw)
            {
                case RefValue r:
                    var target = new CalcValue();
                    r.Sheet.GetValue(null, r.Row, r.Column, target);
                    return target.Raw;
                case ValuesArray a:
                    return a.RowCount > 0 && a.ColumnCount > 0 ? a.At(0, 0).Raw : null;
                default:
                    return raw;
            }
        }

        internal static ValuesArray ToArray(object raw)
        {
            switch (raw)
            {
                case ValuesArray a:
                    return a;
                case RefValue r:
                    var array = new ValuesArray(r.RowCount, r.ColumnCount);
                    r.Sheet.GetValue(null, r.Row, r.Column, r.Row2, r.Column2, array, true);
                    return array;
                default:
                    var one = new ValuesArray(1, 1);
                    one.At(0, 0).Raw = raw is Missing ? null : raw;
                    return one;
            }
        }

        internal static string ToText(object v)
        {
            switch (v)
            {
                case null: return string.Empty;
                case Missing _: return string.Empty;
                case string s: return s;
                case bool b: return b ? "TRUE" : "FALSE";
                // Excel turns a number into text with at most 15 significant digits, so 0.1+0.2
                // joined to "" gives "0.3". double.ToString here can keep more digits and give
                // "0.30000000000000004".
                case double d: return d.ToString(CultureInfo.CurrentCulture);
                default: return Convert.ToString(v, CultureInfo.CurrentCulture);
            }
        }

        internal static double ToNumber(object v)
        {
            switch (v)
            {
                case double d: return d;
                case bool b: return b ? 1 : 0;
                case DateTime t: return t.ToOADate();
                case string s:
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out var n)
                        || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out n))
                        return n;
                    return 0;
                case IConvertible c:
                    try { return Convert.ToDouble(c, CultureInfo.InvariantCulture); } catch { return 0; }
                default: return 0;
            }
        }

        internal static bool ToLogical(object v)
        {
            switch (v)
            {
                case bool b: return b;
                case double d: return d != 0;
                case string s: return string.Equals(s.Trim(), "TRUE", StringComparison.OrdinalIgnoreCase);
                default: return false;
            }
        }
    }
}

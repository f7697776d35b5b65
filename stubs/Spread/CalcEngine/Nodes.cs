// Replaces the commercial spreadsheet library: formula syntax tree built from ClosedXML.Parser and its evaluation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ClosedXML.Parser;

namespace GrapeCity.CalcEngine
{
    internal abstract class Node
    {
        public abstract object Eval(EvalContext ctx);
    }

    internal sealed class ConstNode : Node
    {
        public ConstNode(object value)
        {
            Value = value;
        }

        public readonly object Value;

        public override object Eval(EvalContext ctx) => Value;
    }

    internal sealed class ArrayNode : Node
    {
        private readonly int _rows, _columns;
        private readonly IReadOnlyList<object> _elements;

        public ArrayNode(int rows, int columns, IReadOnlyList<object> elements)
        {
            _rows = rows;
            _columns = columns;
            _elements = elements;
        }

        public override object Eval(EvalContext ctx)
        {
            var array = new ValuesArray(_rows, _columns);
            for (int i = 0; i < _elements.Count; i++)
                array.At(i / _columns, i % _columns).Raw = _elements[i];
            return array;
        }
    }

    internal sealed class RefNode : Node
    {
        private readonly string _sheet;
        private readonly ReferenceArea _area;

        public RefNode(string sheet, ReferenceArea area)
        {
            _sheet = sheet;
            _area = area;
        }

        public override object Eval(EvalContext ctx)
        {
            var sheet = _sheet == null ? ctx.Sheet : ctx.Engine.SheetByName(_sheet);
            if (sheet == null)
                return CalcError.Reference;
            var first = _area.First;
            var second = _area.Second;
            int row = first.RowType == ReferenceAxisType.None ? 0 : first.RowValue - 1;
            int column = first.ColumnType == ReferenceAxisType.None ? 0 : first.ColumnValue - 1;
            int row2 = second.RowType == ReferenceAxisType.None ? sheet.RowCount - 1 : second.RowValue - 1;
            int column2 = second.ColumnType == ReferenceAxisType.None ? sheet.ColumnCount - 1 : second.ColumnValue - 1;
            if (row < 0 || column < 0 || row2 < 0 || column2 < 0)
                return CalcError.Reference;
            return new RefValue(sheet, row, column, row2, column2);
        }
    }

    internal sealed class NameNode : Node
    {
        public NameNode(string sheet, string name)
        {
            Sheet = sheet;
            Name = name;
        }

        public readonly string Sheet;
        public readonly string Name;

        public override object Eval(EvalContext ctx) => ctx.Engine.EvaluateName(Sheet, Name, ctx);
    }

    internal sealed class FuncNode : Node
    {
        public FuncNode(string name, IReadOnlyList<Node> args)
        {
            Name = name;
            Args = args;
        }

        public readonly string Name;
        public readonly IReadOnlyList<Node> Args;

        public override object Eval(EvalContext ctx) => ctx.Engine.Call(Name, Args, ctx);
    }

    internal sealed class UnaryNode : Node
    {
        private readonly UnaryOperation _op;
        private readonly Node _operand;

        public UnaryNode(UnaryOperation op, Node operand)
        {
            _op = op;
            _operand = operand;
        }

        public override object Eval(EvalContext ctx)
        {
            var v = _operand.Eval(ctx);
            switch (_op)
            {
                case UnaryOperation.Minus:
                    return Operators.Map(v, x => Operators.Number(x, n => -n));
                case UnaryOperation.Percent:
                    return Operators.Map(v, x => Operators.Number(x, n => n / 100));
                case UnaryOperation.Plus:
                    return v;
                // Excel instead reduces a multi-cell range under @ to the one cell in the
                // formula's own row or column, and a trailing # there names the whole spill range
                // of the formula it points at; this stub does neither.
                default:
                    // Implicit intersection and spill operator: the value itself.
                    return v;
            }
        }
    }

    internal sealed class BinaryNode : Node
    {
        private readonly BinaryOperation _op;
        private readonly Node _left, _right;

        public BinaryNode(BinaryOperation op, Node left, Node right)
        {
            _op = op;
            _left = left;
            _right = right;
        }

        public override object Eval(EvalContext ctx)
        {
            var a = _left.Eval(ctx);
            var b = _right.Eval(ctx);
            if (_op == BinaryOperation.Range)
            {
                if (a is RefValue ra && b is RefValue rb && ra.Sheet == rb.Sheet)
                {
                    return new RefValue(ra.Sheet, Math.Min(ra.Row, rb.Row), Math.Min(ra.Column, rb.Column),
                        Math.Max(ra.Row2, rb.Row2), Math.Max(ra.Column2, rb.Column2));
                }
                return CalcError.Value;
            }
            // Excel returns the overlap of two ranges for the space operator and joins them for
            // the comma operator; this stub gives #VALUE! for both.
            if (_op == BinaryOperation.Union || _op == BinaryOperation.Intersection)
                return CalcError.Value;
            return Operators.Map2(a, b, (x, y) => Operators.Apply(_op, x, y));
        }
    }

    /// <summary>Scalar operators, applied element by element to arrays and multi-cell references.</summary>
    internal static class Operators
    {
        private static bool IsArray(object v) => v is ValuesArray || v is RefValue r && (r.RowCount > 1 || r.ColumnCount > 1);

        public static object Map(object v, Func<object, object> f)
        {
            if (!IsArray(v))
                return f(CalcValue.Scalar(v));
            var a = CalcValue.ToArray(v);
            var result = new ValuesArray(a.RowCount, a.ColumnCount);
            for (int r = 0; r < a.RowCount; r++)
                for (int c = 0; c < a.ColumnCount; c++)
                    result.At(r, c).Raw = f(a.At(r, c).Raw);
            return result;
        }

        public static object Map2(object x, object y, Func<object, object, object> f)
        {
            if (!IsArray(x) && !IsArray(y))
                return f(CalcValue.Scalar(x), CalcValue.Scalar(y));
            var a = CalcValue.ToArray(x);
            var b = CalcValue.ToArray(y);
            var rows = Math.Max(a.RowCount, b.RowCount);
            var columns = Math.Max(a.ColumnCount, b.ColumnCount);
            var result = new ValuesArray(rows, columns);
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    result.At(r, c).Raw = f(a.Broadcast(r, c), b.Broadcast(r, c));
            return result;
        }

        public static object Number(object v, Func<double, object> f)
        {
            if (v is CalcError)
                return v;
            if (!TryNumber(v, out var n))
                return CalcError.Value;
            return f(n);
        }

        private static bool TryNumber(object v, out double n)
        {
            switch (v)
            {
                case null:
                case Missing _:
                    n = 0;
                    return true;
                case string s:
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out n);
                case double _:
                case bool _:
                case DateTime _:
                    n = CalcValue.ToNumber(v);
                    return true;
                default:
                    n = 0;
                    return false;
            }
        }

        public static object Apply(BinaryOperation op, object x, object y)
        {
            if (x is CalcError) return x;
            if (y is CalcError) return y;
            switch (op)
            {
                case BinaryOperation.Concat:
                    return CalcValue.ToText(x) + CalcValue.ToText(y);
                case BinaryOperation.Equal: return Compare(x, y) == 0;
                case BinaryOperation.NotEqual: return Compare(x, y) != 0;
                case BinaryOperation.LessThan: return Compare(x, y) < 0;
                case BinaryOperation.LessOrEqualThan: return Compare(x, y) <= 0;
                case BinaryOperation.GreaterThan: return Compare(x, y) > 0;
                case BinaryOperation.GreaterOrEqualThan: return Compare(x, y) >= 0;
            }
            if (!TryNumber(x, out var a) || !TryNumber(y, out var b))
                return CalcError.Value;
            switch (op)
            {
                case BinaryOperation.Addition: return a + b;
                case BinaryOperation.Subtraction: return a - b;
                case BinaryOperation.Multiplication: return a * b;
                case BinaryOperation.Division: return b == 0 ? (object)CalcError.Division : a / b;
                case BinaryOperation.Power: return Math.Pow(a, b);
                default: return CalcError.Value;
            }
        }

        /// <summary>Excel order: numbers before text before logicals; text compares without case; empty is 0 or "".</summary>
        private static int Compare(object x, object y)
        {
            if (x == null || x is Missing) x = y is string ? (object)string.Empty : y is bool ? (object)false : 0.0;
            if (y == null || y is Missing) y = x is string ? (object)string.Empty : x is bool ? (object)false : 0.0;
            int Rank(object v) => v is bool ? 2 : v is string ? 1 : 0;
            var rx = Rank(x);
            var ry = Rank(y);
            if (rx != ry)
                return rx.CompareTo(ry);
            switch (rx)
            {
                case 2: return ((bool)x).CompareTo((bool)y);
                case 1: return string.Compare((string)x, (string)y, StringComparison.CurrentCultureIgnoreCase);
                default: return CalcValue.ToNumber(x).CompareTo(CalcValue.ToNumber(y));
            }
        }
    }

    /// <summary>Builds the syntax tree through ClosedXML.Parser.</summary>
    internal sealed class NodeFactory : IAstFactory<object, Node, object>
    {
        private static readonly NodeFactory Instance = new NodeFactory();

        /// <summary>Parses A1 formula text (without "="); text that does not parse evaluates to #NAME?.</summary>
        public static Node Parse(string formula)
        {
            try
            {
                return FormulaParser<object, Node, object>.CellFormulaA1(formula, null, Instance);
            }
            catch (Exception)
            {
                var commas = ReplaceListSeparator(formula);
                if (commas != formula)
                {
                    try
                    {
                        return FormulaParser<object, Node, object>.CellFormulaA1(commas, null, Instance);
                    }
                    catch (Exception)
                    {
                    }
                }
                return new ConstNode(CalcError.NotRecognized);
            }
        }

        /// <summary>Formulas written with ";" as the list separator: ";" outside strings becomes ",".</summary>
        private static string ReplaceListSeparator(string formula)
        {
            var chars = formula.ToCharArray();
            bool inString = false;
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == '"')
                    inString = !inString;
                else if (!inString && chars[i] == ';')
                    chars[i] = ',';
            }
            return new string(chars);
        }

        public object LogicalValue(object context, SymbolRange range, bool value) => value;

        public object NumberValue(object context, SymbolRange range, double value) => value;

        public object TextValue(object context, SymbolRange range, string text) => text;

        public object ErrorValue(object context, SymbolRange range, ReadOnlySpan<char> error) => CalcError.Parse(error.ToString());

        public Node ArrayNode(object context, SymbolRange range, int rows, int columns, IReadOnlyList<object> elements) => new ArrayNode(rows, columns, elements);

        public Node BlankNode(object context, SymbolRange range) => new ConstNode(Missing.Instance);

        public Node LogicalNode(object context, SymbolRange range, bool value) => new ConstNode(value);

        public Node ErrorNode(object context, SymbolRange range, ReadOnlySpan<char> error) => new ConstNode(CalcError.Parse(error.ToString()));

        public Node NumberNode(object context, SymbolRange range, double value) => new ConstNode(value);

        public Node TextNode(object context, SymbolRange range, string text) => new ConstNode(text);

        public Node Reference(object context, SymbolRange range, ReferenceArea reference) => new RefNode(null, reference);

        public Node SheetReference(object context, SymbolRange range, string sheet, ReferenceArea reference) => new RefNode(sheet, reference);

        public Node BangReference(object context, SymbolRange range, ReferenceArea reference) => new RefNode(null, reference);

        /// <summary>
        /// Excel reads a reference that spans several sheets across every sheet in the span; this
        /// stub gives #REF! instead.
        /// </summary>
        public Node Reference3D(object context, SymbolRange range, string firstSheet, string lastSheet, ReferenceArea reference) => new ConstNode(CalcError.Reference);

        /// <summary>
        /// References into other workbooks are not followed in this stub: they give #REF! here, and
        /// #NAME? for external functions and names, where Excel reads the linked workbook.
        /// </summary>
        public Node ExternalSheetReference(object context, SymbolRange range, int workbookIndex, string sheet, ReferenceArea reference) => new ConstNode(CalcError.Reference);

        public Node ExternalReference3D(object context, SymbolRange range, int workbookIndex, string firstSheet, string lastSheet, ReferenceArea reference) => new ConstNode(CalcError.Reference);

        public Node Function(object context, SymbolRange range, ReadOnlySpan<char> functionName, IReadOnlyList<Node> arguments) => new FuncNode(functionName.ToString(), arguments);

        public Node Function(object context, SymbolRange range, string sheetName, ReadOnlySpan<char> functionName, IReadOnlyList<Node> arguments) => new FuncNode(functionName.ToString(), arguments);

        public Node ExternalFunction(object context, SymbolRange range, int workbookIndex, string sheetName, ReadOnlySpan<char> functionName, IReadOnlyList<Node> arguments) => new ConstNode(CalcError.NotRecognized);

        public Node ExternalFunction(object context, SymbolRange range, int workbookIndex, ReadOnlySpan<char> functionName, IReadOnlyList<Node> arguments) => new ConstNode(CalcError.NotRecognized);

        public Node CellFunction(object context, SymbolRange range, RowCol cell, IReadOnlyList<Node> arguments) => new ConstNode(CalcError.NotRecognized);

        /// <summary>
        /// Table references give #REF! in this stub, where Excel resolves them to the table's rows
        /// and columns.
        /// </summary>
        public Node StructureReference(object context, SymbolRange range, StructuredReferenceArea area, string firstColumn, string lastColumn) => new ConstNode(CalcError.Reference);

        public Node StructureReference(object context, SymbolRange range, string table, StructuredReferenceArea area, string firstColumn, string lastColumn) => new ConstNode(CalcError.Reference);

        public Node ExternalStructureReference(object context, SymbolRange range, int workbookIndex, string table, StructuredReferenceArea area, string firstColumn, string lastColumn) => new ConstNode(CalcError.Reference);

        public Node Name(object context, SymbolRange range, string name) => new NameNode(null, name);

        public Node SheetName(object context, SymbolRange range, string sheet, string name) => new NameNode(sheet, name);

        public Node BangName(object context, SymbolRange range, string name) => new NameNode(null, name);

        public Node ExternalName(object context, SymbolRange range, int workbookIndex, string name) => new ConstNode(CalcError.NotRecognized);

        public Node ExternalSheetName(object context, SymbolRange range, int workbookIndex, string sheet, string name) => new ConstNode(CalcError.NotRecognized);

        public Node BinaryNode(object context, SymbolRange range, BinaryOperation operation, Node leftNode, Node rightNode) => new BinaryNode(operation, leftNode, rightNode);

        public Node Unary(object context, SymbolRange range, UnaryOperation operation, Node node) => new UnaryNode(operation, node);

        public Node Nested(object context, SymbolRange range, Node node) => node;
    }
}

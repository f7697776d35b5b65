// Replaces the commercial spreadsheet library: the calculation engine (formulas parsed by ClosedXML.Parser).
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Spreadsheet;

namespace GrapeCity.CalcEngine
{
    /// <summary>
    /// Evaluates A1 formulas of a workbook: references, names, constants, operators, LAMBDA and the
    /// registered custom functions. A cell's formula is evaluated when its value is read and is stale
    /// (the workbook changed since); array results spill into the cells beside the formula.
    /// </summary>
    public class CalculationEngine
    {
        private readonly Workbook _book;
        private readonly Dictionary<string, Function> _functions = new Dictionary<string, Function>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Node> _parsed = new Dictionary<string, Node>();

        internal CalculationEngine(Workbook book)
        {
            _book = book;
        }

        /// <summary>The context of the last Evaluate call.</summary>
        public IEvaluationContext EvaluationContext { get; private set; }

        /// <summary>Evaluates formula text as if it stood in the given cell; the cell itself is not changed.</summary>
        public IValue Evaluate(string formula, IWorksheet sheet, GrapeCity.Spreadsheet.CellReference cell)
        {
            var ctx = new EvalContext(this, (Worksheet)sheet, Math.Max(0, cell.Row), Math.Max(0, cell.Column), 0, 0, null);
            EvaluationContext = ctx;
            var result = new CalcValue();
            result.Raw = Eval(Parse(formula), ctx);
            return result;
        }

        internal void AddFunction(Function function)
        {
            _functions[function.Name] = function;
            _book.Changed(true);
        }

        internal IEnumerable<Function> Functions => _functions.Values;

        internal Function FindFunction(string name)
        {
            _functions.TryGetValue(name, out var f);
            return f;
        }

        // ---- cells ----

        internal void EnsureEvaluated(Worksheet sheet, int row, int column, CellData cell)
        {
            if (cell.Formula == null || cell.Generation == _book.Generation || cell.Evaluating)
            {
                return;
            }
            cell.Evaluating = true;
            try
            {
                Compute(sheet, row, column, cell);
            }
            catch (Exception)
            {
                cell.Value = CalcError.Value;
            }
            finally
            {
                cell.Evaluating = false;
                cell.Generation = _book.Generation;
            }
        }

        private void Compute(Worksheet sheet, int row, int column, CellData cell)
        {
            if (cell.Parsed == null)
                cell.Parsed = Parse(cell.Formula);
            var node = (Node)cell.Parsed;

            if (!cell.ArrayRange.IsEmpty())
            {
                var a = cell.ArrayRange;
                int rowOffset = row - a.Row, columnOffset = column - a.Column;
                object arrayResult;
                if (node is FuncNode f && FindFunction(f.Name) is Function fn && (fn.Attributes & FunctionAttributes.Arrayable) != 0)
                {
                    arrayResult = Eval(node, new EvalContext(this, sheet, a.Row, a.Column, rowOffset, columnOffset, null));
                }
                else
                {
                    var anchor = sheet.Find(a.Row, a.Column);
                    if (anchor != null && anchor.ArrayGeneration == _book.Generation)
                    {
                        arrayResult = anchor.ArrayResult;
                    }
                    else
                    {
                        arrayResult = Eval(node, new EvalContext(this, sheet, a.Row, a.Column, 0, 0, null));
                        if (anchor != null)
                        {
                            anchor.ArrayResult = arrayResult;
                            anchor.ArrayGeneration = _book.Generation;
                        }
                    }
                }
                cell.Value = Element(arrayResult, rowOffset, columnOffset);
                return;
            }

            var result = Materialize(Eval(node, new EvalContext(this, sheet, row, column, 0, 0, null)));
            if (result is ValuesArray array)
            {
                Spill(sheet, row, column, cell, array);
            }
            else
            {
                sheet.ClearSpill(row, column, cell);
                cell.Value = result;
            }
        }

        private static object Element(object result, int row, int column)
        {
            if (result is RefValue || result is ValuesArray)
                return CalcValue.ToArray(result).Broadcast(row, column);
            return Materialize(result);
        }

        /// <summary>A value fit for a cell: a one-cell reference becomes its value, a larger one an array.</summary>
        private static object Materialize(object value)
        {
            switch (value)
            {
                case RefValue r when r.RowCount == 1 && r.ColumnCount == 1:
                    return CalcValue.Scalar(r);
                case RefValue r:
                    return CalcValue.ToArray(r);
                case Missing _:
                    return null;
                case LambdaDelegate _:
                    return CalcError.Calc;
                default:
                    return value;
            }
        }

        private void Spill(Worksheet sheet, int row, int column, CellData cell, ValuesArray array)
        {
            var before = cell.SpillRange;
            sheet.ClearSpill(row, column, cell);
            if (array.RowCount == 0 || array.ColumnCount == 0)
            {
                cell.Value = null;
                cell.SpillRange = new Reference(row, column, row, column);
                return;
            }
            var area = new Reference(row, column, row + array.RowCount - 1, column + array.ColumnCount - 1);
            for (int r = area.Row; r <= area.Row2; r++)
            {
                for (int c = area.Column; c <= area.Column2; c++)
                {
                    if (r == row && c == column)
                        continue;
                    var blocked = sheet.Find(r, c)?.HasContent == true;
                    if (!blocked && sheet.SpillOwner.TryGetValue((r, c), out var owner))
                    {
                        var other = sheet.Find(owner.Item1, owner.Item2);
                        blocked = other != null && other.Generation == _book.Generation && !other.Evaluating;
                    }
                    if (blocked)
                    {
                        cell.Value = CalcError.Spill;
                        return;
                    }
                }
            }
            cell.Value = array.At(0, 0).Raw;
            cell.SpillRange = area;
            if (area.Row2 >= sheet.RowCount)
                sheet.RowCount = area.Row2 + 1;
            if (area.Column2 >= sheet.ColumnCount)
                sheet.ColumnCount = area.Column2 + 1;
            for (int r = area.Row; r <= area.Row2; r++)
            {
                for (int c = area.Column; c <= area.Column2; c++)
                {
                    if (r == row && c == column)
                        continue;
                    _book.SpillGrew |= !before.Contains(r, c);
                    sheet.SpillOwner[(r, c)] = (row, column);
                    sheet.SpillValues[(r, c)] = array.At(r - row, c - column).Raw;
                }
            }
        }

        // ---- parsing ----

        internal Node Parse(string formula)
        {
            formula = (formula ?? string.Empty).Trim();
            if (formula.StartsWith("="))
                formula = formula.Substring(1);
            if (_parsed.TryGetValue(formula, out var node))
                return node;
            node = NodeFactory.Parse(formula);
            _parsed[formula] = node;
            return node;
        }

        // ---- evaluation ----

        internal object Eval(Node node, EvalContext ctx)
        {
            return node.Eval(ctx);
        }

        internal object EvaluateName(string sheetName, string name, EvalContext ctx)
        {
            if (sheetName == null && ctx.Bindings != null && ctx.Bindings.TryGetValue(name, out var bound))
                return bound.Raw;
            var sheet = sheetName == null ? ctx.Sheet : _book.Sheet(sheetName);
            string refersTo = null;
            if (sheet != null && sheet.CustomNames.TryGetValue(name, out var local))
                refersTo = local;
            else if (sheetName == null && _book.NameTable.TryGetValue(name, out var global))
                refersTo = global;
            if (refersTo == null || ctx.Depth > 30)
                return CalcError.NotRecognized;
            return Parse(refersTo).Eval(ctx.Nested());
        }

        internal object Call(string name, IReadOnlyList<Node> args, EvalContext ctx)
        {
            if (name.StartsWith("_xlfn.", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(6);
            if (string.Equals(name, "LAMBDA", StringComparison.OrdinalIgnoreCase))
            {
                if (args.Count == 0 || args.Take(args.Count - 1).Any(a => !(a is NameNode n) || n.Sheet != null))
                    return CalcError.Value;
                var names = args.Take(args.Count - 1).Select(a => ((NameNode)a).Name).ToList();
                return new LambdaDelegate(names, args[args.Count - 1], ctx.Bindings);
            }
            var function = FindFunction(name);
            if (function == null)
                return CalcError.NotRecognized;
            if (args.Count < function.MinArgs || args.Count > function.MaxArgs)
                return CalcError.Value;

            var values = args.Select(a => new CalcValue { Raw = a.Eval(ctx) }).ToList();
            var result = new CalcValue();
            try
            {
                if (!function.Evaluate(new Arguments(ctx, values), result))
                    return CalcError.Value;
            }
            catch (Exception)
            {
                return CalcError.Value;
            }
            return result.Raw;
        }

        internal object CallLambda(LambdaDelegate lambda, EvalContext ctx)
        {
            var bindings = lambda.Closure == null
                ? new Dictionary<string, CalcValue>(StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, CalcValue>(lambda.Closure, StringComparer.OrdinalIgnoreCase);
            foreach (var p in lambda.Parameters)
                bindings[p.Name] = new CalcValue { Raw = ((CalcValue)p.Value).Raw };
            return ((Node)lambda.Body).Eval(ctx.WithBindings(bindings));
        }

        internal Worksheet SheetByName(string name) => _book.Sheet(name);
    }

    internal sealed class Arguments : IArguments
    {
        private readonly List<CalcValue> _values;

        public Arguments(IEvaluationContext context, List<CalcValue> values)
        {
            EvaluationContext = context;
            _values = values;
        }

        public IEvaluationContext EvaluationContext { get; }

        public int Count => _values.Count;

        /// <summary>An omitted argument answers as Any with a 1 x 1 value.</summary>
        public IValue this[int index] => index < _values.Count ? _values[index] : new CalcValue { Raw = Missing.Instance };
    }

    internal sealed class EvalContext : IEvaluationContext
    {
        public EvalContext(CalculationEngine engine, Worksheet sheet, int row, int column, int rowOffset, int columnOffset,
            Dictionary<string, CalcValue> bindings)
        {
            Engine = engine;
            Sheet = sheet;
            ContextRow = row;
            ContextColumn = column;
            ArrayRowOffset = rowOffset;
            ArrayColumnOffset = columnOffset;
            Bindings = bindings;
        }

        public readonly CalculationEngine Engine;
        public readonly Worksheet Sheet;
        public Dictionary<string, CalcValue> Bindings;
        public int Depth;

        public IReferenceSource ReferenceSource => Sheet;
        public int ContextRow { get; }
        public int ContextColumn { get; }
        public int ArrayRowOffset { get; }
        public int ArrayColumnOffset { get; }

        public void Evaluate(LambdaDelegate lambda, IValue result)
        {
            result.SetValue(Engine.CallLambda(lambda, this));
        }

        public EvalContext Nested()
        {
            var c = (EvalContext)MemberwiseClone();
            c.Depth++;
            return c;
        }

        public EvalContext WithBindings(Dictionary<string, CalcValue> bindings)
        {
            var c = Nested();
            c.Bindings = bindings;
            return c;
        }
    }
}

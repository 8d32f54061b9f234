// Stand-in for DevExpress Data (DevExpress.Data.Filtering): not served by any registry here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Builds criteria trees and evaluates them directly against objects. Each operator's Evaluate
    /// walks its operands, and properties are read by reflection or through
    /// PersistentBase.GetMemberValue. CriteriaEvaluator compares and does arithmetic with int,
    /// decimal and double promotion. Custom functions sit in one static, case-insensitive registry
    /// that both the parser and evaluation consult. Far fewer operators and functions exist here
    /// than in DevExpress, which also has string functions, aggregates, In and Between.
    /// </summary>
    public enum FunctionCategory { All }
    public interface ICustomFunctionOperator
    {
        string Name { get; }
        object Evaluate(params object[] operands);
    }
    public interface ICustomFunctionOperatorBrowsable : ICustomFunctionOperator
    {
        bool IsValidOperandCount(int count);
    }

    public class CriteriaParserException : Exception { public CriteriaParserException(string m) : base(m) { } }
    public class InvalidPropertyPathException : Exception { public InvalidPropertyPathException(string m) : base(m) { } }

    public abstract class CriteriaOperator
    {
        static readonly Dictionary<string, ICustomFunctionOperator> customFunctions = new Dictionary<string, ICustomFunctionOperator>(StringComparer.OrdinalIgnoreCase);
        public static void RegisterCustomFunction(ICustomFunctionOperator function) { lock (customFunctions) customFunctions[function.Name] = function; }
        public static ICustomFunctionOperator GetCustomFunction(string name) { lock (customFunctions) return customFunctions.TryGetValue(name, out var f) ? f : null; }

        public static CriteriaOperator Parse(string criteria, params object[] parameters)
            => string.IsNullOrWhiteSpace(criteria) ? null : new CriteriaParser(criteria, parameters).ParseAll();
        public static CriteriaOperator And(params CriteriaOperator[] operands)
        {
            var list = operands.Where(o => !ReferenceEquals(o, null)).ToArray();
            return list.Length == 0 ? null : list.Length == 1 ? list[0] : new GroupOperator(GroupOperatorType.And, list);
        }

        public abstract object Evaluate(object target);
        /// <summary>
        /// DevExpress evaluates criteria through ExpressionEvaluator, while here every operator
        /// evaluates itself. Fit is true only for a boxed true result, so a null or non-boolean
        /// result counts as not fitting.
        /// </summary>
        public bool Fit(object target) => Evaluate(target) is bool b && b;
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue(object value) { Value = value; }
        public object Value { get; }
        public override object Evaluate(object target) => Value;
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; }
        public override object Evaluate(object target) => CriteriaEvaluator.GetPath(target, PropertyName);
    }

    /// <summary>
    /// DevExpress also defines bitwise operators in this enum, and this stub has none.
    /// </summary>
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Divide, Modulo, Multiply, Plus, Minus }
    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator(CriteriaOperator left, CriteriaOperator right, BinaryOperatorType type) { LeftOperand = left; RightOperand = right; OperatorType = type; }
        public BinaryOperator(string propertyName, object value) : this(new OperandProperty(propertyName), new OperandValue(value), BinaryOperatorType.Equal) { }
        public CriteriaOperator LeftOperand { get; }
        public CriteriaOperator RightOperand { get; }
        public BinaryOperatorType OperatorType { get; }
        public override object Evaluate(object target) => CriteriaEvaluator.Binary(OperatorType, LeftOperand.Evaluate(target), RightOperand.Evaluate(target));
    }

    /// <summary>
    /// DevExpress also has Plus and BitwiseNot here, so the parser builds no unary plus.
    /// </summary>
    public enum UnaryOperatorType { Minus, Not, IsNull }
    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator(UnaryOperatorType type, CriteriaOperator operand) { OperatorType = type; Operand = operand; }
        public UnaryOperatorType OperatorType { get; }
        public CriteriaOperator Operand { get; }
        public override object Evaluate(object target)
        {
            object v = Operand.Evaluate(target);
            if (OperatorType == UnaryOperatorType.IsNull) return v == null;
            if (v == null) return null;
            return OperatorType == UnaryOperatorType.Not ? !(bool)v : CriteriaEvaluator.Binary(BinaryOperatorType.Minus, 0, v);
        }
    }

    public enum GroupOperatorType { And, Or }
    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) { OperatorType = type; Operands = operands; }
        public GroupOperatorType OperatorType { get; }
        public CriteriaOperator[] Operands { get; }
        public override object Evaluate(object target)
        {
            bool and = OperatorType == GroupOperatorType.And;
            foreach (var o in Operands)
                if ((o.Evaluate(target) is bool b && b) != and) return !and;
            return and;
        }
    }

    /// <summary>
    /// DevExpress defines many more function types, such as string functions. Any name not listed
    /// here is parsed as a custom function and must be registered.
    /// </summary>
    public enum FunctionOperatorType { Custom, Iif, IsNull, GetMonth, GetYear, Abs, Sqrt, Power, Round }
    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands) { OperatorType = type; Operands = operands; }
        public FunctionOperator(string customFunctionName, params CriteriaOperator[] operands)
            : this(FunctionOperatorType.Custom, new CriteriaOperator[] { new OperandValue(customFunctionName) }.Concat(operands).ToArray()) { }
        public FunctionOperatorType OperatorType { get; }
        public CriteriaOperator[] Operands { get; }
        public override object Evaluate(object target) => CriteriaEvaluator.Function(this, target);
    }

    static class CriteriaEvaluator
    {
        public static object GetPath(object target, string path)
        {
            if (path == "This") return target;
            object cur = target;
            foreach (var part in path.Split('.'))
            {
                if (cur == null) return null;
                if (part == "This") continue;
                if (cur is DevExpress.Xpo.PersistentBase xo) { cur = xo.GetMemberValue(part); continue; }
                var pi = cur.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                if (pi == null) throw new InvalidPropertyPathException(string.Format("Property '{0}' does not exist in '{1}'.", part, cur.GetType().Name));
                cur = pi.GetValue(cur);
            }
            return cur;
        }

        // Numbers promote int -> decimal -> double; rank 0 is not a number.
        static int Rank(object v) => v is double ? 3 : v is decimal ? 2 : v is int ? 1 : 0;

        public static object Binary(BinaryOperatorType op, object l, object r)
        {
            switch (op)
            {
                case BinaryOperatorType.Equal: return AreEqual(l, r);
                case BinaryOperatorType.NotEqual: return !AreEqual(l, r);
                case BinaryOperatorType.Greater: case BinaryOperatorType.Less: case BinaryOperatorType.GreaterOrEqual: case BinaryOperatorType.LessOrEqual:
                    if (l == null || r == null) return false;
                    int c = Compare(l, r);
                    return op == BinaryOperatorType.Greater ? c > 0 : op == BinaryOperatorType.Less ? c < 0 : op == BinaryOperatorType.GreaterOrEqual ? c >= 0 : c <= 0;
            }
            if (l == null || r == null) return null;
            var ic = CultureInfo.InvariantCulture;
            switch (Math.Min(Rank(l), Rank(r)) == 0 ? 0 : Math.Max(Rank(l), Rank(r)))
            {
                case 3: { double a = Convert.ToDouble(l, ic), b = Convert.ToDouble(r, ic); switch (op) { case BinaryOperatorType.Plus: return a + b; case BinaryOperatorType.Minus: return a - b; case BinaryOperatorType.Multiply: return a * b; case BinaryOperatorType.Divide: return a / b; default: return a % b; } }
                case 2: { decimal a = Convert.ToDecimal(l, ic), b = Convert.ToDecimal(r, ic); switch (op) { case BinaryOperatorType.Plus: return a + b; case BinaryOperatorType.Minus: return a - b; case BinaryOperatorType.Multiply: return a * b; case BinaryOperatorType.Divide: return a / b; default: return a % b; } }
                case 1: { int a = Convert.ToInt32(l, ic), b = Convert.ToInt32(r, ic); switch (op) { case BinaryOperatorType.Plus: return a + b; case BinaryOperatorType.Minus: return a - b; case BinaryOperatorType.Multiply: return a * b; case BinaryOperatorType.Divide: return a / b; default: return a % b; } }
            }
            throw new InvalidOperationException("Operator " + op + " cannot be applied to " + l.GetType().Name + " and " + r.GetType().Name + ".");
        }

        static bool AreEqual(object l, object r)
        {
            if (l == null || r == null) return l == null && r == null;
            if (Rank(l) > 0 && Rank(r) > 0) return Compare(l, r) == 0;
            return l.Equals(r);
        }

        public static int Compare(object l, object r)
        {
            if (Rank(l) > 0 && Rank(r) > 0)
                return Math.Max(Rank(l), Rank(r)) == 3 ? Convert.ToDouble(l).CompareTo(Convert.ToDouble(r)) : Convert.ToDecimal(l).CompareTo(Convert.ToDecimal(r));
            if (l is string sl && r is string sr) return string.CompareOrdinal(sl, sr);
            if (l is IComparable c && l.GetType() == r.GetType()) return c.CompareTo(r);
            throw new InvalidOperationException("Cannot compare " + l.GetType().Name + " with " + r.GetType().Name);
        }

        public static object Function(FunctionOperator f, object target)
        {
            var ops = f.Operands;
            if (f.OperatorType == FunctionOperatorType.Iif)
            {
                for (int i = 0; i + 1 < ops.Length; i += 2)
                    if (ops[i].Evaluate(target) is bool b && b) return ops[i + 1].Evaluate(target);
                return ops.Length % 2 == 1 ? ops[ops.Length - 1].Evaluate(target) : null;
            }
            if (f.OperatorType == FunctionOperatorType.Custom)
            {
                string name = (string)((OperandValue)ops[0]).Value;
                var fn = CriteriaOperator.GetCustomFunction(name) ?? throw new InvalidOperationException("Function '" + name + "' is not registered.");
                return fn.Evaluate(ops.Skip(1).Select(o => o.Evaluate(target)).ToArray());
            }
            var v = ops.Select(o => o.Evaluate(target)).ToArray();
            if (f.OperatorType == FunctionOperatorType.IsNull) return v.Length == 1 ? (object)(v[0] == null) : v[0] ?? v[1];
            if (v.Any(x => x == null)) return null;
            var ic = CultureInfo.InvariantCulture;
            switch (f.OperatorType)
            {
                case FunctionOperatorType.GetMonth: return ((DateTime)v[0]).Month;
                case FunctionOperatorType.GetYear: return ((DateTime)v[0]).Year;
                case FunctionOperatorType.Abs: return v[0] is double d ? Math.Abs(d) : v[0] is decimal m ? Math.Abs(m) : (object)Math.Abs(Convert.ToInt32(v[0], ic));
                case FunctionOperatorType.Sqrt: return Math.Sqrt(Convert.ToDouble(v[0], ic));
                case FunctionOperatorType.Power: return Math.Pow(Convert.ToDouble(v[0], ic), Convert.ToDouble(v[1], ic));
                default:
                    int digits = v.Length > 1 ? Convert.ToInt32(v[1], ic) : 0;
                    return v[0] is decimal dm ? Math.Round(dm, digits, MidpointRounding.AwayFromZero) : (object)Math.Round(Convert.ToDouble(v[0], ic), digits, MidpointRounding.AwayFromZero);
            }
        }
    }
}

// Stand-in for DevExpress Data (DevExpress.Data.Filtering): not served by any registry here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace DevExpress.Data.Filtering
{
    public enum FunctionCategory { DateTime, Logical, Math, Text, All }
    public interface ICustomFunctionOperator
    {
        string Name { get; }
        object Evaluate(params object[] operands);
        Type ResultType(params Type[] operands);
    }
    public interface ICustomFunctionOperatorBrowsable : ICustomFunctionOperator
    {
        int MinOperandCount { get; }
        int MaxOperandCount { get; }
        bool IsValidOperandCount(int count);
        bool IsValidOperandType(int operandIndex, int operandCount, Type type);
        FunctionCategory Category { get; }
        string Description { get; }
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
        public static CriteriaOperator And(params CriteriaOperator[] operands) => GroupOperator.Combine(GroupOperatorType.And, operands);
        public static CriteriaOperator And(IEnumerable<CriteriaOperator> operands) => GroupOperator.Combine(GroupOperatorType.And, operands);
        public static CriteriaOperator Or(params CriteriaOperator[] operands) => GroupOperator.Combine(GroupOperatorType.Or, operands);
        public static CriteriaOperator Or(IEnumerable<CriteriaOperator> operands) => GroupOperator.Combine(GroupOperatorType.Or, operands);
        public static string ToString(CriteriaOperator op) => ReferenceEquals(op, null) ? string.Empty : op.ToString();

        public abstract object Evaluate(object target);
        public bool Fit(object target) => Evaluate(target) is bool b && b;
        public static CriteriaOperator operator &(CriteriaOperator l, CriteriaOperator r) => And(l, r);
        public static CriteriaOperator operator |(CriteriaOperator l, CriteriaOperator r) => Or(l, r);
        public static CriteriaOperator operator !(CriteriaOperator op) => new UnaryOperator(UnaryOperatorType.Not, op);

        internal static string Text(CriteriaOperator op) => ReferenceEquals(op, null) ? "null" : op.ToString();
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue() { }
        public OperandValue(object value) { Value = value; }
        public object Value { get; set; }
        public override object Evaluate(object target) => Value;
        public override string ToString() => Value == null ? "null" : Value is string s ? "'" + s.Replace("'", "''") + "'"
            : Value is bool b ? (b ? "True" : "False") : Convert.ToString(Value, CultureInfo.InvariantCulture);
    }
    public class OperandParameter : OperandValue { public OperandParameter() { } public OperandParameter(string name, object value = null) : base(value) { ParameterName = name; } public string ParameterName { get; set; } public override string ToString() => "?" + ParameterName; }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty() { }
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public override object Evaluate(object target) => CriteriaEvaluator.GetPath(target, PropertyName);
        public override string ToString() => "[" + PropertyName + "]";
    }

    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like, BitwiseAnd, BitwiseOr, BitwiseXor, Divide, Modulo, Multiply, Plus, Minus }
    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator() { }
        public BinaryOperator(CriteriaOperator left, CriteriaOperator right, BinaryOperatorType type) { LeftOperand = left; RightOperand = right; OperatorType = type; }
        public BinaryOperator(string propertyName, object value, BinaryOperatorType type = BinaryOperatorType.Equal)
            : this(new OperandProperty(propertyName), value as CriteriaOperator ?? new OperandValue(value), type) { }
        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperator RightOperand { get; set; }
        public BinaryOperatorType OperatorType { get; set; }
        public override object Evaluate(object target) => CriteriaEvaluator.Binary(OperatorType, LeftOperand?.Evaluate(target), RightOperand?.Evaluate(target));
        static readonly string[] ops = { "=", "<>", ">", "<", "<=", ">=", "Like", "&", "|", "^", "/", "%", "*", "+", "-" };
        public override string ToString() => "(" + Text(LeftOperand) + " " + ops[(int)OperatorType] + " " + Text(RightOperand) + ")";
    }

    public enum UnaryOperatorType { BitwiseNot, Plus, Minus, Not, IsNull }
    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator() { }
        public UnaryOperator(UnaryOperatorType type, CriteriaOperator operand) { OperatorType = type; Operand = operand; }
        public UnaryOperator(UnaryOperatorType type, string propertyName) : this(type, new OperandProperty(propertyName)) { }
        public UnaryOperatorType OperatorType { get; set; }
        public CriteriaOperator Operand { get; set; }
        public override object Evaluate(object target)
        {
            object v = Operand?.Evaluate(target);
            switch (OperatorType)
            {
                case UnaryOperatorType.IsNull: return v == null;
                case UnaryOperatorType.Not: return v == null ? (object)null : !(bool)v;
                case UnaryOperatorType.Plus: return v;
                case UnaryOperatorType.Minus: return v == null ? null : CriteriaEvaluator.Binary(BinaryOperatorType.Minus, 0, v);
                default: return v == null ? null : (object)~Convert.ToInt64(v);
            }
        }
        public override string ToString() => OperatorType == UnaryOperatorType.IsNull ? "(" + Text(Operand) + " Is Null)"
            : (OperatorType == UnaryOperatorType.Not ? "Not " : OperatorType == UnaryOperatorType.Minus ? "-" : OperatorType == UnaryOperatorType.Plus ? "+" : "~") + Text(Operand);
    }

    public enum GroupOperatorType { And, Or }
    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator() { }
        public GroupOperator(params CriteriaOperator[] operands) : this(GroupOperatorType.And, operands) { }
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }
        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands) { OperatorType = type; Operands.AddRange(operands.Where(o => !ReferenceEquals(o, null))); }
        public GroupOperatorType OperatorType { get; set; }
        public List<CriteriaOperator> Operands { get; } = new List<CriteriaOperator>();
        public static CriteriaOperator Combine(GroupOperatorType type, params CriteriaOperator[] operands) => Combine(type, (IEnumerable<CriteriaOperator>)operands);
        public static CriteriaOperator Combine(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            var list = (operands ?? Enumerable.Empty<CriteriaOperator>()).Where(o => !ReferenceEquals(o, null)).ToList();
            return list.Count == 0 ? null : list.Count == 1 ? list[0] : new GroupOperator(type, list);
        }
        public override object Evaluate(object target)
        {
            bool and = OperatorType == GroupOperatorType.And;
            foreach (var o in Operands)
                if ((o.Evaluate(target) is bool b && b) != and) return !and;
            return and;
        }
        public override string ToString() => "(" + string.Join(OperatorType == GroupOperatorType.And ? " And " : " Or ", Operands.Select(Text)) + ")";
    }

    public class InOperator : CriteriaOperator
    {
        public InOperator() { }
        public InOperator(CriteriaOperator left, IEnumerable<CriteriaOperator> operands) { LeftOperand = left; Operands.AddRange(operands); }
        public InOperator(string propertyName, System.Collections.IEnumerable values) : this(new OperandProperty(propertyName), values.Cast<object>().Select(v => (CriteriaOperator)new OperandValue(v))) { }
        public CriteriaOperator LeftOperand { get; set; }
        public List<CriteriaOperator> Operands { get; } = new List<CriteriaOperator>();
        public override object Evaluate(object target) { var v = LeftOperand?.Evaluate(target); return Operands.Any(o => Equals(CriteriaEvaluator.Binary(BinaryOperatorType.Equal, v, o.Evaluate(target)), true)); }
        public override string ToString() => Text(LeftOperand) + " In (" + string.Join(", ", Operands.Select(Text)) + ")";
    }

    public enum FunctionOperatorType { None, Custom, Iif, IsNull, GetMonth, GetYear, GetDay, Abs, Sqrt, Power, Round, Len, Upper, Lower, Trim, Concat, ToStr, Now, Today }
    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator() { }
        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }
        public FunctionOperator(FunctionOperatorType type, IEnumerable<CriteriaOperator> operands) { OperatorType = type; Operands.AddRange(operands); }
        public FunctionOperator(string customFunctionName, params CriteriaOperator[] operands)
            : this(FunctionOperatorType.Custom, new CriteriaOperator[] { new OperandValue(customFunctionName) }.Concat(operands)) { }
        public FunctionOperatorType OperatorType { get; set; }
        public List<CriteriaOperator> Operands { get; } = new List<CriteriaOperator>();
        public override object Evaluate(object target) => CriteriaEvaluator.Function(this, target);
        public override string ToString() => OperatorType == FunctionOperatorType.Custom
            ? (Operands[0] as OperandValue)?.Value + "(" + string.Join(", ", Operands.Skip(1).Select(Text)) + ")"
            : OperatorType + "(" + string.Join(", ", Operands.Select(Text)) + ")";
    }

    static class CriteriaEvaluator
    {
        public static object GetPath(object target, string path)
        {
            if (string.IsNullOrEmpty(path) || path == "This") return target;
            object cur = target;
            foreach (var part in path.Split('.'))
            {
                if (cur == null) return null;
                if (part == "This" || part == "^") continue;
                if (cur is DevExpress.Xpo.PersistentBase xo) { cur = xo.GetMemberValue(part); continue; }
                var pi = cur.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                if (pi == null) throw new InvalidPropertyPathException(string.Format("Property '{0}' does not exist in '{1}'.", part, cur.GetType().Name));
                cur = pi.GetValue(cur);
            }
            return cur;
        }

        static int Rank(object v) => v is double || v is float ? 4 : v is decimal ? 3 : v is long || v is ulong || v is uint ? 2
            : v is int || v is short || v is byte || v is sbyte || v is ushort ? 1 : 0;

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
                case BinaryOperatorType.Like:
                    if (l == null || r == null) return false;
                    return System.Text.RegularExpressions.Regex.IsMatch(l.ToString(), "^" + System.Text.RegularExpressions.Regex.Escape(r.ToString()).Replace("%", ".*").Replace("_", ".") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            if (l == null || r == null) return null;
            if (op == BinaryOperatorType.Plus && (l is string || r is string)) return Convert.ToString(l, CultureInfo.InvariantCulture) + Convert.ToString(r, CultureInfo.InvariantCulture);
            if (l is DateTime dl && r is TimeSpan ts) return op == BinaryOperatorType.Minus ? dl - ts : dl + ts;
            if (l is DateTime d1 && r is DateTime d2 && op == BinaryOperatorType.Minus) return d1 - d2;
            if (l is bool bl && r is bool br)
                switch (op) { case BinaryOperatorType.BitwiseAnd: return bl & br; case BinaryOperatorType.BitwiseOr: return bl | br; case BinaryOperatorType.BitwiseXor: return bl ^ br; }
            int rank = Math.Max(Rank(l), Rank(r));
            if (l is Enum) l = Convert.ToInt64(l);
            if (r is Enum) r = Convert.ToInt64(r);
            var ic = CultureInfo.InvariantCulture;
            switch (rank)
            {
                case 4: { double a = Convert.ToDouble(l, ic), b = Convert.ToDouble(r, ic); switch (op) { case BinaryOperatorType.Plus: return a + b; case BinaryOperatorType.Minus: return a - b; case BinaryOperatorType.Multiply: return a * b; case BinaryOperatorType.Divide: return a / b; case BinaryOperatorType.Modulo: return a % b; } break; }
                case 3: { decimal a = Convert.ToDecimal(l, ic), b = Convert.ToDecimal(r, ic); switch (op) { case BinaryOperatorType.Plus: return a + b; case BinaryOperatorType.Minus: return a - b; case BinaryOperatorType.Multiply: return a * b; case BinaryOperatorType.Divide: return a / b; case BinaryOperatorType.Modulo: return a % b; } break; }
                default:
                    {
                        long a = Convert.ToInt64(l, ic), b = Convert.ToInt64(r, ic); long res;
                        switch (op)
                        {
                            case BinaryOperatorType.Plus: res = a + b; break; case BinaryOperatorType.Minus: res = a - b; break;
                            case BinaryOperatorType.Multiply: res = a * b; break; case BinaryOperatorType.Divide: res = a / b; break;
                            case BinaryOperatorType.Modulo: res = a % b; break; case BinaryOperatorType.BitwiseAnd: res = a & b; break;
                            case BinaryOperatorType.BitwiseOr: res = a | b; break; default: res = a ^ b; break;
                        }
                        return rank == 2 ? (object)res : (int)res;
                    }
            }
            throw new InvalidOperationException("Operator " + op + " cannot be applied.");
        }

        static bool AreEqual(object l, object r)
        {
            if (l == null || r == null) return l == null && r == null;
            if (l is Enum && r is string) return l.ToString() == (string)r;
            if (r is Enum && l is string) return r.ToString() == (string)l;
            if ((Rank(l) > 0 || l is Enum) && (Rank(r) > 0 || r is Enum)) return Compare(l, r) == 0;
            return l.Equals(r);
        }

        public static int Compare(object l, object r)
        {
            if (l is Enum) l = Convert.ToInt64(l);
            if (r is Enum) r = Convert.ToInt64(r);
            int rank = Math.Max(Rank(l), Rank(r));
            if (Rank(l) > 0 && Rank(r) > 0)
                return rank == 4 ? Convert.ToDouble(l).CompareTo(Convert.ToDouble(r)) : Convert.ToDecimal(l).CompareTo(Convert.ToDecimal(r));
            if (l is string sl && r is string sr) return string.CompareOrdinal(sl, sr);
            if (l is IComparable c && l.GetType() == r.GetType()) return c.CompareTo(r);
            if (l is IComparable c2) return c2.CompareTo(Convert.ChangeType(r, l.GetType(), CultureInfo.InvariantCulture));
            throw new InvalidOperationException("Cannot compare " + l.GetType().Name + " with " + r.GetType().Name);
        }

        public static object Function(FunctionOperator f, object target)
        {
            var ops = f.Operands;
            if (f.OperatorType == FunctionOperatorType.Iif)
            {
                for (int i = 0; i + 1 < ops.Count; i += 2)
                    if (ops[i].Evaluate(target) is bool b && b) return ops[i + 1].Evaluate(target);
                return ops.Count % 2 == 1 ? ops[ops.Count - 1].Evaluate(target) : null;
            }
            if (f.OperatorType == FunctionOperatorType.Custom)
            {
                string name = (string)((OperandValue)ops[0]).Value;
                var fn = CriteriaOperator.GetCustomFunction(name) ?? throw new InvalidOperationException("Function '" + name + "' is not registered.");
                return fn.Evaluate(ops.Skip(1).Select(o => o.Evaluate(target)).ToArray());
            }
            var v = ops.Select(o => o.Evaluate(target)).ToArray();
            switch (f.OperatorType)
            {
                case FunctionOperatorType.IsNull: return v.Length == 1 ? (object)(v[0] == null) : v[0] ?? v[1];
                case FunctionOperatorType.Now: return DateTime.Now;
                case FunctionOperatorType.Today: return DateTime.Today;
                case FunctionOperatorType.Concat: return string.Concat(v);
            }
            if (v.Any(x => x == null)) return null;
            var ic = CultureInfo.InvariantCulture;
            switch (f.OperatorType)
            {
                case FunctionOperatorType.GetMonth: return ((DateTime)v[0]).Month;
                case FunctionOperatorType.GetYear: return ((DateTime)v[0]).Year;
                case FunctionOperatorType.GetDay: return ((DateTime)v[0]).Day;
                case FunctionOperatorType.Abs: return v[0] is double d ? Math.Abs(d) : v[0] is decimal m ? Math.Abs(m) : v[0] is long l ? Math.Abs(l) : (object)Math.Abs(Convert.ToInt32(v[0]));
                case FunctionOperatorType.Sqrt: return Math.Sqrt(Convert.ToDouble(v[0], ic));
                case FunctionOperatorType.Power: return Math.Pow(Convert.ToDouble(v[0], ic), Convert.ToDouble(v[1], ic));
                case FunctionOperatorType.Round:
                    int digits = v.Length > 1 ? Convert.ToInt32(v[1]) : 0;
                    return v[0] is decimal dm ? Math.Round(dm, digits, MidpointRounding.AwayFromZero) : (object)Math.Round(Convert.ToDouble(v[0], ic), digits, MidpointRounding.AwayFromZero);
                case FunctionOperatorType.Len: return v[0].ToString().Length;
                case FunctionOperatorType.Upper: return v[0].ToString().ToUpperInvariant();
                case FunctionOperatorType.Lower: return v[0].ToString().ToLowerInvariant();
                case FunctionOperatorType.Trim: return v[0].ToString().Trim();
                case FunctionOperatorType.ToStr: return Convert.ToString(v[0], ic);
            }
            throw new NotSupportedException("Function " + f.OperatorType);
        }
    }
}

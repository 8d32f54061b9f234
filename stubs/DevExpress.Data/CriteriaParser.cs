// Stand-in for DevExpress Data (DevExpress.Data.Filtering): not served by any registry here. The criteria language parser.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// A recursive-descent parser with one method per precedence level, from Or down to Primary.
    /// All levels share the cursor pos and the positional-parameter index prm. It accepts bracketed
    /// or dotted property paths, single-quoted strings with doubled quotes, numbers, true, false,
    /// null, ? parameters and function calls. It has no DevExpress forms such as #date# literals,
    /// In, Between or collection aggregates, and raises CriteriaParserException on any such text.
    /// </summary>
    class CriteriaParser
    {
        readonly string s; readonly object[] prms; int pos, prm;
        public CriteriaParser(string text, object[] parameters) { s = text; prms = parameters ?? new object[0]; }

        CriteriaParserException Error(string what) => new CriteriaParserException(string.Format("Parser error at position {0}: {1} in '{2}'.", pos, what, s));
        void Ws() { while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++; }
        bool Sym(string t)
        {
            Ws();
            if (string.CompareOrdinal(s, pos, t, 0, t.Length) != 0) return false;
            if (t == "<" && pos + 1 < s.Length && (s[pos + 1] == '=' || s[pos + 1] == '>')) return false;
            if ((t == ">" || t == "!" || t == "=") && pos + 1 < s.Length && s[pos + 1] == '=') return false;
            pos += t.Length; return true;
        }
        bool Word(string w)
        {
            Ws();
            if (pos + w.Length > s.Length || string.Compare(s, pos, w, 0, w.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
            if (pos + w.Length < s.Length && (char.IsLetterOrDigit(s[pos + w.Length]) || s[pos + w.Length] == '_')) return false;
            pos += w.Length; return true;
        }

        public CriteriaOperator ParseAll()
        {
            var r = Or(); Ws();
            if (pos < s.Length) throw Error("unexpected '" + s[pos] + "'");
            return r;
        }
        CriteriaOperator Or()
        {
            var l = And();
            while (Word("Or") || Sym("||")) l = new GroupOperator(GroupOperatorType.Or, l, And());
            return l;
        }
        CriteriaOperator And()
        {
            var l = Not();
            while (Word("And") || Sym("&&")) l = new GroupOperator(GroupOperatorType.And, l, Not());
            return l;
        }
        CriteriaOperator Not() => Word("Not") || Sym("!") ? new UnaryOperator(UnaryOperatorType.Not, Not()) : Comparison();
        CriteriaOperator Comparison()
        {
            var l = Additive();
            while (true)
            {
                BinaryOperatorType t;
                if (Word("Is"))
                {
                    bool not = Word("Not");
                    if (!Word("Null")) throw Error("Null expected");
                    l = new UnaryOperator(UnaryOperatorType.IsNull, l);
                    if (not) l = new UnaryOperator(UnaryOperatorType.Not, l);
                    continue;
                }
                if (Sym("==") || Sym("=")) t = BinaryOperatorType.Equal;
                else if (Sym("<>") || Sym("!=")) t = BinaryOperatorType.NotEqual;
                else if (Sym("<=")) t = BinaryOperatorType.LessOrEqual;
                else if (Sym(">=")) t = BinaryOperatorType.GreaterOrEqual;
                else if (Sym("<")) t = BinaryOperatorType.Less;
                else if (Sym(">")) t = BinaryOperatorType.Greater;
                else return l;
                l = new BinaryOperator(l, Additive(), t);
            }
        }
        CriteriaOperator Additive()
        {
            var l = Multiplicative();
            while (true)
            {
                if (Sym("+")) l = new BinaryOperator(l, Multiplicative(), BinaryOperatorType.Plus);
                else if (Sym("-")) l = new BinaryOperator(l, Multiplicative(), BinaryOperatorType.Minus);
                else return l;
            }
        }
        CriteriaOperator Multiplicative()
        {
            var l = Unary();
            while (true)
            {
                if (Sym("*")) l = new BinaryOperator(l, Unary(), BinaryOperatorType.Multiply);
                else if (Sym("/")) l = new BinaryOperator(l, Unary(), BinaryOperatorType.Divide);
                else if (Sym("%")) l = new BinaryOperator(l, Unary(), BinaryOperatorType.Modulo);
                else return l;
            }
        }
        CriteriaOperator Unary()
        {
            return Sym("-") ? new UnaryOperator(UnaryOperatorType.Minus, Unary()) : Primary();
        }
        CriteriaOperator Primary()
        {
            Ws();
            if (pos >= s.Length) throw Error("unexpected end");
            char c = s[pos];
            if (c == '(') { pos++; var r = Or(); if (!Sym(")")) throw Error("')' expected"); return r; }
            if (c == '?') { pos++; if (prm >= prms.Length) throw Error("missing parameter"); return new OperandValue(prms[prm++]); }
            if (c == '\'')
            {
                var sb = new System.Text.StringBuilder(); pos++;
                while (true)
                {
                    if (pos >= s.Length) throw Error("unterminated string");
                    if (s[pos] == '\'') { if (pos + 1 < s.Length && s[pos + 1] == '\'') { sb.Append('\''); pos += 2; continue; } pos++; break; }
                    sb.Append(s[pos++]);
                }
                return new OperandValue(sb.ToString());
            }
            if (char.IsDigit(c) || (c == '.' && pos + 1 < s.Length && char.IsDigit(s[pos + 1]))) return Number();
            if (c == '[')
            {
                int end = s.IndexOf(']', pos); if (end < 0) throw Error("']' expected");
                string name = s.Substring(pos + 1, end - pos - 1).Trim(); pos = end + 1;
                return new OperandProperty(name);
            }
            if (char.IsLetter(c) || c == '_')
            {
                string id = Ident();
                if (string.Equals(id, "true", StringComparison.OrdinalIgnoreCase)) return new OperandValue(true);
                if (string.Equals(id, "false", StringComparison.OrdinalIgnoreCase)) return new OperandValue(false);
                if (string.Equals(id, "null", StringComparison.OrdinalIgnoreCase)) return new OperandValue(null);
                if (Sym("(")) return Function(id);
                while (pos < s.Length && s[pos] == '.') { pos++; id += "." + Ident(); }
                return new OperandProperty(id);
            }
            throw Error("unexpected '" + c + "'");
        }
        string Ident()
        {
            int st = pos;
            while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_')) pos++;
            if (st == pos) throw Error("name expected");
            return s.Substring(st, pos - st);
        }
        CriteriaOperator Number()
        {
            int st = pos; bool frac = false;
            while (pos < s.Length && (char.IsDigit(s[pos]) || (s[pos] == '.' && !frac && pos + 1 < s.Length && char.IsDigit(s[pos + 1])))) { if (s[pos] == '.') frac = true; pos++; }
            string t = s.Substring(st, pos - st); var ic = CultureInfo.InvariantCulture;
            if (frac) return new OperandValue(double.Parse(t, ic));
            return int.TryParse(t, NumberStyles.None, ic, out int i) ? new OperandValue(i) : new OperandValue(decimal.Parse(t, ic));
        }
        CriteriaOperator Function(string name)
        {
            var args = new List<CriteriaOperator>();
            if (!Sym(")"))
            {
                do args.Add(Or()); while (Sym(","));
                if (!Sym(")")) throw Error("')' expected");
            }
            if (Enum.TryParse(name, true, out FunctionOperatorType t) && t != FunctionOperatorType.Custom)
                return new FunctionOperator(t, args.ToArray());
            var fn = CriteriaOperator.GetCustomFunction(name) ?? throw Error("unknown function '" + name + "'");
            if (fn is ICustomFunctionOperatorBrowsable b && !b.IsValidOperandCount(args.Count))
                throw Error(string.Format("wrong number of operands ({0}) for function '{1}'", args.Count, name));
            return new FunctionOperator(name, args.ToArray());
        }
    }
}

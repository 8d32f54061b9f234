// Stand-in for Microsoft SQL Server: not available here. Runs the statement shapes the project sends on the XPO stand-in's in-memory tables.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.Xpo.Metadata;

namespace SqlServer
{
    public static class SqlEngine
    {
        public static object ExecuteScalar(InMemoryDataStore store, string sql, object[] parameters)
        {
            var r = Run(store, sql, parameters);
            return r.Output.Count > 0 ? r.Output[0] : null;
        }
        public static int ExecuteNonQuery(InMemoryDataStore store, string sql, object[] parameters) => Run(store, sql, parameters).Affected;

        public static void ExecuteSproc(InMemoryDataStore store, string name)
        {
            // Only a procedure named NavisionImport, with any schema prefix, is found here; SQL
            // Server runs whatever procedures the database defines.
            if (!string.Equals(Unquote(name), "NavisionImport", StringComparison.OrdinalIgnoreCase))
                throw new SqlExecutionErrorException("Could not find stored procedure '" + name + "'.");
            lock (store.SyncRoot) { NavisionImport(store); store.Version++; }
        }

        // The ERP stand-in: each line "ERPCode;Code;Description;ItemType ERPCode" inserts or updates an Item by ERPCode.
        static void NavisionImport(InMemoryDataStore store)
        {
            string file = ConfigurationManager.AppSettings["NavisionImportFile"];
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                throw new SqlExecutionErrorException("Cannot bulk load. The file \"" + file + "\" does not exist.");
            var items = Table(store, "Item"); var types = Table(store, "ItemType");
            var ci = XPDictionary.Default.QueryClassInfo(items.ClassType);
            foreach (var line in File.ReadAllLines(file))
            {
                var f = line.Split(';');
                if (f.Length < 4 || string.IsNullOrWhiteSpace(f[0])) continue;
                var live = items.Rows.Where(r => Get(r, InMemoryDataStore.GCRecordColumn) == null);
                var row = live.FirstOrDefault(r => Equals(Get(r, "ERPCode"), f[0].Trim()));
                if (row == null)
                {
                    row = items.NewRow();
                    var key = ci?.KeyProperty;
                    if (key != null)
                    {
                        items.LastIdentity = Math.Max(items.LastIdentity, items.Rows.Select(r => Get(r, key.MappingField)).OfType<int>().DefaultIfEmpty(0).Max()) + 1;
                        row[key.MappingField] = key.MemberType == typeof(Guid) ? (object)Guid.NewGuid() : items.LastIdentity;
                    }
                    row["ERPCode"] = f[0].Trim(); row[InMemoryDataStore.GCRecordColumn] = null;
                }
                row["Code"] = f[1].Trim(); row["Description"] = f[2].Trim();
                var typeRow = types.Rows.FirstOrDefault(r => Get(r, InMemoryDataStore.GCRecordColumn) == null && Equals(Get(r, "ERPCode"), f[3].Trim()));
                var typeKey = XPDictionary.Default.QueryClassInfo(types.ClassType)?.KeyProperty?.MappingField ?? "Oid";
                row["Type"] = typeRow == null ? null : Get(typeRow, typeKey);
            }
        }

        class Result { public int Affected; public List<object> Output = new List<object>(); }

        /// <summary>
        /// Only UPDATE and INSERT statements are run; any other statement, SELECT included, throws,
        /// where SQL Server accepts all of T-SQL.
        /// </summary>
        static Result Run(InMemoryDataStore store, string sql, object[] parameters)
        {
            var p = new Parser(sql, parameters);
            lock (store.SyncRoot)
            {
                store.Version++;
                if (p.Word("update")) return Update(store, p);
                if (p.Word("insert")) return Insert(store, p);
            }
            throw new SqlExecutionErrorException("Statement not supported: " + sql);
        }

        static Result Update(InMemoryDataStore store, Parser p)
        {
            var table = Table(store, p.Name());
            // Table hints in WITH (...) are skipped unread and have no effect, unlike SQL Server,
            // where they change locking.
            if (p.Word("with")) { p.Expect("("); while (!p.Sym(")")) p.Next(); }
            p.ExpectWord("set");
            string col = p.Name(); bool add = p.Sym("+=");
            if (!add) p.Expect("=");
            var value = p.Term();
            string output = null;
            if (p.Word("output")) { p.ExpectWord("inserted"); p.Expect("."); output = p.Name(); }
            // WHERE supports only =, <>, IS NULL and IS NOT NULL joined by AND; OR, parentheses
            // and other operators end in a syntax error, unlike SQL Server.
            var where = p.Word("where") ? p.Condition() : (r => true);
            p.End();
            var res = new Result();
            foreach (var row in table.Rows.Where(where).ToList())
            {
                object v = value(row);
                // Only one column is assigned per UPDATE; a comma-separated SET list fails at End,
                // where SQL Server assigns every listed column.
                row[col] = add ? Add(Get(row, col), v) : v;
                res.Affected++;
                if (output != null) res.Output.Add(Get(row, output));
            }
            return res;
        }

        static Result Insert(InMemoryDataStore store, Parser p)
        {
            p.ExpectWord("into");
            var table = Table(store, p.Name());
            var cols = new List<string>();
            p.Expect("("); do cols.Add(p.Name()); while (p.Sym(",")); p.Expect(")");
            p.ExpectWord("values");
            var vals = new List<Func<Dictionary<string, object>, object>>();
            p.Expect("("); do vals.Add(p.Term()); while (p.Sym(",")); p.Expect(")");
            p.End();
            if (cols.Count != vals.Count) throw new SqlExecutionErrorException("There are fewer columns in the INSERT statement than values specified in the VALUES clause.");
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < cols.Count; i++) row[cols[i]] = vals[i](row);
            if (!row.ContainsKey(InMemoryDataStore.GCRecordColumn)) row[InMemoryDataStore.GCRecordColumn] = null;
            var nr = table.NewRow(); foreach (var kv in row) nr[kv.Key] = kv.Value;
            return new Result { Affected = 1 };
        }

        static object Get(Dictionary<string, object> row, string col) => row.TryGetValue(col, out var v) ? v : null;
        static object Add(object a, object b)
            => a == null || b == null ? null : a is int x && b is int y ? x + y : (object)(Convert.ToDecimal(a, CultureInfo.InvariantCulture) + Convert.ToDecimal(b, CultureInfo.InvariantCulture));
        static string Unquote(string name)
        {
            var parts = name.Split('.').Select(s => s.Trim().Trim('[', ']')).ToArray();
            return parts[parts.Length - 1];
        }

        static DataStoreTable Table(InMemoryDataStore store, string name)
        {
            name = Unquote(name);
            var t = store.FindTable(name);
            if (t != null) return t;
            var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                .FirstOrDefault(x => typeof(PersistentBase).IsAssignableFrom(x) && !x.IsAbstract && XPDictionary.Default.QueryClassInfo(x) is XPClassInfo ci && ci.IsPersistent && ci.TableMapType == ci && string.Equals(ci.TableName, name, StringComparison.OrdinalIgnoreCase));
            if (type == null) throw new SqlExecutionErrorException("Invalid object name '" + name + "'.");
            return store.GetTable(XPDictionary.Default.GetClassInfo(type).TableName, type);
        }

        class Parser
        {
            readonly List<string> tokens = new List<string>(); readonly object[] prms; int pos; readonly string sql;
            public Parser(string sql, object[] parameters)
            {
                this.sql = sql; prms = parameters;
                foreach (Match m in Regex.Matches(sql, @"'(?:[^']|'')*'|@\w+|\[[^\]]*\]|[A-Za-z_][\w]*|\d+(?:\.\d+)?|\+=|<>|\S"))
                    tokens.Add(m.Value);
            }
            Exception Error() => new SqlExecutionErrorException("Incorrect syntax near '" + (pos < tokens.Count ? tokens[pos] : "end") + "'.");
            string Peek => pos < tokens.Count ? tokens[pos] : null;
            public string Next() => pos < tokens.Count ? tokens[pos++] : throw Error();
            public bool Word(string w) { if (Peek != null && string.Equals(Peek, w, StringComparison.OrdinalIgnoreCase)) { pos++; return true; } return false; }
            public bool Sym(string s) { if (Peek == s) { pos++; return true; } return false; }
            public void ExpectWord(string w) { if (!Word(w)) throw Error(); }
            public void Expect(string s) { if (!Sym(s)) throw Error(); }
            public void End() { Sym(";"); if (Peek != null) throw Error(); }
            public string Name()
            {
                string n = Next().Trim('[', ']');
                while (Sym(".")) n = Next().Trim('[', ']');
                return n;
            }
            public Func<Dictionary<string, object>, object> Term()
            {
                string t = Next();
                if (t.StartsWith("'")) { string s = t.Substring(1, t.Length - 2).Replace("''", "'"); return r => s; }
                if (t.StartsWith("@"))
                {
                    // Parameters are bound by position, from the digits after the first two
                    // characters of the name (as in @p0), not by name as in SQL Server.
                    if (!int.TryParse(t.Substring(2), out int i) || i >= prms.Length) throw new SqlExecutionErrorException("Must declare the scalar variable \"" + t + "\".");
                    var v = prms[i]; return r => v;
                }
                if (char.IsDigit(t[0])) { object v = t.Contains(".") ? (object)decimal.Parse(t, CultureInfo.InvariantCulture) : int.Parse(t, CultureInfo.InvariantCulture); return r => v; }
                if (string.Equals(t, "null", StringComparison.OrdinalIgnoreCase)) return r => null;
                if (string.Equals(t, "newid", StringComparison.OrdinalIgnoreCase)) { Expect("("); Expect(")"); return r => Guid.NewGuid(); }
                pos--; string col = Name();
                return r => Get(r, col);
            }
            public Func<Dictionary<string, object>, bool> Condition()
            {
                var l = Comparison();
                while (Word("and")) { var a = l; var b = Comparison(); l = r => a(r) && b(r); }
                return l;
            }
            Func<Dictionary<string, object>, bool> Comparison()
            {
                var left = Term();
                if (Word("is")) { bool not = Word("not"); ExpectWord("null"); return r => (left(r) == null) != not; }
                bool equal = Sym("=");
                if (!equal && !Sym("<>")) throw Error();
                var right = Term();
                return r => { var a = left(r); var b = right(r); return a != null && b != null && DevExpress.Xpo.Helpers.SessionIdentityMap.KeyEquals(a, b) == equal; };
            }
        }
    }
}

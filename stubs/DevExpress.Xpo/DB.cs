// Stand-in for DevExpress XPO (DevExpress.Xpo.DB): not served by any registry here. The in-memory store and query results.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB.Helpers;

namespace DevExpress.Xpo.DB
{
    public class QueryParameterCollection : List<OperandValue>
    {
        public QueryParameterCollection(params OperandValue[] parameters) : base(parameters) { }
    }

    /// <summary>
    /// XPO's InMemoryDataStore implements IDataStore and is reached through a data layer. This stub
    /// implements no such interface. It keeps each table's rows as dictionaries keyed by column
    /// name and adds its own snapshot-based transaction methods.
    /// </summary>
    public class InMemoryDataStore
    {
        public const string ObjectTypeColumn = "ObjectType", GCRecordColumn = "GCRecord";
        readonly Dictionary<string, DataStoreTable> tables = new Dictionary<string, DataStoreTable>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, DataStoreTable> snapshot;
        public object SyncRoot { get; } = new object();
        public int Version { get; set; }
        public IEnumerable<DataStoreTable> Tables => tables.Values;
        public DataStoreTable FindTable(string name) => tables.TryGetValue(name, out var t) ? t : null;
        public DataStoreTable GetTable(string name, Type classType = null)
        {
            if (!tables.TryGetValue(name, out var t)) tables[name] = t = new DataStoreTable(name, classType);
            else if (t.ClassType == null) t.ClassType = classType;
            return t;
        }
        public bool InTransaction => snapshot != null;
        public void BeginTransaction()
        {
            if (snapshot != null) throw new InvalidOperationException("A transaction is already started.");
            snapshot = tables.ToDictionary(p => p.Key, p => p.Value.Clone(), StringComparer.OrdinalIgnoreCase);
        }
        public void CommitTransaction() => snapshot = null;
        public void RollbackTransaction()
        {
            if (snapshot == null) return;
            tables.Clear();
            foreach (var p in snapshot) tables[p.Key] = p.Value;
            snapshot = null;
            Version++;
        }
    }
}

namespace DevExpress.Xpo.DB.Helpers
{
    public class DataStoreTable
    {
        public DataStoreTable(string name, Type classType) { Name = name; ClassType = classType; }
        public string Name { get; }
        public Type ClassType { get; set; }
        public List<Dictionary<string, object>> Rows { get; private set; } = new List<Dictionary<string, object>>();
        public int LastIdentity { get; set; }
        public DataStoreTable Clone() => new DataStoreTable(Name, ClassType)
        { LastIdentity = LastIdentity, Rows = Rows.Select(r => new Dictionary<string, object>(r, StringComparer.OrdinalIgnoreCase)).ToList() };
        public Dictionary<string, object> NewRow() { var r = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase); Rows.Add(r); return r; }
    }
}

namespace DevExpress.Xpo.DB.Exceptions
{
    public class LockingException : Exception { public LockingException() : base("Cannot persist the object. It was modified or deleted (purged) by another application.") { } }
    public class SqlExecutionErrorException : Exception { public SqlExecutionErrorException(string message) : base(message) { } }
}

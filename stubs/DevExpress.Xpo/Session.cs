// Stand-in for DevExpress XPO (DevExpress.Xpo): not served by any registry here. Session (identity map over the in-memory store) and UnitOfWork.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public class Session : IDisposable
    {
        internal readonly SessionIdentityMap Map = new SessionIdentityMap();
        readonly Dictionary<Type, int> loadedTypes = new Dictionary<Type, int>();
        readonly List<PersistentBase> pendingLoaded = new List<PersistentBase>();
        internal readonly List<PersistentBase> NewObjects = new List<PersistentBase>();
        internal readonly List<PersistentBase> ModifiedObjects = new List<PersistentBase>();
        internal readonly List<PersistentBase> DeletedObjects = new List<PersistentBase>();
        internal readonly List<ManyToManyLink> Links = new List<ManyToManyLink>();
        readonly Dictionary<string, int> loadedLinks = new Dictionary<string, int>();
        int loadingDepth;
        static int gcRecord;
        internal int Version => Map.Version;

        public Session() : this(new InMemoryDataStore()) { }
        /// <summary>
        /// In this stub a session sits directly on an in-memory store, where an XPO Session is
        /// built over a data layer or object layer.
        /// </summary>
        public Session(InMemoryDataStore dataStore) { DataStore = dataStore; }
        public InMemoryDataStore DataStore { get; }
        public bool IsObjectsLoading => loadingDepth > 0;
        bool disposed;
        /// <summary>
        /// Both session events here carry argument types from DevExpress.ExpressApp, where XPO
        /// raises ObjectChanged with ObjectChangeEventArgs and ObjectSaving with
        /// ObjectManipulationEventArgs.
        /// </summary>
        public event EventHandler<DevExpress.ExpressApp.ObjectChangedEventArgs> ObjectChanged;
        public event EventHandler Disposed;

        public XPClassInfo GetClassInfo(Type classType) => XPDictionary.Default.GetClassInfo(classType);

        internal void RegisterNewObject(PersistentBase obj)
        {
            Map.Add(obj);
            if (obj.ClassInfo.IsPersistent) NewObjects.Add(obj);
        }
        internal void OnObjectChanged(PersistentBase obj, string propertyName, object oldValue, object newValue)
        {
            Map.Version++;
            if (obj.ClassInfo.IsPersistent && !obj.IsDeleted && !NewObjects.Contains(obj) && !ModifiedObjects.Contains(obj)) ModifiedObjects.Add(obj);
            ObjectChanged?.Invoke(this, new DevExpress.ExpressApp.ObjectChangedEventArgs(obj, propertyName, oldValue, newValue));
        }
        public bool IsNewObject(object theObject) => theObject is PersistentBase p && NewObjects.Contains(p);
        public ICollection GetObjectsToSave() => NewObjects.Concat(ModifiedObjects).Where(o => !o.IsDeleted).ToList();
        public ICollection GetObjectsToDelete() => DeletedObjects.ToList();
        public object GetKeyValue(object theObject) => theObject is PersistentBase p ? p.ClassInfo.KeyProperty?.GetValue(p) : null;

        // Loading: the first use of a type loads every row of it and of its subclasses.
        internal void EnsureLoaded(Type type)
        {
            // Rows written since the last look (by other sessions or SQL) are added; loaded objects are kept as they are.
            if (type == null || loadedTypes.Any(t => t.Value == DataStore.Version && t.Key.IsAssignableFrom(type))) return;
            loadedTypes[type] = DataStore.Version;
            var created = new List<KeyValuePair<PersistentBase, Dictionary<string, object>>>();
            loadingDepth++;
            try
            {
                lock (DataStore.SyncRoot)
                    foreach (var table in DataStore.Tables.ToList())
                        foreach (var row in table.Rows.ToList())
                        {
                            if (row.TryGetValue(InMemoryDataStore.GCRecordColumn, out var gc) && gc != null) continue;
                            var rowType = RowType(table, row);
                            if (rowType == null || rowType.IsAbstract || !type.IsAssignableFrom(rowType)) continue;
                            var ci = GetClassInfo(rowType);
                            if (!row.TryGetValue(ci.KeyProperty.MappingField, out var key) || Map.Find(ci, key, true) != null) continue;
                            var obj = (PersistentBase)ci.CreateNewObject(this);
                            Map.Add(obj);
                            created.Add(new KeyValuePair<PersistentBase, Dictionary<string, object>>(obj, row));
                        }
                foreach (var p in created) ApplyRow(p.Key, p.Value);
                pendingLoaded.AddRange(created.Select(p => p.Key));
            }
            finally { loadingDepth--; }
            if (loadingDepth == 0) FireLoaded();
        }
        void FireLoaded()
        {
            while (pendingLoaded.Count > 0)
            {
                var list = pendingLoaded.ToList(); pendingLoaded.Clear();
                foreach (var o in list) o.IsLoading = false;
                foreach (var o in list) o.FireLoaded();
            }
        }
        static Type RowType(DB.Helpers.DataStoreTable table, Dictionary<string, object> row)
            => row.TryGetValue(InMemoryDataStore.ObjectTypeColumn, out var t) && t is Type type ? type : table.ClassType;

        void ApplyRow(PersistentBase obj, Dictionary<string, object> row)
        {
            Map.Version++;
            foreach (var m in obj.ClassInfo.PersistentProperties)
            {
                if (!row.TryGetValue(m.MappingField, out var v)) continue;
                if (v != null && m.ReferenceType != null) v = GetObjectByKey(m.MemberType, v);
                else if (m.Converter != null) v = m.Converter.ConvertFromStorageType(v);
                else v = ConvertTo(v, m.MemberType);
                m.SetValue(obj, v);
            }
        }
        internal static object ConvertTo(object v, Type type)
        {
            if (v == null) return null;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsInstanceOfType(v)) return v;
            if (t.IsEnum) return v is string s ? Enum.Parse(t, s) : Enum.ToObject(t, v);
            if (t == typeof(Guid)) return v is string gs ? Guid.Parse(gs) : v;
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(t)) return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
            return v;
        }

        public object GetObjectByKey(Type classType, object id)
        {
            if (id == null) return null;
            EnsureLoaded(classType);
            return Map.Find(GetClassInfo(classType), id);
        }
        public T GetObjectByKey<T>(object id) => (T)GetObjectByKey(typeof(T), id);

        public IEnumerable<object> GetObjects(Type type, CriteriaOperator criteria = null)
        {
            EnsureLoaded(type);
            return Map.Objects.Where(o => type.IsInstanceOfType(o) && !o.IsDeleted && (ReferenceEquals(criteria, null) || criteria.Fit(o))).ToList();
        }
        /// <summary>
        /// In this stub FindObject matches against the session's loaded objects, including new and
        /// changed ones that are not yet saved. By default, XPO's FindObject queries the stored
        /// data, so it does not see uncommitted changes.
        /// </summary>
        public object FindObject(Type classType, CriteriaOperator criteria) => GetObjects(classType, criteria).FirstOrDefault();
        /// <summary>
        /// In this stub prefetching ignores the class info and just reads each property path on
        /// each object one at a time, where XPO loads the related data for all the objects in
        /// batched queries.
        /// </summary>
        public void PreFetch(XPClassInfo classInfo, IEnumerable objects, params string[] propertyPaths)
        {
            foreach (var o in objects.OfType<PersistentBase>())
                foreach (var p in propertyPaths) o.GetMemberValue(p);
        }

        // Many-to-many links.
        internal sealed class ManyToManyLink { public string Association; public PersistentBase Left, Right; public bool Added, Removed; }
        internal static bool IsLeft(XPMemberInfo collection)
        {
            var partner = collection.GetAssociatedMember();
            return string.CompareOrdinal(collection.Owner.FullName + "." + collection.Name, partner.Owner.FullName + "." + partner.Name) <= 0;
        }
        internal IEnumerable<PersistentBase> GetLinked(PersistentBase owner, XPMemberInfo collection)
        {
            string assoc = collection.AssociationName; bool left = IsLeft(collection);
            EnsureLinksLoaded(collection);
            return Links.Where(l => l.Association == assoc && !l.Removed && (left ? l.Left : l.Right) == owner).Select(l => left ? l.Right : l.Left).Where(o => !o.IsDeleted);
        }
        void EnsureLinksLoaded(XPMemberInfo collection)
        {
            string assoc = collection.AssociationName;
            if (loadedLinks.TryGetValue(assoc, out var v) && v == DataStore.Version) return;
            loadedLinks[assoc] = DataStore.Version;
            var partner = collection.GetAssociatedMember(); bool left = IsLeft(collection);
            Type leftType = (left ? collection : partner).Owner.ClassType, rightType = (left ? partner : collection).Owner.ClassType;
            List<Dictionary<string, object>> rows;
            lock (DataStore.SyncRoot) rows = DataStore.FindTable(assoc)?.Rows.Where(r => r.TryGetValue(InMemoryDataStore.GCRecordColumn, out var g) ? g == null : true).ToList();
            if (rows == null) return;
            foreach (var r in rows)
            {
                var l = GetObjectByKey(leftType, r["Left"]) as PersistentBase; var rt = GetObjectByKey(rightType, r["Right"]) as PersistentBase;
                if (l != null && rt != null && !Links.Any(x => x.Association == assoc && x.Left == l && x.Right == rt))
                    Links.Add(new ManyToManyLink { Association = assoc, Left = l, Right = rt });
            }
        }
        internal void Link(PersistentBase owner, XPMemberInfo collection, PersistentBase item, bool add)
        {
            EnsureLinksLoaded(collection);
            string assoc = collection.AssociationName; bool left = IsLeft(collection);
            var l = left ? owner : item; var r = left ? item : owner;
            var link = Links.FirstOrDefault(x => x.Association == assoc && x.Left == l && x.Right == r);
            if (add)
            {
                if (link == null) Links.Add(new ManyToManyLink { Association = assoc, Left = l, Right = r, Added = true });
                else link.Removed = false;
            }
            else if (link != null) { if (link.Added) Links.Remove(link); else link.Removed = true; }
            Map.Version++;
            owner.RaiseChanged(collection.Name, null, item);
        }

        public void Delete(object theObject)
        {
            if (theObject is IEnumerable list && !(theObject is PersistentBase)) { foreach (var o in list.Cast<object>().ToList()) Delete(o); return; }
            var p = theObject as PersistentBase;
            if (p == null || p.IsDeleted) return;
            foreach (var m in p.ClassInfo.Members.ToList())
            {
                if (m.IsAssociationList)
                {
                    var items = ((IEnumerable)m.GetValue(p)).Cast<PersistentBase>().ToList();
                    if (m.IsAggregated) foreach (var i in items) Delete(i);
                    else if (m.IsManyToMany) foreach (var i in items) Link(p, m, i, false);
                    else { var partner = m.GetAssociatedMember(); foreach (var i in items) partner?.SetValue(i, null); }
                }
                else if (m.IsAggregated && m.ReferenceType != null && m.GetValue(p) is PersistentBase child) Delete(child);
            }
            p.IsDeleted = true;
            Map.Version++;
            ModifiedObjects.Remove(p);
            if (NewObjects.Remove(p)) Map.Remove(p); else if (p.ClassInfo.IsPersistent) DeletedObjects.Add(p);
        }

        // Writing: keys are numbered by the store on the first save, rows carry the class and GCRecord.
        public event EventHandler<DevExpress.ExpressApp.ObjectManipulatingEventArgs> ObjectSaving;
        internal void PrepareSave(PersistentBase o, bool deleted)
        {
            o.IsSaving = true;
            ObjectSaving?.Invoke(this, new DevExpress.ExpressApp.ObjectManipulatingEventArgs(o));
            if (!deleted) o.FireSaving();
        }
        internal void Commit(IList<PersistentBase> toSave, IList<PersistentBase> toDelete)
        {
            try
            {
                lock (DataStore.SyncRoot)
                {
                    bool own = !DataStore.InTransaction;
                    if (own) DataStore.BeginTransaction();
                    try
                    {
                        foreach (var o in toSave) AssignKey(o);
                        foreach (var o in toSave) WriteRow(o);
                        foreach (var o in toDelete)
                        {
                            var row = FindRow(o);
                            if (row != null) row[InMemoryDataStore.GCRecordColumn] = System.Threading.Interlocked.Increment(ref gcRecord);
                        }
                        WriteLinks();
                        DataStore.Version++;
                        if (own) DataStore.CommitTransaction();
                    }
                    catch { if (own) DataStore.RollbackTransaction(); throw; }
                }
            }
            finally { foreach (var o in toSave.Concat(toDelete)) o.IsSaving = false; }
            foreach (var o in toSave) { NewObjects.Remove(o); ModifiedObjects.Remove(o); }
            foreach (var o in toDelete) { DeletedObjects.Remove(o); Map.Remove(o); }
        }
        void AssignKey(PersistentBase o)
        {
            var km = o.ClassInfo.KeyProperty; if (km == null) return;
            var key = km.GetValue(o);
            object nk = null;
            if (km.IsAutoGenerate && (km.MemberType == typeof(int) || km.MemberType == typeof(long)) && Convert.ToInt64(key) <= 0)
            {
                // A class hierarchy shares one sequence: that of the topmost persistent class below XPObject.
                var seq = km.Owner.TableMapType;
                if (km.Owner.ClassType == typeof(XPObject)) { seq = o.ClassInfo; while (seq.BaseClass.ClassType != typeof(XPObject)) seq = seq.BaseClass; }
                var t = DataStore.GetTable(seq.TableName, seq.ClassType);
                long max = DataStore.Tables.Where(x => x.ClassType != null && seq.ClassType.IsAssignableFrom(x.ClassType)).SelectMany(x => x.Rows)
                    .Select(r => r.TryGetValue(km.MappingField, out var v) && v != null ? Convert.ToInt64(v) : 0).DefaultIfEmpty(0).Max();
                t.LastIdentity = (int)Math.Max(t.LastIdentity, max) + 1;
                nk = ConvertTo(t.LastIdentity, km.MemberType);
            }
            if (nk == null) return;
            bool loading = o.IsLoading; o.IsLoading = true;
            try { km.SetValue(o, nk); } finally { o.IsLoading = loading; }
        }
        Dictionary<string, object> FindRow(PersistentBase o)
        {
            var km = o.ClassInfo.KeyProperty; var key = km.GetValue(o);
            return DataStore.FindTable(o.ClassInfo.TableName)?.Rows.FirstOrDefault(r => r.TryGetValue(km.MappingField, out var v) && SessionIdentityMap.KeyEquals(v, key));
        }
        void WriteRow(PersistentBase o)
        {
            var ci = o.ClassInfo;
            var row = FindRow(o) ?? DataStore.GetTable(ci.TableName, ci.TableMapType.ClassType).NewRow();
            row[InMemoryDataStore.ObjectTypeColumn] = o.GetType();
            if (!row.ContainsKey(InMemoryDataStore.GCRecordColumn)) row[InMemoryDataStore.GCRecordColumn] = null;
            foreach (var m in ci.PersistentProperties)
            {
                var v = m.GetValue(o);
                if (v is PersistentBase r) v = r.ClassInfo.KeyProperty.GetValue(r);
                else if (m.Converter != null) v = m.Converter.ConvertToStorageType(v);
                row[m.MappingField] = v;
            }
        }
        void WriteLinks()
        {
            foreach (var l in Links.Where(x => x.Added || x.Removed).ToList())
            {
                if (l.Left.IsDeleted || l.Right.IsDeleted || NewObjects.Contains(l.Left) && !l.Left.IsSaving || NewObjects.Contains(l.Right) && !l.Right.IsSaving) continue;
                var t = DataStore.GetTable(l.Association);
                object lk = GetKeyValue(l.Left), rk = GetKeyValue(l.Right);
                if (l.Added) { var row = t.NewRow(); row["Left"] = lk; row["Right"] = rk; row[InMemoryDataStore.GCRecordColumn] = null; l.Added = false; }
                else { t.Rows.RemoveAll(r => SessionIdentityMap.KeyEquals(r["Left"], lk) && SessionIdentityMap.KeyEquals(r["Right"], rk)); Links.Remove(l); }
            }
        }

        // Re-reading: unsaved changes are dropped and every loaded object takes its row again.
        void Reload(PersistentBase p)
        {
            var row = FindRow(p); if (row == null) return;
            loadingDepth++; p.IsLoading = true;
            try { ApplyRow(p, row); pendingLoaded.Add(p); } finally { loadingDepth--; }
            ModifiedObjects.Remove(p);
            if (loadingDepth == 0) FireLoaded();
        }
        internal void DropChanges()
        {
            foreach (var o in NewObjects.ToList()) { o.IsDeleted = true; Map.Remove(o); }
            NewObjects.Clear();
            var changed = ModifiedObjects.Concat(DeletedObjects).ToList();
            ModifiedObjects.Clear(); DeletedObjects.Clear();
            Links.RemoveAll(l => l.Added); foreach (var l in Links) l.Removed = false;
            foreach (var o in changed) { o.IsDeleted = false; Reload(o); }
        }
        public void Refresh()
        {
            DropChanges();
            foreach (var o in Map.Objects.ToList())
                if (FindRow(o) is Dictionary<string, object> row && !(row.TryGetValue(InMemoryDataStore.GCRecordColumn, out var g) && g != null)) Reload(o);
                else { o.IsDeleted = true; Map.Remove(o); }
            loadedTypes.Clear(); loadedLinks.Clear(); Links.Clear();
        }

        // SQL goes to the SQL Server stand-in, which runs it on the store's tables.
        public object ExecuteScalar(string sql, QueryParameterCollection parameters)
            => SqlServer.SqlEngine.ExecuteScalar(DataStore, sql, parameters.Select(p => p.Value).ToArray());
        public int ExecuteNonQuery(string sql, QueryParameterCollection parameters)
            => SqlServer.SqlEngine.ExecuteNonQuery(DataStore, sql, parameters.Select(p => p.Value).ToArray());
        /// <summary>
        /// In this stub the stored procedure takes no parameters and returns nothing, where XPO's
        /// ExecuteSproc accepts operand values and returns the selected data.
        /// </summary>
        public void ExecuteSproc(string sprocName) => SqlServer.SqlEngine.ExecuteSproc(DataStore, sprocName);
        public void ExplicitBeginTransaction() { lock (DataStore.SyncRoot) DataStore.BeginTransaction(); }
        public void ExplicitCommitTransaction() { lock (DataStore.SyncRoot) DataStore.CommitTransaction(); }
        public void ExplicitRollbackTransaction() { lock (DataStore.SyncRoot) DataStore.RollbackTransaction(); }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class UnitOfWork : Session
    {
        public UnitOfWork(InMemoryDataStore dataStore) : base(dataStore) { }
        public virtual void CommitChanges()
        {
            var toSave = new List<PersistentBase>(); var toDelete = new List<PersistentBase>();
            try
            {
                while (true)
                {
                    var next = GetObjectsToSave().Cast<PersistentBase>().Where(o => !toSave.Contains(o)).ToList();
                    var del = DeletedObjects.Where(o => !toDelete.Contains(o)).ToList();
                    if (next.Count == 0 && del.Count == 0) break;
                    foreach (var o in next) { toSave.Add(o); PrepareSave(o, false); }
                    foreach (var o in del) { toDelete.Add(o); PrepareSave(o, true); }
                }
            }
            catch { foreach (var o in toSave.Concat(toDelete)) o.IsSaving = false; throw; }
            Commit(toSave.Where(o => !o.IsDeleted).ToList(), toDelete);
        }
        public void RollbackTransaction() => DropChanges();
    }
}

namespace DevExpress.Xpo.Helpers
{
    public class SessionIdentityMap
    {
        readonly List<PersistentBase> objects = new List<PersistentBase>();
        public int Version { get; set; }
        public IEnumerable<PersistentBase> Objects => objects;
        public void Add(PersistentBase obj) { if (!objects.Contains(obj)) { objects.Add(obj); Version++; } }
        public void Remove(PersistentBase obj) { if (objects.Remove(obj)) Version++; }
        public PersistentBase Find(XPClassInfo classInfo, object key, bool withDeleted = false)
        {
            var km = classInfo.KeyProperty;
            return objects.FirstOrDefault(o => classInfo.ClassType.IsInstanceOfType(o) && (withDeleted || !o.IsDeleted) && KeyEquals(km.GetValue(o), key));
        }
        public static bool KeyEquals(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null;
            if (a.Equals(b)) return true;
            if (a is Guid || b is Guid) return string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
            try { return Convert.ToDecimal(a, CultureInfo.InvariantCulture) == Convert.ToDecimal(b, CultureInfo.InvariantCulture); } catch { return false; }
        }
    }
}

// Stand-in for DevExpress XAF XPO integration (DevExpress.ExpressApp.Xpo): not served by any registry here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace DevExpress.ExpressApp.Xpo
{
    public class XPObjectSpace : IObjectSpace
    {
        bool isModified;
        public XPObjectSpace(UnitOfWork unitOfWork)
        {
            Session = unitOfWork;
            unitOfWork.ObjectChanged += (s, e) =>
            {
                if (((PersistentBase)e.Object).ClassInfo.IsPersistent) SetIsModified(true);
                ObjectChanged?.Invoke(this, new ObjectChangedEventArgs(e.Object, e.PropertyName, e.OldValue, e.NewValue));
            };
            unitOfWork.ObjectSaving += (s, e) => ObjectSaving?.Invoke(this, new ObjectManipulatingEventArgs(e.Object));
        }
        public Session Session { get; }
        UnitOfWork Uow => (UnitOfWork)Session;
        public bool IsModified => isModified;
        public bool IsDisposed { get; private set; }
        public IList ModifiedObjects => Session.GetObjectsToSave().Cast<object>().Concat(Session.GetObjectsToDelete().Cast<object>()).ToList();
        public event EventHandler<ObjectManipulatingEventArgs> ObjectSaving;
        public event EventHandler<ObjectManipulatingEventArgs> ObjectSaved;
        public event EventHandler<ObjectChangedEventArgs> ObjectChanged;
        public event EventHandler<ObjectsManipulatingEventArgs> ObjectDeleting;
        public event EventHandler<ObjectsManipulatingEventArgs> ObjectDeleted;
        public event EventHandler ModifiedChanged;
        public event EventHandler<CancelEventArgs> Committing;
        public event EventHandler Committed;
        public event EventHandler<CancelEventArgs> RollingBack;
        public event EventHandler<CancelEventArgs> Refreshing;
        public event EventHandler Reloaded;
        public event EventHandler Disposed;

        void SetIsModified(bool value)
        {
            if (isModified == value) return;
            isModified = value;
            ModifiedChanged?.Invoke(this, EventArgs.Empty);
        }
        public void SetModified(object obj) => SetIsModified(true);

        public T CreateObject<T>() => (T)CreateObject(typeof(T));
        public object CreateObject(Type type)
        {
            var obj = Activator.CreateInstance(type, Session);
            SetIsModified(true);
            return obj;
        }
        public T GetObject<T>(T obj) => (T)GetObject((object)obj);
        public object GetObject(object obj)
        {
            if (!(obj is PersistentBase p)) return obj;
            if (p.Session == Session) return p;
            if (p.Session.IsNewObject(p)) return null;
            return Session.GetObjectByKey(p.GetType(), p.Session.GetKeyValue(p));
        }
        public T GetObjectByKey<T>(object key) => (T)GetObjectByKey(typeof(T), key);
        public object GetObjectByKey(Type objectType, object key) => Session.GetObjectByKey(objectType, key);
        public object GetKeyValue(object obj) => Session.GetKeyValue(obj);
        public string GetKeyPropertyName(Type objectType) => Session.GetClassInfo(objectType).KeyProperty?.Name;
        public IList<T> GetObjects<T>(CriteriaOperator criteria = null) => Session.GetObjects(typeof(T), criteria).Cast<T>().ToList();
        public IList GetObjects(Type objectType, CriteriaOperator criteria = null) => Session.GetObjects(objectType, criteria).ToList();
        public int GetObjectsCount(Type objectType, CriteriaOperator criteria) => Session.GetObjects(objectType, criteria).Count();
        public T FindObject<T>(CriteriaOperator criteria) => (T)FindObject(typeof(T), criteria);
        public object FindObject(Type objectType, CriteriaOperator criteria) => Session.FindObject(objectType, criteria);
        public bool IsNewObject(object obj) => Session.IsNewObject(obj);
        public bool IsDeletedObject(object obj) => obj is PersistentBase p && p.IsDeleted;
        public bool IsObjectToSave(object obj) => Session.IsObjectToSave(obj) || Session.IsObjectToDelete(obj);

        public void Delete(object obj)
        {
            var list = obj is IEnumerable e && !(obj is PersistentBase) ? e.Cast<object>().ToList() : new List<object> { obj };
            ObjectDeleting?.Invoke(this, new ObjectsManipulatingEventArgs(list));
            foreach (var o in list) Session.Delete(o);
            SetIsModified(true);
            ObjectDeleted?.Invoke(this, new ObjectsManipulatingEventArgs(list));
        }

        public void CommitChanges()
        {
            var cancel = new CancelEventArgs();
            Committing?.Invoke(this, cancel);
            if (cancel.Cancel) return;
            var saved = Session.GetObjectsToSave().Cast<object>().ToList();
            Uow.CommitChanges();
            foreach (var o in saved) ObjectSaved?.Invoke(this, new ObjectManipulatingEventArgs(o));
            SetIsModified(false);
            Committed?.Invoke(this, EventArgs.Empty);
        }
        public void Rollback()
        {
            var cancel = new CancelEventArgs();
            RollingBack?.Invoke(this, cancel);
            if (cancel.Cancel) return;
            Uow.RollbackTransaction();
            SetIsModified(false);
        }
        public void Refresh()
        {
            var cancel = new CancelEventArgs();
            Refreshing?.Invoke(this, cancel);
            if (cancel.Cancel) return;
            Session.Refresh();
            SetIsModified(false);
            Reloaded?.Invoke(this, EventArgs.Empty);
        }
        public object ReloadObject(object obj) { Session.Reload(obj); return obj; }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Session.Dispose();
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class XPObjectSpaceProvider : IObjectSpaceProvider
    {
        public XPObjectSpaceProvider(string connectionString, IDbConnection connection)
        {
            ConnectionString = connectionString;
            Connection = connection;
            // A connection string names a store that every provider with the same string shares.
            if (string.IsNullOrEmpty(connectionString)) DataStore = new InMemoryDataStore();
            else lock (stores) if (!stores.TryGetValue(connectionString, out var store)) stores[connectionString] = DataStore = new InMemoryDataStore(); else DataStore = store;
        }
        static readonly Dictionary<string, InMemoryDataStore> stores = new Dictionary<string, InMemoryDataStore>();
        public string ConnectionString { get; set; }
        public IDbConnection Connection { get; }
        public InMemoryDataStore DataStore { get; }
        public IObjectSpace CreateObjectSpace() => new XPObjectSpace(new UnitOfWork(DataStore));
        public IObjectSpace CreateUpdatingObjectSpace(bool allowUpdateSchema) => CreateObjectSpace();
    }

    public static class CalculatedPersistentAliasHelper
    {
        // Alias members are evaluated by the XPO stand-in's member info from their expressions or getters,
        // so no types info member needs to be replaced here.
        public static void CustomizeTypesInfo(DevExpress.ExpressApp.DC.ITypesInfo typesInfo) { }
    }
}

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
        bool isModified, disposed;
        public XPObjectSpace(UnitOfWork unitOfWork)
        {
            Session = unitOfWork;
            unitOfWork.ObjectChanged += (s, e) =>
            {
                if (((PersistentBase)e.Object).ClassInfo.IsPersistent) SetIsModified(true);
                ObjectChanged?.Invoke(this, e);
            };
            unitOfWork.ObjectSaving += (s, e) => ObjectSaving?.Invoke(this, e);
        }
        public Session Session { get; }
        UnitOfWork Uow => (UnitOfWork)Session;
        public bool IsModified => isModified;
        public IList ModifiedObjects => Session.GetObjectsToSave().Cast<object>().Concat(Session.GetObjectsToDelete().Cast<object>()).ToList();
        public event EventHandler<ObjectManipulatingEventArgs> ObjectSaving;
        public event EventHandler<ObjectChangedEventArgs> ObjectChanged;
        public event EventHandler ModifiedChanged;
        public event EventHandler Committed;
        public event EventHandler<CancelEventArgs> RollingBack;
        public event EventHandler Reloaded;
        public event EventHandler Disposed;

        void SetIsModified(bool value)
        {
            if (isModified == value) return;
            isModified = value;
            ModifiedChanged?.Invoke(this, EventArgs.Empty);
        }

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
        public IList<T> GetObjects<T>(CriteriaOperator criteria = null) => Session.GetObjects(typeof(T), criteria).Cast<T>().ToList();
        public IList GetObjects(Type objectType, CriteriaOperator criteria = null) => Session.GetObjects(objectType, criteria).ToList();
        public T FindObject<T>(CriteriaOperator criteria) => (T)FindObject(typeof(T), criteria);
        public object FindObject(Type objectType, CriteriaOperator criteria) => Session.FindObject(objectType, criteria);
        public bool IsNewObject(object obj) => Session.IsNewObject(obj);
        public bool IsDeletedObject(object obj) => obj is PersistentBase p && p.IsDeleted;

        public void Delete(object obj)
        {
            Session.Delete(obj);
            SetIsModified(true);
        }

        public void CommitChanges()
        {
            Uow.CommitChanges();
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
            Session.Refresh();
            SetIsModified(false);
            Reloaded?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Session.Dispose();
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class XPObjectSpaceProvider : IObjectSpaceProvider
    {
        /// <summary>
        /// The connection argument is ignored and no database is opened, unlike XAF's provider,
        /// which connects to the database the connection string names. An empty or null string
        /// gives this provider a private in-memory store.
        /// </summary>
        public XPObjectSpaceProvider(string connectionString, IDbConnection connection)
        {
            // A connection string names a store that every provider with the same string shares.
            if (string.IsNullOrEmpty(connectionString)) DataStore = new InMemoryDataStore();
            else lock (stores) if (!stores.TryGetValue(connectionString, out var store)) stores[connectionString] = DataStore = new InMemoryDataStore(); else DataStore = store;
        }
        static readonly Dictionary<string, InMemoryDataStore> stores = new Dictionary<string, InMemoryDataStore>();
        readonly InMemoryDataStore DataStore;
        public IObjectSpace CreateObjectSpace() => new XPObjectSpace(new UnitOfWork(DataStore));
        /// <summary>
        /// allowUpdateSchema is ignored in this stub and an ordinary object space is returned.
        /// XAF's provider uses this flag to decide whether the returned space may update the
        /// database schema.
        /// </summary>
        public IObjectSpace CreateUpdatingObjectSpace(bool allowUpdateSchema) => CreateObjectSpace();
    }

    public static class CalculatedPersistentAliasHelper
    {
        // Alias members are read through their getters here, so no types info member needs replacing.
        public static void CustomizeTypesInfo(DevExpress.ExpressApp.DC.ITypesInfo typesInfo) { }
    }
}

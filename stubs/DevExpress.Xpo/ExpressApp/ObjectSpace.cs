// Stand-in for DevExpress XAF (DevExpress.ExpressApp object space contract): not served by any registry here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Data.Filtering;

namespace DevExpress.ExpressApp
{
    /// <summary>
    /// This stub declares only a small part of the members and events that XAF's IObjectSpace has.
    /// </summary>
    public interface IObjectSpace : IDisposable
    {
        bool IsModified { get; }
        IList ModifiedObjects { get; }
        event EventHandler<ObjectManipulatingEventArgs> ObjectSaving;
        event EventHandler<ObjectChangedEventArgs> ObjectChanged;
        event EventHandler ModifiedChanged;
        event EventHandler Committed;
        event EventHandler<CancelEventArgs> RollingBack;
        event EventHandler Reloaded;
        event EventHandler Disposed;
        T CreateObject<T>();
        object CreateObject(Type type);
        T GetObject<T>(T obj);
        object GetObject(object obj);
        T GetObjectByKey<T>(object key);
        object GetObjectByKey(Type objectType, object key);
        object GetKeyValue(object obj);
        IList<T> GetObjects<T>(CriteriaOperator criteria = null);
        IList GetObjects(Type objectType, CriteriaOperator criteria = null);
        T FindObject<T>(CriteriaOperator criteria);
        object FindObject(Type objectType, CriteriaOperator criteria);
        bool IsNewObject(object obj);
        bool IsDeletedObject(object obj);
        void Delete(object obj);
        void CommitChanges();
        void Rollback();
        void Refresh();
    }

    public interface INestedObjectSpace : IObjectSpace { }

    public interface IObjectSpaceProvider
    {
        IObjectSpace CreateObjectSpace();
        IObjectSpace CreateUpdatingObjectSpace(bool allowUpdateSchema);
    }

    public class ObjectManipulatingEventArgs : EventArgs
    {
        public ObjectManipulatingEventArgs(object obj) { Object = obj; }
        public object Object { get; }
    }
    public class ObjectChangedEventArgs : EventArgs
    {
        public ObjectChangedEventArgs(object obj, string propertyName, object oldValue, object newValue)
        { Object = obj; PropertyName = propertyName; OldValue = oldValue; NewValue = newValue; }
        public object Object { get; }
        public string PropertyName { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }
}

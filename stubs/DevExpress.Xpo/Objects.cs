// Stand-in for DevExpress XPO (DevExpress.Xpo): not served by any registry here. Persistent object base classes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public abstract class PersistentBase
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<string, XPBaseCollection> collections = new Dictionary<string, XPBaseCollection>();
        XPClassInfo classInfo;

        protected PersistentBase() : this(XpoDefault.Session, null) { }
        protected PersistentBase(Session session) : this(session, null) { }
        protected PersistentBase(Session session, XPClassInfo classInfo)
        {
            Session = session ?? throw new ArgumentNullException(nameof(session));
            this.classInfo = classInfo;
            if (session.IsObjectsLoading) IsLoading = true;
            else { session.RegisterNewObject(this); AfterConstruction(); }
        }
        [Browsable(false)] public Session Session { get; }
        [Browsable(false)] public XPClassInfo ClassInfo => classInfo ?? (classInfo = Session.GetClassInfo(GetType()));
        [Browsable(false)] public bool IsLoading { get; internal set; }
        [Browsable(false)] public bool IsSaving { get; internal set; }
        [Browsable(false)] public bool IsDeleted { get; internal set; }

        public virtual void AfterConstruction() { }
        protected virtual void OnLoaded() { }
        protected virtual void OnSaving() { }
        internal void FireLoaded() => OnLoaded();
        internal void FireSaving() => OnSaving();

        protected virtual void OnChanged(string propertyName, object oldValue, object newValue)
        {
            if (!IsLoading) Session.OnObjectChanged(this, propertyName, oldValue, newValue);
        }
        protected void OnChanged(string propertyName) => OnChanged(propertyName, null, null);
        internal void RaiseChanged(string propertyName, object oldValue, object newValue) => OnChanged(propertyName, oldValue, newValue);

        protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue)
        {
            if (Equals(propertyValueHolder, newValue)) return false;
            T old = propertyValueHolder;
            propertyValueHolder = newValue;
            OnChanged(propertyName, old, newValue);
            return true;
        }
        protected bool SetPropertyValue(string propertyName, object newValue)
        {
            object old = GetCustomValue(propertyName);
            if (Equals(old, newValue)) return false;
            values[propertyName] = newValue;
            OnChanged(propertyName, old, newValue);
            return true;
        }
        protected T GetPropertyValue<T>(string propertyName) => values.TryGetValue(propertyName, out var v) && v != null ? (T)v : default(T);
        /// <summary>
        /// Delayed properties here are ordinary stored values with no deferred loading, unlike XPO,
        /// which reads a delayed property's value from the database only when it is first accessed.
        /// </summary>
        protected T GetDelayedPropertyValue<T>(string propertyName) => GetPropertyValue<T>(propertyName);
        protected bool SetDelayedPropertyValue<T>(string propertyName, T newValue) => SetPropertyValue(propertyName, newValue);
        protected bool SetDelayedPropertyValue(string propertyName, object newValue) => SetPropertyValue(propertyName, newValue);

        internal object GetCustomValue(string name) => values.TryGetValue(name, out var v) ? v : null;
        internal void SetCustomValue(string name, object value)
        {
            object old = GetCustomValue(name);
            if (Equals(old, value)) return;
            values[name] = value;
            OnChanged(name, old, value);
        }

        protected XPCollection<T> GetCollection<T>(string propertyName) where T : class
        {
            if (!collections.TryGetValue(propertyName, out var c))
                collections[propertyName] = c = new XPCollection<T>(Session, this, ClassInfo.GetMember(propertyName));
            return (XPCollection<T>)c;
        }

        public object GetMemberValue(string propertyName)
        {
            var m = ClassInfo.FindMember(propertyName);
            if (m != null) return m.GetValue(this);
            if (propertyName.Contains(".")) return new OperandProperty(propertyName).Evaluate(this);
            return GetCustomValue(propertyName);
        }
        public void SetMemberValue(string propertyName, object newValue)
        {
            var m = ClassInfo.FindMember(propertyName);
            if (m != null) m.SetValue(this, newValue); else SetCustomValue(propertyName, newValue);
        }
        public object Evaluate(string expression) => CriteriaOperator.Parse(expression)?.Evaluate(this);

        public virtual void Delete() => Session.Delete(this);
    }

    public static class XpoDefault
    {
        static Session session;
        public static Session Session => session ?? (session = new Session());
    }

    public abstract class XPBaseObject : PersistentBase
    {
        protected XPBaseObject() { }
        protected XPBaseObject(Session session) : base(session) { }
        protected XPBaseObject(Session session, XPClassInfo classInfo) : base(session, classInfo) { }
    }

    public abstract class XPCustomObject : XPBaseObject
    {
        protected XPCustomObject() { }
        protected XPCustomObject(Session session) : base(session) { }
        protected XPCustomObject(Session session, XPClassInfo classInfo) : base(session, classInfo) { }
    }

    public abstract class XPObject : XPCustomObject
    {
        int oid = -1;
        protected XPObject() { }
        protected XPObject(Session session) : base(session) { }
        protected XPObject(Session session, XPClassInfo classInfo) : base(session, classInfo) { }
        [Key(true)]
        public int Oid { get => oid; set => SetPropertyValue(nameof(Oid), ref oid, value); }
    }
}

// Stand-in for DevExpress XPO (DevExpress.Xpo): not served by any registry here. XPCollection and XPQuery over a session's objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public enum XPCollectionChangedType { AfterAdd, AfterRemove }
    public class XPCollectionChangedEventArgs : EventArgs
    {
        public XPCollectionChangedEventArgs(XPCollectionChangedType type) { CollectionChangedType = type; }
        public XPCollectionChangedType CollectionChangedType { get; }
    }

    public abstract class XPBaseCollection : IBindingList
    {
        readonly List<object> items = new List<object>();
        readonly List<object> added = new List<object>();
        CriteriaOperator filter;
        readonly Session Session; readonly Type ObjectType; readonly PersistentBase Owner; readonly XPMemberInfo Member;
        protected XPBaseCollection(Session session, Type objectType, PersistentBase owner = null, XPMemberInfo member = null)
        { Session = session; ObjectType = objectType; Owner = owner; Member = member; }
        public CriteriaOperator Filter { get => filter; set { filter = value; RaiseReset(); } }
        public event EventHandler<XPCollectionChangedEventArgs> CollectionChanged;
        public event ListChangedEventHandler ListChanged;

        // The contents are recomputed from the session on every read; the earlier order is kept.
        int version = -1;
        protected List<object> Items
        {
            get
            {
                if (Member != null && ReferenceEquals(filter, null) && version == Session.Version) return items;
                IEnumerable<object> source;
                if (Member == null) source = Session.GetObjects(ObjectType).Concat(added.Where(a => !((PersistentBase)a).IsDeleted));
                else if (Member.IsManyToMany) source = Session.GetLinked(Owner, Member);
                else
                {
                    var partner = Member.GetAssociatedMember() ?? throw new InvalidOperationException("Association '" + Member.AssociationName + "' has no reference member.");
                    source = Session.GetObjects(ObjectType).Where(o => partner.GetValue(o) == Owner);
                }
                var now = source.Where(o => ReferenceEquals(filter, null) || filter.Fit(o)).Distinct().ToList();
                items.RemoveAll(o => !now.Contains(o));
                items.AddRange(now.Where(o => !items.Contains(o)));
                version = Session.Version;
                return items;
            }
        }
        protected void BaseAdd(object obj)
        {
            if (obj == null || Items.Contains(obj)) return;
            var p = (PersistentBase)obj;
            if (Member == null) added.Add(obj);
            else if (Member.IsManyToMany) Session.Link(Owner, Member, p, true);
            else Member.GetAssociatedMember().SetValue(p, Owner);
            int index = Items.IndexOf(obj);
            if (index < 0) { items.Add(obj); index = items.Count - 1; }
            CollectionChanged?.Invoke(this, new XPCollectionChangedEventArgs(XPCollectionChangedType.AfterAdd));
            ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }
        protected bool BaseRemove(object obj)
        {
            int index = Items.IndexOf(obj);
            if (index < 0) return false;
            var p = (PersistentBase)obj;
            if (Member == null) added.Remove(obj);
            else if (Member.IsManyToMany) Session.Link(Owner, Member, p, false);
            else Member.GetAssociatedMember().SetValue(p, null);
            items.Remove(obj);
            CollectionChanged?.Invoke(this, new XPCollectionChangedEventArgs(XPCollectionChangedType.AfterRemove));
            ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
            return true;
        }
        void RaiseReset() { version = -1; ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.Reset, -1)); }

        public int Count => Items.Count;
        object IList.this[int index] { get => Items[index]; set => throw new NotSupportedException(); }
        public int Add(object value) { BaseAdd(value); return Items.IndexOf(value); }
        public bool Contains(object value) => Items.Contains(value);
        public int IndexOf(object value) => Items.IndexOf(value);
        void IList.Insert(int index, object value) => BaseAdd(value);
        void IList.Remove(object value) => BaseRemove(value);
        void IList.RemoveAt(int index) => BaseRemove(Items[index]);
        void IList.Clear() { foreach (var o in Items.ToList()) BaseRemove(o); }
        public bool IsReadOnly => false;
        public bool IsFixedSize => false;
        public void CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
        public object SyncRoot => this;
        public bool IsSynchronized => false;
        IEnumerator IEnumerable.GetEnumerator() => Items.ToList().GetEnumerator();

        public bool AllowNew => true;
        public bool AllowEdit => true;
        public bool AllowRemove => true;
        public bool SupportsChangeNotification => true;
        public bool SupportsSearching => false;
        public bool SupportsSorting => false;
        public bool IsSorted => false;
        public PropertyDescriptor SortProperty => null;
        public ListSortDirection SortDirection => ListSortDirection.Ascending;
        public object AddNew() { var o = Session.GetClassInfo(ObjectType).CreateNewObject(Session); BaseAdd(o); return o; }
        public void AddIndex(PropertyDescriptor property) { }
        /// <summary>
        /// Sorting is unsupported in this stub: ApplySort always throws and SupportsSorting is
        /// false. XPO's own XPCollection can be sorted, including through these IBindingList
        /// members.
        /// </summary>
        public void ApplySort(PropertyDescriptor property, ListSortDirection direction) => throw new NotSupportedException();
        public int Find(PropertyDescriptor property, object key) => Items.FindIndex(o => Equals(property.GetValue(o), key));
        public void RemoveIndex(PropertyDescriptor property) { }
        public void RemoveSort() { }
    }

    public class XPCollection<T> : XPBaseCollection, IList<T>
    {
        public XPCollection(Session session) : base(session, typeof(T)) { }
        internal XPCollection(Session session, PersistentBase owner, XPMemberInfo member) : base(session, typeof(T), owner, member) { }
        public T this[int index] { get => (T)Items[index]; set => throw new NotSupportedException(); }
        public void Add(T item) => BaseAdd(item);
        public void AddRange(IEnumerable<T> items) { foreach (var i in items.ToList()) BaseAdd(i); }
        public bool Remove(T item) => BaseRemove(item);
        public bool Contains(T item) => Items.Contains(item);
        public int IndexOf(T item) => Items.IndexOf(item);
        public void Insert(int index, T item) => BaseAdd(item);
        public void RemoveAt(int index) => BaseRemove(Items[index]);
        public void Clear() { foreach (var o in Items.ToList()) BaseRemove(o); }
        public void CopyTo(T[] array, int arrayIndex) => Items.Cast<T>().ToList().CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => Items.Cast<T>().ToList().GetEnumerator();
    }

    /// <summary>
    /// XPO's XPQuery translates LINQ expressions into criteria for the data store to evaluate. In
    /// this stub the query is plain LINQ to Objects over what the session's GetObjects returns, so
    /// every filter and projection runs in memory.
    /// </summary>
    public class XPQuery<T> : IOrderedQueryable<T>
    {
        readonly IQueryable<T> inner;
        public XPQuery(Session session) { inner = new XtraReports.Native.Data.SessionObjectsSource<T>(session).AsQueryable(); }
        public Type ElementType => typeof(T);
        public Expression Expression => inner.Expression;
        public IQueryProvider Provider => inner.Provider;
        public IEnumerator<T> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.Xpo.XtraReports.Native.Data
{
    public class SessionObjectsSource<T> : IEnumerable<T>
    {
        readonly Session session;
        public SessionObjectsSource(Session session) { this.session = session; }
        public IEnumerator<T> GetEnumerator() => session.GetObjects(typeof(T)).Cast<T>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

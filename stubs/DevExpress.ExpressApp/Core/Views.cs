// Stand-in for DevExpress XAF views and collection sources (DevExpress.ExpressApp): not served by any registry here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Layout;
using DevExpress.ExpressApp.Model;

namespace DevExpress.ExpressApp {
    public enum Nesting { Any, Root, Nested }
    public enum MasterDetailMode { ListViewOnly, ListViewAndDetailView }
    public enum CollectionSourceMode { Normal, Proxy }

    /// <summary>
    /// There are no Closing or Closed events, so Close can't be cancelled and always returns true,
    /// unlike XAF's View, which raises them.
    /// </summary>
    public abstract class View : IDisposable {
        object control;
        protected View(bool isRoot) { IsRoot = isRoot; }
        public string Id { get; set; }
        public bool IsRoot { get; }
        IModelView model;
        public IModelView Model => model;
        protected void SetModel(IModelView value) { model = value; Id = value?.Id ?? Id; }
        public IObjectSpace ObjectSpace { get; protected set; }
        public XafApplication Application { get; protected set; }
        bool disposed;
        public virtual object CurrentObject { get; set; }
        public virtual IList SelectedObjects => CurrentObject == null ? new object[0] : new[] { CurrentObject };
        public object Control => control;
        public bool IsControlCreated => control != null;
        public event EventHandler ControlsCreated;
        public event EventHandler ControlsDestroying;
        public event EventHandler CurrentObjectChanged;
        public event EventHandler SelectionChanged;
        public void CreateControls() {
            if (control != null) return;
            control = CreateControlsCore();
            ControlsCreated?.Invoke(this, EventArgs.Empty);
        }
        protected abstract object CreateControlsCore();
        public void BreakLinksToControls() {
            if (control == null) return;
            ControlsDestroying?.Invoke(this, EventArgs.Empty);
            BreakLinksToControlsCore();
            control = null;
        }
        protected virtual void BreakLinksToControlsCore() { }
        protected void OnCurrentObjectChanged() => CurrentObjectChanged?.Invoke(this, EventArgs.Empty);
        protected void OnSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);
        public virtual void LoadModel(bool refresh) { if (refresh && control != null) { BreakLinksToControls(); CreateControls(); } }
        public virtual void Refresh() => ObjectSpace?.Refresh();
        public virtual ViewShortcut CreateShortcut() => new ViewShortcut(Id);
        public bool Close() {
            BreakLinksToControls();
            Dispose();
            return true;
        }
        public void Dispose() {
            if (disposed) return;
            disposed = true;
            if (IsRoot) ObjectSpace?.Dispose();
        }
        public override string ToString() => Id;
    }

    public abstract class ObjectView : View {
        protected ObjectView(bool isRoot) : base(isRoot) { }
        public ITypeInfo ObjectTypeInfo { get; protected set; }
        public new IModelObjectView Model => (IModelObjectView)base.Model;
    }

    public class ListView : ObjectView {
        public ListView(IModelListView model, CollectionSourceBase collectionSource, ListEditor editor, bool isRoot, XafApplication application) : base(isRoot) {
            SetModel(model); CollectionSource = collectionSource; Editor = editor; Application = application;
            ObjectSpace = collectionSource.ObjectSpace; ObjectTypeInfo = collectionSource.ObjectTypeInfo;
            collectionSource.CollectionChanged += (s, e) => { if (Editor != null && IsControlCreated) Editor.DataSource = CollectionSource.List; };
            if (editor != null) {
                editor.SelectionChanged += (s, e) => OnSelectionChanged();
                editor.FocusedObjectChanged += (s, e) => OnCurrentObjectChanged();
            }
        }
        public new IModelListView Model => (IModelListView)base.Model;
        public CollectionSourceBase CollectionSource { get; }
        public ListEditor Editor { get; }
        public DetailView EditView { get; set; }
        public override object CurrentObject { get => Editor?.FocusedObject; set { if (Editor != null) Editor.FocusedObject = value; } }
        public override IList SelectedObjects => Editor?.GetSelectedObjects() ?? new object[0];
        protected override object CreateControlsCore() {
            if (Editor == null) return null;
            Editor.Setup(CollectionSource, Application);
            var c = Editor.CreateControls();
            Editor.DataSource = CollectionSource.List;
            return c;
        }
        protected override void BreakLinksToControlsCore() => Editor?.BreakLinksToControls();
        public override void Refresh() { base.Refresh(); CollectionSource.Reload(); }
    }

    public class DetailView : ObjectView {
        object current;
        public DetailView(IModelDetailView model, IObjectSpace objectSpace, object obj, XafApplication application, bool isRoot) : base(isRoot) {
            SetModel(model); ObjectSpace = objectSpace; Application = application; current = obj;
            // The type info comes from the object alone, so a detail view made with a null object
            // has null ObjectTypeInfo. XAF takes it from the view model's class instead.
            ObjectTypeInfo = obj != null ? XafTypesInfo.Instance.FindTypeInfo(obj.GetType()) : null;
        }
        public new IModelDetailView Model => (IModelDetailView)base.Model;
        public LayoutManager LayoutManager { get; set; }
        public List<ViewItem> Items { get; } = new List<ViewItem>();
        public ViewItem FindItem(string id) => Items.FirstOrDefault(i => i.Id == id);
        public IEnumerable<T> GetItems<T>() => Items.OfType<T>();
        public override object CurrentObject {
            get => current;
            set { if (ReferenceEquals(current, value)) return; current = value; foreach (var i in Items) i.CurrentObject = value; OnCurrentObjectChanged(); OnSelectionChanged(); }
        }
        protected override object CreateControlsCore() {
            foreach (var i in Items) { i.CurrentObject = current; i.CreateControl(); }
            return LayoutManager?.LayoutControls(Model, Items) ?? Items.Select(i => i.Control).ToList();
        }
        protected override void BreakLinksToControlsCore() { foreach (var i in Items) i.BreakLinksToControl(); }
        public override void LoadModel(bool refresh) {
            bool created = IsControlCreated;
            if (created) BreakLinksToControls();
            Application?.CreateDetailViewItems(this);
            if (created) CreateControls();
        }
    }

    public class CriteriaDictionary : Dictionary<string, CriteriaOperator> {
        public event EventHandler Changed;
        public new CriteriaOperator this[string key] {
            get => TryGetValue(key, out var v) ? v : null;
            set { base[key] = value; Changed?.Invoke(this, EventArgs.Empty); }
        }
        public CriteriaOperator GetTotal() => Values.Where(c => !ReferenceEquals(c, null)).Aggregate((CriteriaOperator)null, (a, c) => ReferenceEquals(a, null) ? c : CriteriaOperator.And(a, c));
    }

    public abstract class CollectionSourceBase : IDisposable {
        IList list;
        protected CollectionSourceBase(IObjectSpace objectSpace, CollectionSourceMode mode = CollectionSourceMode.Normal) {
            ObjectSpace = objectSpace; Mode = mode;
            Criteria.Changed += (s, e) => Reload();
            if (objectSpace != null) objectSpace.Reloaded += (s, e) => Reload();
        }
        public IObjectSpace ObjectSpace { get; }
        public CollectionSourceMode Mode { get; }
        public bool IsServerMode { get; protected set; }
        public abstract ITypeInfo ObjectTypeInfo { get; }
        public Type ObjectType => ObjectTypeInfo?.Type;
        public CriteriaDictionary Criteria { get; } = new CriteriaDictionary();
        public IList List => list ?? (list = CreateList());
        public event EventHandler CollectionChanged;
        protected abstract IList CreateList();
        public virtual void Add(object obj) { if (!List.Contains(obj)) List.Add(obj); CollectionChanged?.Invoke(this, EventArgs.Empty); }
        public virtual void Reload() { list = null; CollectionChanged?.Invoke(this, EventArgs.Empty); }
        protected bool Fits(object o) {
            var c = Criteria.GetTotal();
            return ReferenceEquals(c, null) || c.Fit(o);
        }
        public virtual void Dispose() { }
    }

    public class CollectionSource : CollectionSourceBase {
        readonly ITypeInfo typeInfo;
        public CollectionSource(IObjectSpace objectSpace, Type objectType) : base(objectSpace) { typeInfo = XafTypesInfo.Instance.FindTypeInfo(objectType); }
        public override ITypeInfo ObjectTypeInfo => typeInfo;
        protected override IList CreateList() => ObjectSpace.GetObjects(ObjectType, Criteria.GetTotal());
    }

    public class PropertyCollectionSource : CollectionSourceBase {
        public PropertyCollectionSource(IObjectSpace objectSpace, Type masterObjectType, object masterObject, IMemberInfo memberInfo, bool isServerMode, CollectionSourceMode mode) : base(objectSpace, mode) {
            MasterObjectType = masterObjectType; MasterObject = masterObject; MemberInfo = memberInfo; IsServerMode = isServerMode;
        }
        public Type MasterObjectType { get; }
        public object MasterObject { get; private set; }
        public IMemberInfo MemberInfo { get; }
        public override ITypeInfo ObjectTypeInfo => MemberInfo.ListElementTypeInfo;
        public event EventHandler MasterObjectChanged;
        public void SetMasterObject(object masterObject) {
            if (ReferenceEquals(MasterObject, masterObject)) return;
            MasterObject = masterObject; Reload(); MasterObjectChanged?.Invoke(this, EventArgs.Empty);
        }
        public override void Add(object obj) {
            if (MasterObject != null && MemberInfo.GetValue(MasterObject) is IList all && !all.Contains(obj)) all.Add(obj);
            Reload();
        }
        protected override IList CreateList() {
            var all = MasterObject == null ? null : MemberInfo.GetValue(MasterObject) as IList;
            if (all == null) return new ArrayList();
            return Criteria.Count == 0 ? all : new ArrayList(all.Cast<object>().Where(Fits).ToList());
        }
    }
}

// Stand-in for DevExpress XAF (DevExpress.ExpressApp application and modules): not served by any registry here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Updating;

namespace DevExpress.ExpressApp {
    /// <summary>
    /// Setup orders the modules so that required module types come before the modules needing them,
    /// creating any required module not already listed. It then gathers the modules' public
    /// persistent types, parameterless controllers and attributed editor types by reflection. After
    /// that it runs module Setup, CustomizeTypesInfo, model building and the database updaters, and
    /// logs on when Security is set. Later calls return at once. Views are built from the model
    /// when it has a matching view, otherwise by id alone. Editors are chosen by attribute:
    /// interface data types win first, then the most derived type.
    /// </summary>
    public class UserFriendlyException : Exception {
        public UserFriendlyException(string message) : base(message) { }
        public UserFriendlyException(Exception inner) : base(inner.Message, inner) { }
    }
    public class ObjectSpaceCreatedEventArgs : EventArgs {
        public ObjectSpaceCreatedEventArgs(IObjectSpace objectSpace) { ObjectSpace = objectSpace; }
        public IObjectSpace ObjectSpace { get; }
    }
    public class CreateCustomModelDifferenceStoreEventArgs : EventArgs {
        public ModelStoreBase Store { get; set; }
        public bool Handled { get; set; }
    }

    public class ModuleTypeList : List<Type> {
        public ModuleTypeList(params Type[] types) : base(types) { }
        public new void Add(Type type) { if (type != null && !Contains(type)) base.Add(type); }
    }
    public class ModuleList : List<ModuleBase> { }

    public class ModuleBase : Component {
        public ModuleTypeList RequiredModuleTypes { get; } = new ModuleTypeList();
        public List<Type> AdditionalExportedTypes { get; } = new List<Type>();
        protected virtual ModuleTypeList GetRequiredModuleTypesCore() => new ModuleTypeList(RequiredModuleTypes.ToArray());
        internal ModuleTypeList GetRequiredModuleTypes() => GetRequiredModuleTypesCore();
        public virtual IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) => ModuleUpdater.EmptyModuleUpdaters;
        public virtual void Setup(XafApplication application) { }
        public virtual void CustomizeTypesInfo(ITypesInfo typesInfo) { }
        public virtual void ExtendModelInterfaces(ModelInterfaceExtenders extenders) { }
        public virtual void AddGeneratorUpdaters(ModelNodesGeneratorUpdaters updaters) { }
        public virtual void AddModelNodeUpdaters(IModelNodeUpdaterRegistrator updaterRegistrator) { }
        bool OwnAssembly => GetType().Assembly != typeof(ModuleBase).Assembly;
        protected virtual IEnumerable<Type> GetDeclaredControllerTypes() =>
            OwnAssembly ? GetType().Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(Controller).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null) : Type.EmptyTypes;
        internal IEnumerable<Type> GetExportedTypes() =>
            (OwnAssembly ? GetType().Assembly.GetTypes().Where(t => t.IsClass && t.IsPublic && typeof(DevExpress.Xpo.PersistentBase).IsAssignableFrom(t)) : Type.EmptyTypes).Concat(AdditionalExportedTypes);
        internal IEnumerable<Type> GetControllerTypes() => GetDeclaredControllerTypes();
        internal static IEnumerable<Type> GetEditorTypes(Assembly assembly) =>
            assembly.GetTypes().Where(t => !t.IsAbstract && (t.IsDefined(typeof(ListEditorAttribute), false) || t.IsDefined(typeof(PropertyEditorAttribute), false)));
    }

    public abstract class XafApplication : Component {
        public ModuleList Modules { get; } = new ModuleList();
        public ITypesInfo TypesInfo => XafTypesInfo.Instance;
        public IModelApplication Model { get; protected set; }
        public ISecurityStrategyBase Security { get; set; }
        public string ApplicationName { get; set; }
        public string ConnectionString { get; set; }
        public IObjectSpaceProvider ObjectSpaceProvider { get; protected set; }
        public Window MainWindow { get; protected set; }
        bool isSetup;
        public List<Type> ControllerTypes { get; } = new List<Type>();
        public List<Type> EditorTypes { get; } = new List<Type>();
        public List<Type> ExportedTypes { get; } = new List<Type>();

        public event EventHandler<ObjectSpaceCreatedEventArgs> ObjectSpaceCreated;
        public event EventHandler<CreateCustomModelDifferenceStoreEventArgs> CreateCustomModelDifferenceStore;
        public event EventHandler<CreateCustomModelDifferenceStoreEventArgs> CreateCustomUserModelDifferenceStore;

        public ModelStoreBase GetModelDifferenceStore() => RaiseStore(CreateCustomModelDifferenceStore);
        public ModelStoreBase GetUserModelDifferenceStore() => RaiseStore(CreateCustomUserModelDifferenceStore);
        ModelStoreBase RaiseStore(EventHandler<CreateCustomModelDifferenceStoreEventArgs> h) {
            var e = new CreateCustomModelDifferenceStoreEventArgs();
            h?.Invoke(this, e);
            return e.Handled ? e.Store : null;
        }

        public virtual void Setup() {
            if (isSetup) return;
            var ordered = new ModuleList();
            var added = Modules.ToList();
            foreach (var m in added.ToList()) AddModule(m, ordered, added);
            Modules.Clear(); Modules.AddRange(ordered);
            foreach (var m in Modules) {
                ExportedTypes.AddRange(m.GetExportedTypes().Where(t => !ExportedTypes.Contains(t)));
                ControllerTypes.AddRange(m.GetControllerTypes().Where(t => !ControllerTypes.Contains(t)));
            }
            foreach (var a in Modules.Select(m => m.GetType().Assembly).Distinct()) EditorTypes.AddRange(ModuleBase.GetEditorTypes(a).Where(t => !EditorTypes.Contains(t)));
            foreach (var t in ExportedTypes) TypesInfo.FindTypeInfo(t);
            // The provider here is always an XPObjectSpaceProvider built from ConnectionString,
            // whereas XAF has the application create its own provider.
            ObjectSpaceProvider = new DevExpress.ExpressApp.Xpo.XPObjectSpaceProvider(ConnectionString, null);
            foreach (var m in Modules) m.Setup(this);
            foreach (var m in Modules) m.CustomizeTypesInfo(TypesInfo);
            Model = DevExpress.ExpressApp.Model.Core.ModelBuilder.Build(this);
            UpdateDatabase();
            isSetup = true;
            if (Security != null) Logon();
        }
        static void AddModule(ModuleBase module, ModuleList ordered, List<ModuleBase> added) {
            if (ordered.Contains(module)) return;
            foreach (var t in module.GetRequiredModuleTypes()) {
                if (ordered.Any(m => m.GetType() == t)) continue;
                var existing = added.FirstOrDefault(m => m.GetType() == t);
                if (existing == null) { existing = (ModuleBase)Activator.CreateInstance(t); added.Add(existing); }
                AddModule(existing, ordered, added);
            }
            if (!ordered.Any(m => m.GetType() == module.GetType())) ordered.Add(module);
        }
        void UpdateDatabase() {
            using (var os = ObjectSpaceProvider.CreateUpdatingObjectSpace(true)) {
                // Every Setup runs all module updaters with version 0.0.0.0. XAF runs them only
                // when the database is behind and passes the stored version.
                var updaters = Modules.SelectMany(m => m.GetModuleUpdaters(os, new Version(0, 0, 0, 0)) ?? ModuleUpdater.EmptyModuleUpdaters).ToList();
                foreach (var u in updaters) u.UpdateDatabaseBeforeUpdateSchema();
                foreach (var u in updaters) u.UpdateDatabaseAfterUpdateSchema();
                os.CommitChanges();
            }
        }
        public virtual void Logon() {
            Security.Logon(CreateObjectSpace());
            DevExpress.ExpressApp.Model.Core.ModelBuilder.LoadUserDifferences(this);
        }
        public abstract void Start();
        public virtual void Exit() {
            DevExpress.ExpressApp.Model.Core.ModelBuilder.SaveUserDifferences(this);
        }

        public IObjectSpace CreateObjectSpace() {
            var os = ObjectSpaceProvider.CreateObjectSpace();
            ObjectSpaceCreated?.Invoke(this, new ObjectSpaceCreatedEventArgs(os));
            return os;
        }

        /// <summary>
        /// Ids here come from the type name alone, while XAF takes the default view ids from the
        /// model.
        /// </summary>
        public string FindListViewId(Type objectType) => objectType.Name + "_ListView";
        public string FindDetailViewId(Type objectType) => objectType.Name + "_DetailView";

        public virtual CollectionSourceBase CreateCollectionSource(IObjectSpace objectSpace, Type objectType, string listViewId) => new CollectionSource(objectSpace, objectType);
        public virtual PropertyCollectionSource CreatePropertyCollectionSource(IObjectSpace objectSpace, Type masterObjectType, object masterObject, IMemberInfo memberInfo, string listViewId, bool isServerMode, CollectionSourceMode mode) =>
            new PropertyCollectionSource(objectSpace, masterObjectType, masterObject, memberInfo, isServerMode, mode);
        public virtual ListView CreateListView(string listViewId, CollectionSourceBase collectionSource, bool isRoot) {
            var model = Model?.Views?[listViewId] as IModelListView;
            var view = new ListView(model, collectionSource, CreateListEditor(model, collectionSource), isRoot, this);
            if (model == null) view.Id = listViewId;
            return view;
        }
        public ListView CreateListView(IObjectSpace objectSpace, Type objectType, bool isRoot) =>
            CreateListView(FindListViewId(objectType), CreateCollectionSource(objectSpace, objectType, FindListViewId(objectType)), isRoot);
        public virtual DetailView CreateDetailView(IObjectSpace objectSpace, string detailViewId, bool isRoot, object obj) {
            var model = Model?.Views?[detailViewId] as IModelDetailView;
            var view = new DetailView(model, objectSpace, obj, this, isRoot) { LayoutManager = CreateLayoutManager(false) };
            if (model == null) view.Id = detailViewId;
            CreateDetailViewItems(view);
            return view;
        }
        protected internal virtual void CreateDetailViewItems(DetailView view) {
            foreach (var i in view.Items) i.Dispose();
            view.Items.Clear();
            var type = view.Model?.ModelClass?.TypeInfo?.Type ?? view.ObjectTypeInfo?.Type;
            if (view.Model?.Items == null) return;
            foreach (var item in view.Model.Items.OfType<IModelMemberViewItem>()) {
                var editor = CreatePropertyEditor(type, item);
                if (editor == null) continue;
                editor.SetView(view); editor.Setup(this); editor.CurrentObject = view.CurrentObject; view.Items.Add(editor);
            }
        }
        public DetailView CreateDetailView(IObjectSpace objectSpace, object obj, bool isRoot = true) => CreateDetailView(objectSpace, FindDetailViewId(obj.GetType()), isRoot, obj);
        protected virtual DevExpress.ExpressApp.Layout.LayoutManager CreateLayoutManager(bool simple) => null;
        public virtual View ProcessShortcut(ViewShortcut shortcut) {
            var type = (Model?.Views?[shortcut.ViewId] as IModelListView)?.ModelClass?.TypeInfo?.Type
                ?? throw new ArgumentException("Cannot find the list view '" + shortcut.ViewId + "'.");
            return CreateListView(shortcut.ViewId, CreateCollectionSource(CreateObjectSpace(), type, shortcut.ViewId), true);
        }
        static int Depth(Type t) { int d = 0; while (t != null) { d++; t = t.BaseType; } return d; }
        Type FindEditorType<TAttr>(Func<TAttr, bool> fits, Func<TAttr, Type> dataType) where TAttr : Attribute =>
            EditorTypes.SelectMany(t => t.GetCustomAttributes(typeof(TAttr), false).Cast<TAttr>().Where(fits).Select(a => new { t, d = dataType(a) }))
                .OrderByDescending(x => x.d.IsInterface ? 1000 : Depth(x.d)).Select(x => x.t).FirstOrDefault();
        public virtual ListEditor CreateListEditor(IModelListView modelListView, CollectionSourceBase collectionSource) {
            var objectType = collectionSource.ObjectType;
            var editorType = modelListView?.EditorType ?? FindEditorType<ListEditorAttribute>(a => a.IsDefault && a.ListElementType.IsAssignableFrom(objectType), a => a.ListElementType);
            return editorType == null ? null : (ListEditor)Activator.CreateInstance(editorType, modelListView);
        }
        public virtual PropertyEditor CreatePropertyEditor(Type objectType, IModelMemberViewItem item) {
            var member = objectType == null ? null : TypesInfo.FindTypeInfo(objectType).FindMember(item.PropertyName);
            var editorType = item.PropertyEditorType;
            if (editorType == null && member != null) {
                if (member.IsList) editorType = typeof(ListPropertyEditor);
                else {
                    var alias = member.FindAttribute<DevExpress.Persistent.Base.EditorAliasAttribute>()?.Alias;
                    var mt = Nullable.GetUnderlyingType(member.MemberType) ?? member.MemberType;
                    editorType = (alias == null ? null : FindEditorType<PropertyEditorAttribute>(a => a.Alias == alias, a => a.PropertyType ?? typeof(object)))
                        ?? FindEditorType<PropertyEditorAttribute>(a => a.IsDefaultEditor && a.PropertyType != null && a.PropertyType.IsAssignableFrom(mt), a => a.PropertyType);
                }
            }
            return editorType == null ? null : (PropertyEditor)Activator.CreateInstance(editorType, objectType, item);
        }
        public virtual Window CreateWindow(TemplateContext context, ICollection<Controller> controllers, bool isMain) {
            var window = new Window(this, controllers ?? CreateControllers(), isMain);
            if (isMain) MainWindow = window;
            return window;
        }
        public virtual NestedFrame CreateNestedFrame(ViewItem viewItem, TemplateContext context) =>
            new NestedFrame(this, viewItem, CreateControllers());
        public virtual List<Controller> CreateControllers() =>
            ControllerTypes.Select(t => (Controller)Activator.CreateInstance(t)).ToList();
    }

    // Only list views are reached through shortcuts here (navigation items and the project's view resets).
    public class ViewShortcut {
        public ViewShortcut(string viewId) { ViewId = viewId; }
        public string ViewId { get; }
    }
}

namespace DevExpress.ExpressApp.Updating {
    public class ModuleUpdater {
        public static readonly ModuleUpdater[] EmptyModuleUpdaters = new ModuleUpdater[0];
        /// <summary>
        /// currentDBVersion is dropped here, unlike XAF's ModuleUpdater, which exposes it as
        /// CurrentDBVersion.
        /// </summary>
        public ModuleUpdater(IObjectSpace objectSpace, Version currentDBVersion) { ObjectSpace = objectSpace; }
        public IObjectSpace ObjectSpace { get; }
        public virtual void UpdateDatabaseBeforeUpdateSchema() { }
        public virtual void UpdateDatabaseAfterUpdateSchema() { }
    }
}

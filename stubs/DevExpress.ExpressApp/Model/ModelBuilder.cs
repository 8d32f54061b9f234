// Stand-in for DevExpress XAF (DevExpress.ExpressApp application model building): not served by any registry here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp.Model.Core {
    /// <summary>
    /// This base class is empty in this stub, so nothing derived from it builds nodes; in XAF,
    /// generators derive from it and override an abstract GenerateNodesCore method that fills the
    /// node they are given.
    /// </summary>
    public abstract class ModelNodesGeneratorBase { }

    public static class ModelBuilder {
        public static IModelApplication Build(XafApplication application) {
            var ctx = new ModelContext();
            var modules = application.Modules.ToList();
            foreach (var a in new[] { typeof(ModelNode).Assembly }.Concat(modules.Select(m => m.GetType().Assembly)).Distinct()) ctx.AddLogic(a);
            foreach (var m in modules) m.ExtendModelInterfaces(ctx.Extenders);
            foreach (var t in application.ControllerTypes.Where(typeof(IModelExtender).IsAssignableFrom)) {
                var c = (IModelExtender)Activator.CreateInstance(t);
                c.ExtendModelInterfaces(ctx.Extenders);
                (c as IDisposable)?.Dispose();
            }
            foreach (var m in modules) m.AddGeneratorUpdaters(ctx.GeneratorUpdaters);
            var registrator = new Registrator(ctx);
            foreach (var m in modules) m.AddModelNodeUpdaters(registrator);

            var app = ctx.Create(typeof(IModelApplication), null, "Application", false);
            Generate(app, application);
            foreach (var asm in modules.Select(m => m.GetType().Assembly).Distinct())
                foreach (var res in asm.GetManifestResourceNames().Where(r => r.EndsWith(".xafml", StringComparison.OrdinalIgnoreCase)))
                    using (var reader = new StreamReader(asm.GetManifestResourceStream(res))) ApplyXml(app, XElement.Parse(reader.ReadToEnd()));
            ctx.RunNodeUpdaters(app);
            LoadStore(app, application.GetModelDifferenceStore());
            new NodeState(app, true);
            return (IModelApplication)app;
        }

        public static void LoadUserDifferences(XafApplication application) {
            var app = (ModelNode)application.Model;
            LoadStore(app, app.Ctx.UserStore = application.GetUserModelDifferenceStore());
            new NodeState(app, true);
        }
        public static void SaveUserDifferences(XafApplication application) {
            var app = (ModelNode)application.Model;
            app.Ctx.UserStore?.SaveDifference(app);
        }

        static void LoadStore(ModelNode app, ModelStoreBase store) {
            if (store == null) return;
            store.Baseline = new NodeState(app, false);
            store.Load(app);
            app.Ctx.RunNodeUpdaters(app);
        }

        sealed class Registrator : IModelNodeUpdaterRegistrator {
            readonly ModelContext ctx;
            public Registrator(ModelContext ctx) { this.ctx = ctx; }
            public void AddUpdater<T>(IModelNodeUpdater<T> updater) where T : IModelNode =>
                ctx.NodeUpdaters.Add(new KeyValuePair<Type, Action<ModelNode>>(typeof(T), n => updater.UpdateNode((T)(object)n, n.Application)));
        }

        static string Split(string name) => Regex.Replace(name ?? "", "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");

        static void Defaults(ModelNode node, IEnumerable<ModelDefaultAttribute> defaults) {
            foreach (var d in defaults) {
                var name = node.Ctx.PropNames(node.GetType()).FirstOrDefault(p => string.Equals(p, d.PropertyName, StringComparison.OrdinalIgnoreCase));
                node.Write(name ?? d.PropertyName, d.PropertyValue);
            }
        }

        static void Generate(ModelNode app, XafApplication application) {
            var bo = app.Child("BOModel");
            var types = new List<Type>();
            foreach (var t in application.ExportedTypes)
                for (var b = t; b != null && b != typeof(object) && b.Assembly != typeof(object).Assembly; b = b.BaseType)
                    if (!types.Contains(b) && !b.IsGenericType) types.Add(b);
            foreach (var type in types) {
                var ti = application.TypesInfo.FindTypeInfo(type);
                var c = bo.Add(typeof(IModelClass), type.FullName);
                c.Values["TypeInfo"] = ti;
                c.Values["Caption"] = ti.FindAttribute<System.ComponentModel.DisplayNameAttribute>()?.DisplayName ?? Split(ti.Name);
                var options = ti.FindAttribute<DefaultListViewOptionsAttribute>();
                if (options != null) {
                    c.Values["DefaultListViewMasterDetailMode"] = options.MasterDetailMode;
                    c.Values["DefaultListViewAllowEdit"] = options.AllowEdit;
                    c.Values["DefaultListViewNewItemRowPosition"] = options.NewItemRowPosition;
                }
                Defaults(c, ti.FindAttributes<ModelDefaultAttribute>());
                var members = c.Child("OwnMembers");
                foreach (var mi in ti.OwnMembers.Where(x => x.IsPublic)) {
                    var m = members.Add(typeof(IModelMember), mi.Name);
                    m.Values["MemberInfo"] = mi;
                    m.Values["Caption"] = mi.DisplayName != mi.Name ? mi.DisplayName : Split(mi.Name);
                    m.Values["Size"] = mi.FindAttribute<SizeAttribute>()?.Size ?? (mi.MemberType == typeof(string) ? 100 : 0);
                    Defaults(m, mi.FindAttributes<ModelDefaultAttribute>());
                }
            }

            var views = app.Child("Views");
            var boModel = (IModelBOModel)bo;
            foreach (IModelClass c in boModel) {
                AddListView(views, c.ShortName + "_ListView", c);
                if (views.Child(c.ShortName + "_DetailView") == null) {
                    var dv = views.Add(typeof(IModelDetailView), c.ShortName + "_DetailView");
                    dv.Values["ModelClass"] = c;
                    GenerateItems(dv);
                }
                foreach (var m in c.AllMembers.Where(m => m.MemberInfo.IsList)) {
                    var element = boModel.GetClass(m.MemberInfo.ListElementType);
                    if (element != null) AddListView(views, c.ShortName + "_" + m.Name + "_ListView", element);
                }
            }

            var navigation = app.Child("NavigationItems").Child("Items");
            foreach (IModelClass c in boModel) {
                var a = c.TypeInfo.FindAttribute<NavigationItemAttribute>();
                if (a == null || !a.IsNavigationItem || c.DefaultListView == null) continue;
                var group = a.GroupName ?? "Default";
                var g = navigation.Child(group) ?? navigation.Add(typeof(IModelNavigationItem), group);
                var item = g.Child("Items").Add(typeof(IModelNavigationItem), c.DefaultListView.Id);
                item.Values["View"] = c.DefaultListView;
            }
        }

        static void AddListView(ModelNode views, string id, IModelClass c) {
            if (views.Child(id) != null) return;
            var lv = views.Add(typeof(IModelListView), id);
            lv.Values["ModelClass"] = c;
            GenerateColumns(lv);
        }

        static void GenerateColumns(ModelNode lv) {
            var c = ((IModelListView)lv).ModelClass;
            var columns = lv.Child("Columns");
            if (c == null || columns.Nodes.Count > 0) return;
            int i = 0;
            foreach (var m in NaturalMembers(c)) {
                var mi = m.MemberInfo;
                if (mi.IsList || !mi.IsPublic || !mi.IsVisible) continue;
                bool show = mi.FindAttribute<VisibleInListViewAttribute>()?.Value ?? !mi.IsKey;
                var col = columns.Add(typeof(IModelColumn), m.Name);
                col.Values["PropertyName"] = m.Name; col.Values["ModelMember"] = m; col.Values["Index"] = show ? i++ : -1;
            }
            foreach (var u in lv.Ctx.GeneratorUpdaters.Where(u => u.GeneratorType == typeof(ModelListViewColumnsNodesGenerator))) u.UpdateNode(columns);
        }

        // Inherited members first, each class in declaration order.
        static IEnumerable<IModelMember> NaturalMembers(IModelClass c) {
            var chain = new List<IModelClass>();
            for (var k = c; k != null; k = k.BaseClass) chain.Insert(0, k);
            return c.AllMembers.OrderBy(m => chain.IndexOf(m.ModelClass));
        }

        static void GenerateItems(ModelNode dv) {
            var c = ((IModelDetailView)dv).ModelClass;
            var items = dv.Child("Items");
            if (c == null || items.Nodes.Count > 0) return;
            int i = 0;
            foreach (var m in NaturalMembers(c).Where(m => m.MemberInfo.IsPublic && m.MemberInfo.IsVisible && (m.MemberInfo.FindAttribute<VisibleInDetailViewAttribute>()?.Value ?? !m.MemberInfo.IsKey))) {
                var item = items.Add(typeof(IModelPropertyEditor), m.Name);
                item.Values["PropertyName"] = m.Name; item.Values["ModelMember"] = m; item.Values["Index"] = i++;
            }
        }

        static readonly Dictionary<string, Type> ElementTypes = new Dictionary<string, Type> {
            ["ListView"] = typeof(IModelListView), ["DetailView"] = typeof(IModelDetailView), ["PropertyEditor"] = typeof(IModelPropertyEditor)
        };

        static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            ["ViewId"] = "View", ["ClassName"] = "ModelClass"
        };

        internal static void ApplyXml(ModelNode node, XElement e, bool created = false) {
            foreach (var a in e.Attributes()) {
                var name = a.Name.LocalName;
                if (name != "Id" && name != "Removed") node.Write(Aliases.TryGetValue(name, out var real) ? real : name, a.Value);
            }
            if (created && node is IModelListView) GenerateColumns(node);
            if (created && node is IModelDetailView) GenerateItems(node);
            foreach (var ce in e.Elements()) {
                var name = ce.Name.LocalName;
                var child = node.Nodes.FirstOrDefault(c => c.IsProp && c.NodeId == name);
                if (child != null) { ApplyXml(child, ce); continue; }
                var list = node.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IModelList<>));
                if (list == null) continue;
                var type = list.GetGenericArguments()[0];
                if (ElementTypes.TryGetValue(name, out var t) && type.IsAssignableFrom(t)) type = t;
                var id = (string)ce.Attribute(node.Ctx.KeyOf(type) ?? "Id") ?? (string)ce.Attribute("Id");
                if (id == null) continue;
                var item = node.Nodes.FirstOrDefault(c => !c.IsProp && c.NodeId == id);
                if (string.Equals((string)ce.Attribute("Removed"), "True", StringComparison.OrdinalIgnoreCase)) item?.Remove();
                else ApplyXml(item ?? node.Add(type, id), ce, item == null);
            }
        }

        static string ElementName(ModelNode n) =>
            n.IsProp ? n.NodeId : Regex.Replace(n.NodeType.Name, "^I(Model)?", "");

        internal static XElement Diff(ModelNode n, NodeState s) {
            var e = new XElement(n.Owner == null ? "Application" : ElementName(n));
            if (!n.IsProp && n.Owner != null) e.SetAttributeValue("Id", n.NodeId);
            foreach (var p in n.Values)
                if (s == null || !s.Has(p.Key) || ModelNode.ToText(s.Value(p.Key)) != ModelNode.ToText(p.Value))
                    e.SetAttributeValue(p.Key, ModelNode.ToText(p.Value));
            foreach (var c in n.Nodes) {
                var ce = Diff(c, s?.Of(c));
                if (ce != null) e.Add(ce);
            }
            if (s != null)
                foreach (var p in s.Children.Where(p => !p.Key.IsProp && !n.Nodes.Contains(p.Key)))
                    e.Add(new XElement(ElementName(p.Key), new XAttribute("Id", p.Key.NodeId), new XAttribute("Removed", "True")));
            return s != null && !e.HasElements && e.Attributes().All(a => a.Name == "Id") ? null : e;
        }
    }
}

namespace DevExpress.ExpressApp.Model.NodeGenerators {
    /// <summary>
    /// This class is empty in this stub and builds no columns; ModelBuilder.GenerateColumns creates
    /// them, and this type serves only to pick which generator updaters run on the new Columns
    /// node.
    /// </summary>
    public class ModelListViewColumnsNodesGenerator : Core.ModelNodesGeneratorBase { }
}

namespace DevExpress.ExpressApp {
    using DevExpress.ExpressApp.Model.Core;

    public abstract class ModelStoreBase {
        internal NodeState Baseline;
        public abstract void Load(ModelNode model);
        public abstract void SaveDifference(ModelNode model);
        protected static void LoadXml(ModelNode model, string xml) {
            if (!string.IsNullOrWhiteSpace(xml)) ModelBuilder.ApplyXml(model, XElement.Parse(xml));
        }
        protected string GetDifferenceXml(ModelNode model) => (ModelBuilder.Diff(model, Baseline) ?? new XElement("Application")).ToString();
    }

    public class ModelDifferenceDbStore : ModelStoreBase {
        readonly XafApplication application;
        readonly Type modelDifferenceType;
        readonly bool isShared;
        readonly string contextId;
        public ModelDifferenceDbStore(XafApplication application, Type modelDifferenceType, bool isSharedModelStore, string contextId) {
            this.application = application; this.modelDifferenceType = modelDifferenceType; isShared = isSharedModelStore; this.contextId = contextId;
        }
        string UserId => isShared ? null : SecuritySystem.CurrentUserId?.ToString();
        IModelDifference Find(IObjectSpace os) =>
            os.GetObjects(modelDifferenceType).OfType<IModelDifference>().FirstOrDefault(d => d.UserId == UserId && d.ContextId == contextId);
        IModelDifferenceAspect Aspect(IModelDifference d) => d.Aspects.FirstOrDefault(a => string.IsNullOrEmpty(a.Name));

        public override void Load(ModelNode model) {
            if (!isShared && UserId == null) return;
            using (var os = application.CreateObjectSpace()) {
                var d = Find(os);
                if (d != null) LoadXml(model, Aspect(d)?.Xml);
            }
        }
        public override void SaveDifference(ModelNode model) {
            if (!isShared && UserId == null) return;
            using (var os = application.CreateObjectSpace()) {
                var d = Find(os);
                if (d == null) {
                    d = (IModelDifference)os.CreateObject(modelDifferenceType);
                    d.UserId = UserId; d.ContextId = contextId;
                }
                var aspect = Aspect(d);
                if (aspect == null) {
                    aspect = (IModelDifferenceAspect)os.CreateObject(typeof(DevExpress.Persistent.BaseImpl.ModelDifferenceAspect));
                    aspect.Name = ""; aspect.Owner = d;
                }
                aspect.Xml = GetDifferenceXml(model);
                os.CommitChanges();
            }
        }
    }
}

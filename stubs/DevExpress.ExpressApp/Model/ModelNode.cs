// Stand-in for DevExpress XAF (DevExpress.ExpressApp application model nodes): not served by any registry here.
// Nodes are Castle.Core interface proxies deriving from ModelNode, which keeps the values by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Castle.DynamicProxy;
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp.Model {
    public sealed class ModelInterfaceExtenders {
        internal readonly Dictionary<Type, List<Type>> Map = new Dictionary<Type, List<Type>>();
        public void Add<TTarget, TExtender>() {
            if (!Map.TryGetValue(typeof(TTarget), out var list)) Map[typeof(TTarget)] = list = new List<Type>();
            if (!list.Contains(typeof(TExtender))) list.Add(typeof(TExtender));
        }
    }

    public abstract class ModelNodesGeneratorUpdater<T> : Core.IModelNodesGeneratorUpdater where T : Core.ModelNodesGeneratorBase {
        public Type GeneratorType => typeof(T);
        public abstract void UpdateNode(Core.ModelNode node);
    }
}

namespace DevExpress.ExpressApp.Model.Core {
    public interface IModelNodesGeneratorUpdater {
        Type GeneratorType { get; }
        void UpdateNode(ModelNode node);
    }
    public sealed class ModelNodesGeneratorUpdaters : IEnumerable<IModelNodesGeneratorUpdater> {
        readonly List<IModelNodesGeneratorUpdater> list = new List<IModelNodesGeneratorUpdater>();
        public void Add(IModelNodesGeneratorUpdater updater) => list.Add(updater);
        public IEnumerator<IModelNodesGeneratorUpdater> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }
    public interface IModelNodeUpdater<T> where T : IModelNode {
        void UpdateNode(T node, IModelApplication application);
    }
    public interface IModelNodeUpdaterRegistrator {
        void AddUpdater<T>(IModelNodeUpdater<T> updater) where T : IModelNode;
    }

    /// <summary>
    /// Each node keeps one flat dictionary of values, and a getter reads a stored value first, then
    /// a static Get_ domain-logic method, then the property's DefaultValue attribute. The library's
    /// model instead stacks layers of generated values and user differences, which this stub does
    /// not have. HasValue is true only for a value written on this node, and ClearValue just drops
    /// the entry.
    /// </summary>
    public class ModelNode {
        internal ModelContext Ctx;
        internal Type NodeType;
        internal ModelNode Owner;
        internal string NodeId;
        internal bool IsProp;
        internal Dictionary<string, object> Values = new Dictionary<string, object>();
        internal List<ModelNode> Nodes = new List<ModelNode>();
        internal NodeState Built;

        public IModelNode Parent => (IModelNode)Owner;
        public IModelApplication Application => Root as IModelApplication;
        internal ModelNode Root { get { var n = this; while (n.Owner != null) n = n.Owner; return n; } }
        public string Id { get => NodeId; set => NodeId = value; }
        public int? Index { get => (int?)Read("Index", typeof(int?)); set => Write("Index", value); }
        public bool HasValue(string name) => Values.ContainsKey(name);
        public T GetValue<T>(string name) => (T)Read(name, typeof(T));
        public void SetValue<T>(string name, T value) => Write(name, value);
        public void ClearValue(string name) => Values.Remove(name);
        public T AddNode<T>(string id) where T : IModelNode => (T)(object)Add(typeof(T), id);
        public IModelNode AddClonedNode(IModelNode sourceNode, string id) {
            var src = (ModelNode)sourceNode;
            var c = Add(src.NodeType, id);
            c.CopyFrom(src);
            c.NodeId = id;
            return (IModelNode)c;
        }
        public void Remove() => Owner?.Nodes.Remove(this);
        public void Undo() { if (Built != null) Built.Restore(this); else Values.Clear(); }
        public override string ToString() => NodeId;

        internal ModelNode Child(string id) => Nodes.FirstOrDefault(n => n.NodeId == id);
        internal IEnumerable<ModelNode> Items =>
            Nodes.Where(n => !n.IsProp).Select((n, i) => new { n, i }).OrderBy(p => p.n.Index ?? p.i).Select(p => p.n);
        internal IEnumerable<ModelNode> All => new[] { this }.Concat(Nodes.SelectMany(n => n.All));

        internal ModelNode Add(Type type, string id) {
            if (Nodes.Any(n => n.NodeId == id)) throw new InvalidOperationException($"The '{NodeId}' node already contains a node with the '{id}' identifier.");
            var node = Ctx.Create(type, this, id, false);
            Nodes.Add(node);
            return node;
        }
        void CopyFrom(ModelNode src) {
            Values = new Dictionary<string, object>(src.Values);
            foreach (var n in src.Nodes) {
                if (n.IsProp) Child(n.NodeId)?.CopyFrom(n);
                else Add(n.NodeType, n.NodeId).CopyFrom(n);
            }
        }

        internal object Read(string name, Type type) {
            if (name == "Id" || name == Ctx.KeyOf(GetType())) return NodeId;
            if (Values.TryGetValue(name, out var v)) return Convert(v, type);
            var logic = Ctx.Logic(GetType(), "Get_" + name, 0);
            if (logic != null) return Convert(ModelContext.Call(logic, null, new object[] { this }), type);
            var dv = Ctx.Prop(GetType(), name)?.GetCustomAttribute<DefaultValueAttribute>();
            return Convert(dv?.Value, type);
        }
        internal void Write(string name, object value) {
            if (name == "Id" || name == Ctx.KeyOf(GetType())) NodeId = value?.ToString();
            else Values[name] = value;
        }

        internal object Convert(object v, Type t) {
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null || v is string e && e.Length == 0 && u != typeof(string)) return t.IsValueType && u == t ? Activator.CreateInstance(t) : null;
            if (t.IsInstanceOfType(v)) return v;
            if (u == typeof(string)) return ToText(v);
            if (v is string s) {
                if (typeof(IModelNode).IsAssignableFrom(u)) return Resolve(s, u);
                if (u == typeof(Type)) return ModelContext.FindType(s);
                if (u.IsEnum) return Enum.Parse(u, s, true);
                return TypeDescriptor.GetConverter(u).ConvertFromInvariantString(s);
            }
            if (u.IsEnum) return Enum.ToObject(u, v);
            return System.Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
        }
        internal static string ToText(object v) =>
            v == null ? null : v is string s ? s : v is ModelNode n ? n.NodeId : v is Type t ? t.FullName :
            TypeDescriptor.GetConverter(v.GetType()).ConvertToInvariantString(v);

        object Resolve(string id, Type t) {
            if (t == typeof(IModelMember)) {
                var view = this; while (view != null && !(view is IModelObjectView)) view = view.Owner;
                var cls = ((IModelObjectView)view)?.ModelClass ?? (this as IModelMember)?.ModelClass;
                if (cls != null) return cls.FindMember(id);
            }
            var root = Root;
            var pool = typeof(IModelView).IsAssignableFrom(t) ? root.Child("Views")?.Nodes
                : typeof(IModelClass).IsAssignableFrom(t) ? root.Child("BOModel")?.Nodes : null;
            return (pool ?? root.All).FirstOrDefault(n => n.NodeId == id && t.IsInstanceOfType(n));
        }
    }

    internal sealed class NodeState {
        readonly string id;
        readonly Dictionary<string, object> values;
        internal readonly List<KeyValuePair<ModelNode, NodeState>> Children;
        internal NodeState(ModelNode n, bool mark) {
            id = n.NodeId; values = new Dictionary<string, object>(n.Values);
            Children = n.Nodes.Select(c => new KeyValuePair<ModelNode, NodeState>(c, new NodeState(c, mark))).ToList();
            if (mark) n.Built = this;
        }
        internal object Value(string name) => values.TryGetValue(name, out var v) ? v : null;
        internal bool Has(string name) => values.ContainsKey(name);
        internal NodeState Of(ModelNode child) => Children.FirstOrDefault(p => p.Key == child).Value;
        internal void Restore(ModelNode n) {
            n.NodeId = id; n.Values = new Dictionary<string, object>(values);
            n.Nodes = Children.Select(p => p.Key).ToList();
            foreach (var p in Children) { p.Key.Owner = n; p.Value.Restore(p.Key); }
        }
    }

    internal sealed class ModelContext : IInterceptor {
        static readonly ProxyGenerator Generator = new ProxyGenerator();
        static readonly ProxyGenerationOptions Options = new ProxyGenerationOptions { BaseTypeForInterfaceProxy = typeof(ModelNode) };
        static readonly Dictionary<MethodInfo, MethodInfo> NodeMethods = typeof(IModelNode).GetMethods().ToDictionary(m => m, m =>
            typeof(ModelNode).GetMethods().First(x => x.Name == m.Name && x.IsGenericMethodDefinition == m.IsGenericMethodDefinition &&
                x.GetParameters().Select(p => p.ParameterType.IsGenericParameter ? null : p.ParameterType)
                    .SequenceEqual(m.GetParameters().Select(p => p.ParameterType.IsGenericParameter ? null : p.ParameterType))));
        static readonly MethodInfo CastMethod = typeof(Enumerable).GetMethod(nameof(Enumerable.Cast));

        internal readonly ModelInterfaceExtenders Extenders = new ModelInterfaceExtenders();
        internal readonly ModelNodesGeneratorUpdaters GeneratorUpdaters = new ModelNodesGeneratorUpdaters();
        internal readonly Dictionary<Type, List<Type>> LogicTypes = new Dictionary<Type, List<Type>>();
        internal readonly List<KeyValuePair<Type, Action<ModelNode>>> NodeUpdaters = new List<KeyValuePair<Type, Action<ModelNode>>>();
        internal ModelStoreBase UserStore;
        readonly Dictionary<(Type, string, int), MethodInfo> logic = new Dictionary<(Type, string, int), MethodInfo>();
        readonly Dictionary<Type, Dictionary<string, PropertyInfo>> props = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

        internal void AddLogic(Assembly assembly) {
            Type[] types;
            try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var t in types)
                foreach (DomainLogicAttribute a in t.GetCustomAttributes(typeof(DomainLogicAttribute), false)) {
                    if (!LogicTypes.TryGetValue(a.InterfaceType, out var list)) LogicTypes[a.InterfaceType] = list = new List<Type>();
                    if (!list.Contains(t)) list.Add(t);
                }
        }

        internal ModelNode Create(Type type, ModelNode owner, string id, bool isProp) {
            var extra = Extenders.Map.Where(p => p.Key.IsAssignableFrom(type)).SelectMany(p => p.Value)
                .Where(x => !x.IsAssignableFrom(type)).Distinct().ToArray();
            var n = (ModelNode)Generator.CreateInterfaceProxyWithoutTarget(type, extra, Options, this);
            n.Ctx = this; n.NodeType = type; n.Owner = owner; n.NodeId = id; n.IsProp = isProp;
            foreach (var p in Props(n.GetType()).Values)
                if (!p.CanWrite && typeof(IModelNode).IsAssignableFrom(p.PropertyType) && Logic(n.GetType(), "Get_" + p.Name, 0) == null)
                    n.Nodes.Add(Create(p.PropertyType, n, p.Name, true));
            return n;
        }

        Dictionary<string, PropertyInfo> Props(Type proxyType) {
            if (!props.TryGetValue(proxyType, out var map)) {
                props[proxyType] = map = new Dictionary<string, PropertyInfo>();
                foreach (var i in proxyType.GetInterfaces().Where(i => i != typeof(IModelNode) && !i.IsGenericType))
                    foreach (var p in i.GetProperties().Where(p => p.GetIndexParameters().Length == 0))
                        if (!map.ContainsKey(p.Name)) map[p.Name] = p;
            }
            return map;
        }
        internal PropertyInfo Prop(Type proxyType, string name) => Props(proxyType).TryGetValue(name, out var p) ? p : null;
        internal IEnumerable<string> PropNames(Type proxyType) => Props(proxyType).Keys;
        internal string KeyOf(Type type) =>
            new[] { type }.Concat(type.GetInterfaces()).Select(i => i.GetCustomAttribute<KeyPropertyAttribute>()).FirstOrDefault(a => a != null)?.PropertyName;

        internal MethodInfo Logic(Type proxyType, string name, int argc) {
            var key = (proxyType, name, argc);
            if (!logic.TryGetValue(key, out var m)) {
                logic[key] = m = proxyType.GetInterfaces().Where(LogicTypes.ContainsKey).SelectMany(i => LogicTypes[i])
                    .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    .Where(x => x.Name == name && x.GetParameters().Length == argc + 1 && x.GetParameters()[0].ParameterType.IsAssignableFrom(proxyType))
                    .OrderByDescending(x => x.GetParameters()[0].ParameterType.GetInterfaces().Length).FirstOrDefault();
            }
            return m;
        }

        internal void RunNodeUpdaters(ModelNode app) {
            foreach (var u in NodeUpdaters)
                foreach (var n in app.All.Where(u.Key.IsInstanceOfType).ToList()) u.Value(n);
        }

        internal static object Call(MethodInfo m, object target, object[] args) {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        internal static Type FindType(string name) =>
            Type.GetType(name) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);

        /// <summary>
        /// Every node-interface call goes through this interceptor. IModelNode members map to
        /// ModelNode methods of the same name, getters and setters map to Read and Write, and any
        /// other method goes to a matching static domain-logic method with the node as its first
        /// argument. When no such method exists the call throws NotSupportedException, where the
        /// library's model would compile node classes that implement the members.
        /// </summary>
        public void Intercept(IInvocation inv) {
            var n = (ModelNode)inv.Proxy;
            var m = inv.Method;
            var decl = m.DeclaringType;
            if (decl == typeof(IModelNode)) {
                var target = NodeMethods[m.IsGenericMethod ? m.GetGenericMethodDefinition() : m];
                if (target.IsGenericMethodDefinition) target = target.MakeGenericMethod(inv.GenericArguments);
                inv.ReturnValue = Call(target, n, inv.Arguments);
            } else if (decl == typeof(IEnumerable)) {
                inv.ReturnValue = n.Items.GetEnumerator();
            } else if (decl.IsGenericType && decl.GetGenericTypeDefinition() == typeof(IEnumerable<>)) {
                var cast = (IEnumerable)CastMethod.MakeGenericMethod(decl.GetGenericArguments()[0]).Invoke(null, new object[] { n.Items });
                inv.ReturnValue = cast.GetEnumerator();
            } else if (decl.IsGenericType && decl.GetGenericTypeDefinition() == typeof(IModelList<>)) {
                var items = n.Items.ToList();
                inv.ReturnValue = m.Name == "get_Count" ? items.Count
                    : inv.Arguments[0] is int i ? items[i] : (object)items.FirstOrDefault(x => x.NodeId == (string)inv.Arguments[0]);
            } else if (m.IsSpecialName && m.Name.StartsWith("get_") && inv.Arguments.Length == 0) {
                var name = m.Name.Substring(4);
                var child = typeof(IModelNode).IsAssignableFrom(m.ReturnType) ? n.Nodes.FirstOrDefault(c => c.IsProp && c.NodeId == name) : null;
                inv.ReturnValue = child ?? n.Read(name, m.ReturnType);
            } else if (m.IsSpecialName && m.Name.StartsWith("set_") && inv.Arguments.Length == 1) {
                n.Write(m.Name.Substring(4), inv.Arguments[0]);
            } else {
                var l = Logic(inv.Proxy.GetType(), m.Name, inv.Arguments.Length)
                    ?? throw new NotSupportedException($"No domain logic implements {decl.Name}.{m.Name}.");
                inv.ReturnValue = Call(l, null, new object[] { n }.Concat(inv.Arguments).ToArray());
            }
        }
    }
}

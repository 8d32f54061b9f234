// Stand-in for DevExpress XAF (DevExpress.ExpressApp.DC types info): not served by any registry here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DevExpress.ExpressApp.DC {
    public interface ITypesInfo {
        ITypeInfo FindTypeInfo(Type type);
        ITypeInfo FindTypeInfo(string typeName);
    }
    public interface ITypeInfo {
        Type Type { get; }
        string Name { get; }
        string FullName { get; }
        ITypeInfo Base { get; }
        bool IsPersistent { get; }
        bool IsAbstract { get; }
        bool IsInterface { get; }
        IEnumerable<IMemberInfo> Members { get; }
        IEnumerable<IMemberInfo> OwnMembers { get; }
        IEnumerable<ITypeInfo> Descendants { get; }
        IMemberInfo FindMember(string name);
        IMemberInfo CreateMember(string memberName, Type memberType);
        T FindAttribute<T>() where T : Attribute;
        IEnumerable<T> FindAttributes<T>() where T : Attribute;
    }
    public interface IMemberInfo {
        string Name { get; }
        string DisplayName { get; }
        ITypeInfo Owner { get; }
        Type MemberType { get; }
        ITypeInfo MemberTypeInfo { get; }
        bool IsList { get; }
        Type ListElementType { get; }
        ITypeInfo ListElementTypeInfo { get; }
        bool IsProperty { get; }
        bool IsPublic { get; }
        bool IsPersistent { get; }
        bool IsReadOnly { get; }
        /// <summary>
        /// Types join the registry only on first lookup, so Descendants lists only subclasses that
        /// some code has already looked up; XAF registers module types in advance and returns all
        /// of them.
        /// </summary>
        bool IsVisible { get; }
        bool IsKey { get; }
        object GetValue(object obj);
        void SetValue(object obj, object value);
        T FindAttribute<T>() where T : Attribute;
        IEnumerable<T> FindAttributes<T>() where T : Attribute;
    }

    public static class XafTypesInfo {
        static ITypesInfo instance;
        public static ITypesInfo Instance => instance ?? (instance = new TypesInfo());
    }

    public class TypesInfo : ITypesInfo {
        readonly Dictionary<Type, TypeInfo> types = new Dictionary<Type, TypeInfo>();
        public ITypeInfo FindTypeInfo(Type type) {
            if (type == null) return null;
            lock (types) {
                if (!types.TryGetValue(type, out var ti)) types[type] = ti = new TypeInfo(this, type);
                return ti;
            }
        }
        public ITypeInfo FindTypeInfo(string typeName) {
            if (string.IsNullOrEmpty(typeName)) return null;
            var t = Type.GetType(typeName) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(x => x != null);
            if (t == null) lock (types) t = types.Keys.FirstOrDefault(k => k.FullName == typeName || k.Name == typeName);
            return FindTypeInfo(t);
        }
        internal IEnumerable<TypeInfo> Known { get { lock (types) return types.Values.ToList(); } }
    }

    public class TypeInfo : ITypeInfo {
        readonly TypesInfo owner;
        readonly List<MemberInfo> custom = new List<MemberInfo>();
        List<MemberInfo> own;
        public TypeInfo(TypesInfo owner, Type type) { this.owner = owner; Type = type; }
        public Type Type { get; }
        public string Name => Type.Name;
        public string FullName => Type.FullName;
        public ITypeInfo Base => Type.BaseType == null ? null : owner.FindTypeInfo(Type.BaseType);
        /// <summary>
        /// Only XPO PersistentBase descendants count as persistent here.
        /// </summary>
        public bool IsPersistent => typeof(DevExpress.Xpo.PersistentBase).IsAssignableFrom(Type) && !Type.IsDefined(typeof(DevExpress.Xpo.NonPersistentAttribute), false);
        public bool IsAbstract => Type.IsAbstract;
        public bool IsInterface => Type.IsInterface;
        List<MemberInfo> Own {
            get {
                if (own == null) {
                    var props = Type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (Type.IsInterface) props = Type.GetProperties();
                    own = props.Where(p => p.GetIndexParameters().Length == 0).Select(p => new MemberInfo(owner, this, p)).ToList();
                }
                return own;
            }
        }
        public IEnumerable<IMemberInfo> OwnMembers => Own.Concat(custom);
        public IEnumerable<IMemberInfo> Members {
            get {
                var b = Type.IsInterface ? null : Base;
                var list = OwnMembers.ToList();
                if (b != null) list.AddRange(b.Members.Where(m => !list.Any(x => x.Name == m.Name)));
                return list;
            }
        }
        public IEnumerable<ITypeInfo> Descendants => owner.Known.Where(t => t.Type != Type && Type.IsAssignableFrom(t.Type));
        public IMemberInfo FindMember(string name) {
            if (string.IsNullOrEmpty(name)) return null;
            // Matches a direct member name only. XAF's FindMember also resolves dotted paths such
            // as "Address.City", which give null in this stub.
            return Members.FirstOrDefault(m => m.Name == name);
        }
        public IMemberInfo CreateMember(string memberName, Type memberType) {
            var m = new MemberInfo(owner, this, memberName, memberType);
            custom.Add(m);
            return m;
        }
        public T FindAttribute<T>() where T : Attribute => FindAttributes<T>().FirstOrDefault();
        public IEnumerable<T> FindAttributes<T>() where T : Attribute => Type.GetCustomAttributes(typeof(T), true).OfType<T>();
        public override string ToString() => FullName;
    }

    public class MemberInfo : IMemberInfo {
        static readonly ConditionalWeakTable<object, Dictionary<string, object>> customValues = new ConditionalWeakTable<object, Dictionary<string, object>>();
        readonly TypesInfo typesInfo;
        readonly PropertyInfo property;
        public MemberInfo(TypesInfo typesInfo, ITypeInfo owner, PropertyInfo property) {
            this.typesInfo = typesInfo; Owner = owner; this.property = property; Name = property.Name; MemberType = property.PropertyType;
        }
        public MemberInfo(TypesInfo typesInfo, ITypeInfo owner, string name, Type type) {
            this.typesInfo = typesInfo; Owner = owner; Name = name; MemberType = type ?? typeof(object);
        }
        public string Name { get; }
        public string DisplayName => FindAttribute<System.ComponentModel.DisplayNameAttribute>()?.DisplayName ?? Name;
        public ITypeInfo Owner { get; }
        public Type MemberType { get; }
        public ITypeInfo MemberTypeInfo => typesInfo.FindTypeInfo(MemberType);
        public bool IsList => MemberType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(MemberType) && ListElementType != null;
        public Type ListElementType => ElementType(MemberType);
        internal static Type ElementType(Type t) {
            if (t == null || t == typeof(string)) return null;
            if (t.IsArray) return t.GetElementType();
            var g = (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>)) ? t : t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (g != null) return g.GetGenericArguments()[0];
            return typeof(IList).IsAssignableFrom(t) ? typeof(object) : null;
        }
        public ITypeInfo ListElementTypeInfo => ListElementType == null ? null : typesInfo.FindTypeInfo(ListElementType);
        /// <summary>
        /// This is always true because fields are never listed as members. In XAF, a field member
        /// reports false.
        /// </summary>
        public bool IsProperty => true;
        public bool IsPublic => property == null || property.GetGetMethod() != null;
        public bool IsReadOnly => property != null && (property.GetSetMethod() == null) && !IsList;
        public bool IsVisible => FindAttribute<System.ComponentModel.BrowsableAttribute>()?.Browsable ?? true;
        public bool IsKey => FindAttribute<DevExpress.Xpo.KeyAttribute>() != null;
        public bool IsPersistent {
            get {
                if (!Owner.IsPersistent || property == null || IsList) return false;
                if (FindAttribute<DevExpress.Xpo.NonPersistentAttribute>() != null || FindAttribute<DevExpress.Xpo.PersistentAliasAttribute>() != null) return false;
                return property.GetSetMethod() != null || FindAttribute<DevExpress.Xpo.PersistentAttribute>() != null;
            }
        }
        public object GetValue(object obj) {
            if (obj == null) return null;
            if (property != null) return property.GetValue(obj, null);
            lock (customValues) return customValues.GetOrCreateValue(obj).TryGetValue(Name, out var v) ? v : (MemberType.IsValueType ? Activator.CreateInstance(MemberType) : null);
        }
        public void SetValue(object obj, object value) {
            if (property != null) { property.SetValue(obj, value, null); return; }
            lock (customValues) customValues.GetOrCreateValue(obj)[Name] = value;
        }
        public T FindAttribute<T>() where T : Attribute => FindAttributes<T>().FirstOrDefault();
        public IEnumerable<T> FindAttributes<T>() where T : Attribute => property == null ? Enumerable.Empty<T>() : property.GetCustomAttributes(typeof(T), true).OfType<T>();
        public override string ToString() => Name;
    }
}

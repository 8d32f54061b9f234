// Stand-in for DevExpress XPO (DevExpress.Xpo.Metadata): not served by any registry here. Class and member metadata read by reflection.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using DevExpress.Data.Filtering;

namespace DevExpress.Xpo.Metadata
{
    public abstract class ValueConverter
    {
        public abstract Type StorageType { get; }
        public abstract object ConvertToStorageType(object value);
        public abstract object ConvertFromStorageType(object value);
    }

    public class ImageValueConverter : ValueConverter
    {
        public override Type StorageType => typeof(byte[]);
        public override object ConvertToStorageType(object value)
        {
            if (!(value is Image img)) return null;
            using (var ms = new MemoryStream()) { img.Save(ms, System.Drawing.Imaging.ImageFormat.Png); return ms.ToArray(); }
        }
        public override object ConvertFromStorageType(object value)
            => value is byte[] b && b.Length > 0 ? Image.FromStream(new MemoryStream(b)) : null;
    }

    public class XPDictionary
    {
        public static XPDictionary Default { get; } = new XPDictionary();
        readonly Dictionary<Type, XPClassInfo> classes = new Dictionary<Type, XPClassInfo>();
        public XPClassInfo GetClassInfo(Type type) => QueryClassInfo(type) ?? throw new ArgumentException("Type " + type + " is not a persistent class.");
        public XPClassInfo QueryClassInfo(Type type)
        {
            if (type == null || !typeof(PersistentBase).IsAssignableFrom(type)) return null;
            lock (classes)
            {
                if (!classes.TryGetValue(type, out var ci))
                {
                    ci = new XPClassInfo(this, type);
                    classes[type] = ci;
                    ci.Init();
                }
                return ci;
            }
        }
    }

    public class XPClassInfo
    {
        static readonly HashSet<Type> baseTypes = new HashSet<Type> { typeof(PersistentBase), typeof(XPBaseObject), typeof(XPCustomObject) };
        readonly List<XPMemberInfo> ownMembers = new List<XPMemberInfo>();
        internal XPClassInfo(XPDictionary dictionary, Type type) { Dictionary = dictionary; ClassType = type; }
        internal void Init()
        {
            var bt = ClassType.BaseType;
            if (bt != null && !baseTypes.Contains(bt)) BaseClass = Dictionary.QueryClassInfo(bt);
            const BindingFlags f = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            foreach (var p in ClassType.GetProperties(f))
                if (p.GetIndexParameters().Length == 0 && (p.GetMethod?.IsPublic == true || p.IsDefined(typeof(PersistentAttribute))))
                    ownMembers.Add(new XPMemberInfo(this, p, null));
            foreach (var fi in ClassType.GetFields(f))
                if (fi.IsDefined(typeof(PersistentAttribute)) && !fi.Name.Contains("<")) ownMembers.Add(new XPMemberInfo(this, null, fi));
        }
        public XPDictionary Dictionary { get; }
        public Type ClassType { get; }
        public string FullName => ClassType.FullName;
        public string TableName => TableMapType != this ? TableMapType.TableName : ClassType.GetCustomAttribute<PersistentAttribute>(false)?.MapTo ?? ClassType.Name;
        public XPClassInfo BaseClass { get; private set; }
        public bool IsPersistent => !ClassType.IsDefined(typeof(NonPersistentAttribute), false);
        public XPClassInfo TableMapType
            => BaseClass != null && BaseClass.IsPersistent && ClassType.GetCustomAttribute<MapInheritanceAttribute>(false)?.MapType == MapInheritanceType.ParentTable
                ? BaseClass.TableMapType : this;
        List<XPMemberInfo> members;
        public IEnumerable<XPMemberInfo> Members
            => members ?? (members = BaseClass == null ? ownMembers : BaseClass.Members.Where(m => ownMembers.All(o => o.Name != m.Name)).Concat(ownMembers).ToList());
        public IEnumerable<XPMemberInfo> PersistentProperties => Members.Where(m => m.IsPersistent);
        public XPMemberInfo KeyProperty => Members.FirstOrDefault(m => m.IsKey) ?? FindMember("Oid");
        public XPMemberInfo FindMember(string name) => Members.LastOrDefault(m => m.Name == name);
        public XPMemberInfo GetMember(string name) => FindMember(name) ?? throw new InvalidPropertyPathException(string.Format("Member '{0}' does not exist in '{1}'.", name, FullName));
        public object CreateNewObject(Session session) => Activator.CreateInstance(ClassType, session);
    }

    public class XPMemberInfo
    {
        readonly PropertyInfo property; readonly FieldInfo fieldInfo;
        internal XPMemberInfo(XPClassInfo owner, PropertyInfo property, FieldInfo fieldInfo) { Owner = owner; this.property = property; this.fieldInfo = fieldInfo; Name = property?.Name ?? fieldInfo.Name; }
        public XPClassInfo Owner { get; }
        public string Name { get; }
        public Type MemberType => property?.PropertyType ?? fieldInfo.FieldType;
        readonly Dictionary<Type, Attribute> attributes = new Dictionary<Type, Attribute>();
        T Attr<T>() where T : Attribute
        {
            lock (attributes)
            {
                if (!attributes.TryGetValue(typeof(T), out var a))
                    attributes[typeof(T)] = a = (property ?? (MemberInfo)fieldInfo).GetCustomAttribute<T>(true);
                return (T)a;
            }
        }
        bool Has<T>() where T : Attribute => Attr<T>() != null;
        public string MappingField => Attr<PersistentAttribute>()?.MapTo ?? Name;
        public bool IsCollection => typeof(XPBaseCollection).IsAssignableFrom(MemberType);
        public bool IsAssociation => Has<AssociationAttribute>();
        public bool IsAssociationList => IsCollection && IsAssociation;
        public bool IsAggregated => Has<AggregatedAttribute>();
        public bool IsKey => Has<KeyAttribute>();
        public bool IsAutoGenerate => Attr<KeyAttribute>()?.AutoGenerate == true;
        public ValueConverter Converter => Attr<ValueConverterAttribute>()?.Converter;
        public bool IsPersistent
            => !IsCollection && !Has<PersistentAliasAttribute>() && !Has<NonPersistentAttribute>()
               && (Has<PersistentAttribute>() || (property != null && property.SetMethod != null && property.GetMethod?.IsPublic == true));
        public XPClassInfo ReferenceType => IsCollection ? null : Owner.Dictionary.QueryClassInfo(MemberType);
        public XPClassInfo CollectionElementType
        {
            get
            {
                if (!IsCollection) return null;
                var t = MemberType; while (t != null && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(XPCollection<>))) t = t.BaseType;
                var et = Attr<AssociationAttribute>()?.ElementType ?? t?.GetGenericArguments()[0];
                return Owner.Dictionary.QueryClassInfo(et);
            }
        }
        public string AssociationName
        {
            get
            {
                var attr = Attr<AssociationAttribute>(); if (attr == null) return null;
                if (attr.Name != null) return attr.Name;
                string a = Owner.ClassType.Name, b = (IsCollection ? CollectionElementType : ReferenceType)?.ClassType.Name;
                return string.CompareOrdinal(a, b) <= 0 ? a + b : b + a;
            }
        }
        public XPMemberInfo GetAssociatedMember()
        {
            var name = AssociationName; if (name == null) return null;
            var other = IsCollection ? CollectionElementType : ReferenceType;
            return other?.Members.FirstOrDefault(m => m != this && m.IsAssociation && m.AssociationName == name);
        }
        public bool IsManyToMany => IsAssociationList && GetAssociatedMember()?.IsAssociationList == true;
        public object GetValue(object obj) => property != null ? property.GetValue(obj) : fieldInfo.GetValue(obj);
        public void SetValue(object obj, object value)
        {
            if (property?.SetMethod != null) property.SetValue(obj, value);
            else if (fieldInfo != null) fieldInfo.SetValue(obj, value);
            else throw new InvalidOperationException("Member '" + Name + "' is read-only.");
        }
    }
}

// Stand-in for DevExpress XPO (DevExpress.Xpo.Metadata): not served by any registry here. Class and member metadata read by reflection.
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
        public XPClassInfo GetClassInfo(object obj) => GetClassInfo(obj.GetType());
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
        public ICollection<XPClassInfo> Classes { get { lock (classes) return classes.Values.ToList(); } }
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
        public bool IsAbstract => ClassType.IsAbstract;
        public bool IsPersistent => !ClassType.IsDefined(typeof(NonPersistentAttribute), false);
        public XPClassInfo TableMapType
            => BaseClass != null && BaseClass.IsPersistent && ClassType.GetCustomAttribute<MapInheritanceAttribute>(false)?.MapType == MapInheritanceType.ParentTable
                ? BaseClass.TableMapType : this;
        public IEnumerable<XPMemberInfo> OwnMembers => ownMembers;
        static int shapeVersion;
        List<XPMemberInfo> members; int membersVersion = -1;
        public IEnumerable<XPMemberInfo> Members
        {
            get
            {
                if (membersVersion != shapeVersion)
                {
                    members = BaseClass == null ? ownMembers.ToList() : BaseClass.Members.Where(m => ownMembers.All(o => o.Name != m.Name)).Concat(ownMembers).ToList();
                    membersVersion = shapeVersion;
                }
                return members;
            }
        }
        public IEnumerable<XPMemberInfo> PersistentProperties => Members.Where(m => m.IsPersistent);
        public XPMemberInfo KeyProperty => Members.FirstOrDefault(m => m.IsKey) ?? FindMember("Oid");
        public XPMemberInfo FindMember(string name) => Members.LastOrDefault(m => m.Name == name);
        public XPMemberInfo CreateMember(string name, Type type)
        {
            var m = new XPMemberInfo(this, name, type);
            ownMembers.Add(m);
            shapeVersion++;
            return m;
        }
        public XPMemberInfo GetMember(string name) => FindMember(name) ?? throw new InvalidPropertyPathException(string.Format("Member '{0}' does not exist in '{1}'.", name, FullName));
        public T FindAttributeInfo<T>() where T : Attribute => ClassType.GetCustomAttribute<T>(true);
        public Attribute FindAttributeInfo(Type attributeType) => ClassType.GetCustomAttribute(attributeType, true);
        public bool HasAttribute(Type attributeType) => ClassType.IsDefined(attributeType, true);
        public object CreateNewObject(Session session) => Activator.CreateInstance(ClassType, session);
        public override string ToString() => FullName;
    }

    public class XPMemberInfo
    {
        readonly PropertyInfo property; readonly FieldInfo fieldInfo; readonly Type customType;
        internal XPMemberInfo(XPClassInfo owner, PropertyInfo property, FieldInfo fieldInfo) { Owner = owner; this.property = property; this.fieldInfo = fieldInfo; Name = property?.Name ?? fieldInfo.Name; }
        internal XPMemberInfo(XPClassInfo owner, string name, Type type) { Owner = owner; Name = name; customType = type; }
        public XPClassInfo Owner { get; }
        public string Name { get; }
        public PropertyInfo Property => property;
        public Type MemberType => property?.PropertyType ?? fieldInfo?.FieldType ?? customType;
        public bool IsCustom => property == null && fieldInfo == null;
        readonly Dictionary<Type, Attribute> attributes = new Dictionary<Type, Attribute>();
        T Attr<T>() where T : Attribute => (T)FindAttributeInfo(typeof(T));
        public T FindAttributeInfo<T>() where T : Attribute => Attr<T>();
        public Attribute FindAttributeInfo(Type attributeType)
        {
            lock (attributes)
            {
                if (!attributes.TryGetValue(attributeType, out var a))
                    attributes[attributeType] = a = (property ?? (MemberInfo)fieldInfo)?.GetCustomAttribute(attributeType, true);
                return a;
            }
        }
        public bool HasAttribute(Type attributeType) => FindAttributeInfo(attributeType) != null;
        public string MappingField => Attr<PersistentAttribute>()?.MapTo ?? Name;
        public bool IsAliased => HasAttribute(typeof(PersistentAliasAttribute));
        public string AliasExpression => Attr<PersistentAliasAttribute>()?.AliasExpression;
        public bool IsCollection => typeof(XPBaseCollection).IsAssignableFrom(MemberType);
        public bool IsAssociation => HasAttribute(typeof(AssociationAttribute));
        public bool IsAssociationList => IsCollection && IsAssociation;
        public bool IsAggregated => HasAttribute(typeof(AggregatedAttribute));
        public bool IsDelayed => HasAttribute(typeof(DelayedAttribute));
        public bool IsKey => HasAttribute(typeof(KeyAttribute));
        public bool IsAutoGenerate => Attr<KeyAttribute>()?.AutoGenerate == true;
        public bool IsReadOnly => property != null ? property.SetMethod == null : fieldInfo == null;
        public ValueConverter Converter => Attr<ValueConverterAttribute>()?.Converter;
        public Type StorageType => Converter?.StorageType ?? (ReferenceType != null ? ReferenceType.KeyProperty?.MemberType : MemberType);
        public bool IsPersistent
            => !IsCustom && !IsCollection && !IsAliased && !HasAttribute(typeof(NonPersistentAttribute))
               && (HasAttribute(typeof(PersistentAttribute)) || (property != null && property.SetMethod != null && property.GetMethod?.IsPublic == true) || IsDelayed);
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
        public object GetValue(object obj)
        {
            if (property != null) return property.GetValue(obj);
            if (fieldInfo != null) return fieldInfo.GetValue(obj);
            return ((PersistentBase)obj).GetCustomValue(Name);
        }
        public void SetValue(object obj, object value)
        {
            if (property?.SetMethod != null) property.SetValue(obj, value);
            else if (fieldInfo != null) fieldInfo.SetValue(obj, value);
            else if (property == null) ((PersistentBase)obj).SetCustomValue(Name, value);
            else throw new InvalidOperationException("Member '" + Name + "' is read-only.");
        }
        public override string ToString() => Name;
    }
}

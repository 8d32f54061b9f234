// Stand-in for DevExpress XAF (DevExpress.Persistent.Base): not served by any registry here.
using System;
using System.ComponentModel;

namespace DevExpress.Persistent.Base {
    /// <summary>
    /// This stub defines three categories, while the library's PredefinedCategory has many more
    /// values, such as Export, Reports, Search and Tools.
    /// </summary>
    public enum PredefinedCategory { Edit, RecordEdit, View }
    public enum ImageSizeMode { Normal, Zoom }
    public enum MethodActionSelectionDependencyType { RequireSingleObject, RequireMultipleObjects }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public class NavigationItemAttribute : Attribute {
        public NavigationItemAttribute() : this(true) { }
        public NavigationItemAttribute(bool isNavigationItem) { IsNavigationItem = isNavigationItem; }
        public NavigationItemAttribute(string groupName) : this(true) { GroupName = groupName; }
        public bool IsNavigationItem { get; }
        public string GroupName { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Field, Inherited = true)]
    public class ImageNameAttribute : Attribute {
        public ImageNameAttribute(string imageName) { ImageName = imageName; }
        public string ImageName { get; }
    }

    public abstract class BoolValueAttribute : Attribute {
        protected BoolValueAttribute(bool value) { Value = value; }
        public bool Value { get; }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class VisibleInListViewAttribute : BoolValueAttribute { public VisibleInListViewAttribute(bool visible) : base(visible) { } }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class VisibleInDetailViewAttribute : BoolValueAttribute { public VisibleInDetailViewAttribute(bool visible) : base(visible) { } }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class VisibleInLookupListViewAttribute : BoolValueAttribute { public VisibleInLookupListViewAttribute(bool visible) : base(visible) { } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class VisibleInReportsAttribute : BoolValueAttribute { public VisibleInReportsAttribute() : base(true) { } public VisibleInReportsAttribute(bool visible) : base(visible) { } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class VisibleInDashboardsAttribute : BoolValueAttribute { public VisibleInDashboardsAttribute() : base(true) { } public VisibleInDashboardsAttribute(bool visible) : base(visible) { } }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, Inherited = true)]
    public class ImmediatePostDataAttribute : BoolValueAttribute { public ImmediatePostDataAttribute() : base(true) { } public ImmediatePostDataAttribute(bool value) : base(value) { } }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class NonCloneableAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class DataSourceCriteriaAttribute : Attribute {
        public DataSourceCriteriaAttribute(string dataSourceCriteria) { DataSourceCriteria = dataSourceCriteria; }
        public string DataSourceCriteria { get; }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class DataSourcePropertyAttribute : Attribute {
        public DataSourcePropertyAttribute(string dataSourceProperty) { DataSourceProperty = dataSourceProperty; }
        public string DataSourceProperty { get; }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class CriteriaOptionsAttribute : Attribute {
        public CriteriaOptionsAttribute(string objectTypeMemberName) { ObjectTypeMemberName = objectTypeMemberName; }
        public string ObjectTypeMemberName { get; }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class ElementTypePropertyAttribute : Attribute {
        public ElementTypePropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, Inherited = true)]
    public class EditorAliasAttribute : Attribute {
        public EditorAliasAttribute(string alias) { Alias = alias; }
        public string Alias { get; }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public class ToolTipAttribute : Attribute {
        public ToolTipAttribute(string toolTip) { ToolTip = toolTip; }
        public string ToolTip { get; }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class ImageEditorAttribute : Attribute {
        public ImageSizeMode ImageSizeMode { get; set; } = ImageSizeMode.Normal;
        public int DetailViewImageEditorFixedWidth { get; set; }
    }
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public class ActionAttribute : Attribute {
        public string Caption { get; set; }
        public string ToolTip { get; set; }
        public string ImageName { get; set; }
        public string TargetObjectsCriteria { get; set; }
        public MethodActionSelectionDependencyType SelectionDependencyType { get; set; }
        public bool AutoCommit { get; set; } = true;
    }

    public interface IEmptyCheckable { bool IsEmpty { get; } }

    public interface IModelDifferenceAspect {
        string Name { get; set; }
        string Xml { get; set; }
        IModelDifference Owner { get; set; }
    }
    public interface IModelDifference {
        string UserId { get; set; }
        string ContextId { get; set; }
        System.Collections.Generic.IList<IModelDifferenceAspect> Aspects { get; }
    }
}

namespace DevExpress.Persistent.Base.General {
    public interface ITreeNode {
        string Name { get; }
        ITreeNode Parent { get; }
        IBindingList Children { get; }
    }
}

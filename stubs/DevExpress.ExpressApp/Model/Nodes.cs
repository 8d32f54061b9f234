// Stand-in for DevExpress XAF (DevExpress.ExpressApp application model node interfaces): not served by any registry here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Data;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Model {
    /// <summary>
    /// This IModelNode lacks members of the library interface, such as NodeCount, GetNode and the
    /// parameterless AddNode&lt;T&gt;. Code built on this stub reaches children through IModelList
    /// indexers or typed child properties.
    /// </summary>
    public interface IModelNode {
        IModelNode Parent { get; }
        IModelApplication Application { get; }
        string Id { get; set; }
        int? Index { get; set; }
        bool HasValue(string name);
        T GetValue<T>(string name);
        void SetValue<T>(string name, T value);
        void ClearValue(string name);
        T AddNode<T>(string id) where T : IModelNode;
        IModelNode AddClonedNode(IModelNode sourceNode, string id);
        void Remove();
    }
    public interface IModelList<T> : IEnumerable<T> where T : IModelNode {
        int Count { get; }
        T this[int index] { get; }
        T this[string id] { get; }
    }
    public interface IModelExtender {
        void ExtendModelInterfaces(ModelInterfaceExtenders extenders);
    }

    public interface IModelApplication : IModelNode {
        IModelBOModel BOModel { get; }
        IModelViews Views { get; }
        IModelRootNavigationItems NavigationItems { get; }
    }

    public interface IModelBOModel : IModelNode, IModelList<IModelClass> {
        IModelClass GetClass(Type type);
    }
    public interface IModelClass : IModelNode {
        string Name { get; }
        string ShortName { get; }
        string Caption { get; set; }
        ITypeInfo TypeInfo { get; }
        IModelClass BaseClass { get; }
        IModelBOModelClassMembers OwnMembers { get; }
        IEnumerable<IModelMember> AllMembers { get; }
        IModelMember FindMember(string name);
        IModelMember FindOwnMember(string name);
        IModelListView DefaultListView { get; set; }
        IModelDetailView DefaultDetailView { get; set; }
        bool DefaultListViewAllowEdit { get; set; }
        MasterDetailMode DefaultListViewMasterDetailMode { get; set; }
        NewItemRowPosition DefaultListViewNewItemRowPosition { get; set; }
    }
    public interface IModelBOModelClassMembers : IModelNode, IModelList<IModelMember> { }
    public interface IModelMember : IModelNode {
        string Name { get; }
        Type Type { get; }
        int Size { get; set; }
        string Caption { get; set; }
        string ToolTip { get; set; }
        IMemberInfo MemberInfo { get; }
        IModelClass ModelClass { get; }
        bool AllowEdit { get; set; }
        string DisplayFormat { get; set; }
        string EditMask { get; set; }
        Type PropertyEditorType { get; set; }
    }

    public interface IModelViews : IModelNode, IModelList<IModelView> { }
    public interface IModelView : IModelNode {
        string Caption { get; set; }
        [DefaultValue(true)]
        bool AllowEdit { get; set; }
    }
    public interface IModelObjectView : IModelView {
        IModelClass ModelClass { get; set; }
    }
    public interface IModelListView : IModelObjectView {
        IModelColumns Columns { get; }
        MasterDetailMode MasterDetailMode { get; set; }
        NewItemRowPosition NewItemRowPosition { get; set; }
        Type EditorType { get; set; }
        bool IsFooterVisible { get; set; }
    }
    public interface IModelDetailView : IModelObjectView {
        IModelViewItems Items { get; }
    }
    public interface IModelViewItems : IModelNode, IModelList<IModelViewItem> { }
    public interface IModelViewItem : IModelNode { }
    public interface IModelMemberViewItem : IModelViewItem {
        string PropertyName { get; set; }
        IModelMember ModelMember { get; set; }
        string Caption { get; set; }
        string ToolTip { get; set; }
        bool AllowEdit { get; set; }
        string DisplayFormat { get; set; }
        string EditMask { get; set; }
        Type PropertyEditorType { get; set; }
        IModelView View { get; set; }
    }
    public interface IModelPropertyEditor : IModelMemberViewItem { }
    public interface IModelColumns : IModelNode, IModelList<IModelColumn> { }
    public interface IModelColumn : IModelMemberViewItem {
        int Width { get; set; }
        [DefaultValue(-1)]
        int SortIndex { get; set; }
        ColumnSortOrder SortOrder { get; set; }
    }

    public interface IModelRootNavigationItems : IModelNode {
        IModelNavigationItems Items { get; }
        IModelNavigationItem StartupNavigationItem { get; set; }
    }
    public interface IModelNavigationItems : IModelNode, IModelList<IModelNavigationItem> { }
    public interface IModelNavigationItem : IModelNode {
        string Caption { get; set; }
        IModelView View { get; set; }
        [DefaultValue(true)]
        bool Visible { get; set; }
        IModelNavigationItems Items { get; }
    }
}

namespace DevExpress.ExpressApp.ViewVariantsModule {
    using DevExpress.ExpressApp.Model;
    public interface IModelViewVariants : IModelNode { IModelVariants Variants { get; } }
    public interface IModelVariants : IModelNode, IModelList<IModelVariant> { }
    public interface IModelVariant : IModelNode {
        string Caption { get; set; }
        IModelView View { get; set; }
    }
}

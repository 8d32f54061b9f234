// Stand-in for DevExpress XAF (DevExpress.ExpressApp application model): computed values of the model's own nodes; not served by any registry here.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Model.Core {
    /// <summary>
    /// Computed model values in this stub come only from these static Get_ methods and simple
    /// lookups. Nothing here fills the model from type metadata the way the library's node
    /// generators do, so a member not covered reads as a stored value, a DefaultValue attribute or
    /// the type's default.
    /// </summary>
    [DomainLogic(typeof(IModelBOModel)), DomainLogic(typeof(IModelClass)), DomainLogic(typeof(IModelMember)), DomainLogic(typeof(IModelObjectView)),
     DomainLogic(typeof(IModelListView)), DomainLogic(typeof(IModelMemberViewItem)), DomainLogic(typeof(IModelNavigationItem))]
    public static class ModelNodesLogic {
        public static IModelClass GetClass(IModelBOModel boModel, Type type) => type == null ? null : boModel[type.FullName];

        public static string Get_Name(IModelClass c) => c.Id;
        public static string Get_ShortName(IModelClass c) => c.TypeInfo?.Name;
        public static IModelClass Get_BaseClass(IModelClass c) => c.Application.BOModel.GetClass(c.TypeInfo?.Type.BaseType);
        public static IEnumerable<IModelMember> Get_AllMembers(IModelClass c) {
            var names = new HashSet<string>();
            for (var k = c; k != null; k = k.BaseClass)
                foreach (var m in k.OwnMembers)
                    if (names.Add(m.Name)) yield return m;
        }
        public static IModelMember FindMember(IModelClass c, string name) => c.AllMembers.FirstOrDefault(m => m.Name == name);
        public static IModelMember FindOwnMember(IModelClass c, string name) => name == null ? null : c.OwnMembers[name];
        /// <summary>
        /// Default views are found only by the id ShortName + "_ListView" or "_DetailView". A view
        /// with any other id is used only when DefaultListView or DefaultDetailView is set on the
        /// class node.
        /// </summary>
        public static IModelListView Get_DefaultListView(IModelClass c) => c.Application.Views[c.ShortName + "_ListView"] as IModelListView;
        public static IModelDetailView Get_DefaultDetailView(IModelClass c) => c.Application.Views[c.ShortName + "_DetailView"] as IModelDetailView;

        public static string Get_Name(IModelMember m) => m.Id;
        public static Type Get_Type(IModelMember m) => m.MemberInfo?.MemberType;
        public static IModelClass Get_ModelClass(IModelMember m) => m.Parent?.Parent as IModelClass;
        public static bool Get_AllowEdit(IModelMember m) => m.MemberInfo == null || !m.MemberInfo.IsReadOnly;

        public static string Get_Caption(IModelObjectView v) => v.ModelClass?.Caption;
        public static bool Get_AllowEdit(IModelListView v) => v.ModelClass?.DefaultListViewAllowEdit ?? false;
        public static MasterDetailMode Get_MasterDetailMode(IModelListView v) => v.ModelClass?.DefaultListViewMasterDetailMode ?? MasterDetailMode.ListViewOnly;
        public static NewItemRowPosition Get_NewItemRowPosition(IModelListView v) => v.ModelClass?.DefaultListViewNewItemRowPosition ?? NewItemRowPosition.None;

        static IModelObjectView OwnerView(IModelNode n) { while (n != null && !(n is IModelObjectView)) n = n.Parent; return (IModelObjectView)n; }
        public static IModelMember Get_ModelMember(IModelMemberViewItem i) => i.PropertyName == null ? null : OwnerView(i)?.ModelClass?.FindMember(i.PropertyName);
        public static string Get_Caption(IModelMemberViewItem i) => i.ModelMember?.Caption;
        public static string Get_ToolTip(IModelMemberViewItem i) => i.ModelMember?.ToolTip;
        public static bool Get_AllowEdit(IModelMemberViewItem i) => i.ModelMember?.AllowEdit ?? true;
        public static string Get_DisplayFormat(IModelMemberViewItem i) => i.ModelMember?.DisplayFormat;
        public static string Get_EditMask(IModelMemberViewItem i) => i.ModelMember?.EditMask;
        public static Type Get_PropertyEditorType(IModelMemberViewItem i) => i.ModelMember?.PropertyEditorType;
        public static IModelView Get_View(IModelMemberViewItem i) {
            var m = i.ModelMember;
            if (m?.MemberInfo == null) return null;
            return m.MemberInfo.IsList ? i.Application.Views[OwnerView(i)?.ModelClass?.ShortName + "_" + m.Name + "_ListView"]
                : i.Application.BOModel.GetClass(m.Type)?.DefaultDetailView;
        }

        public static string Get_Caption(IModelNavigationItem n) => n.View?.Caption ?? n.Id;
    }
}

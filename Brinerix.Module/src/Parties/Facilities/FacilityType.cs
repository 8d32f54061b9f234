/*
 * Builds a company-scoped tree of facility categories that links each node to a parent and to
 * child nodes, and it implements ITreeNode for tree editors. Each category also lists the Facility
 * rows attached to it. Saving needs a Company, a Name and a CommonName, with the name unique
 * within a company, and the IsValidParent rule blocks chains that lead back to this node. Deleting
 * is refused while any Facility refers to the type.
 */
using System;
using System.ComponentModel;
using Brinerix.Module;
using Xafari.Editors;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.Model;
using DevExpress.Xpo.DB.Helpers;
using Brinerix.Module.Core;
using DevExpress.Xpo.Metadata;

namespace Brinerix.Module.Parties.Facilities {
    [VisibleInReports]
    [VisibleInDashboards]
    [ImageName("BO_ProductGroup")]
    [NavigationItem("Company")]
    [RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique FacilityType", DefaultContexts.Save, "Company, Name", "Facility Type already exist")]
    [RuleIsReferenced("FacilityType.Delete_LinkedFacilities", DefaultContexts.Delete,
        typeof(Facility), nameof(FacilityType),
        MessageTemplateMustBeReferenced = "This Facility Type is linked to Facilities.",
        InvertResult = true)]
    public class FacilityType : XPObject, IFilteredByCompany, ITreeNode, IHasDescription {
        FacilityType _parent;
        /// <summary>
        /// Both ends of this self-association name FacilityType, which pairs Parent with Children.
        /// </summary>
        [Association(typeof(FacilityType))]
        public FacilityType Parent {
            get { return _parent; }
            set { SetPropertyValue("Parent", ref _parent, value); }
        }

        /// <summary>
        /// This value is computed, not stored, and a save rule checks it. It follows Parent links
        /// upward and returns false when it meets this node or a node that is its own parent. For
        /// example, with X.Parent = Y and Y.Parent = X, checking X visits Y and then X, so it
        /// returns false.
        /// </summary>
        [NonPersistent]
        [RuleFromBoolProperty("FacilityType.IsValidParent", DefaultContexts.Save, "Cannot select yourself as parent.")]
        [MemberDesignTimeVisibility(false)]
        public bool IsValidParent {
            get {
                FacilityType checkItem = Parent;
                while (checkItem != null) {
                    if (checkItem == this) return false;
                    if (checkItem == checkItem.Parent) return false;
                    checkItem = checkItem.Parent;
                }
                return true;
            }
        }

        /// <summary>
        /// This collection holds every facility type whose Parent is this one.
        /// </summary>
        [Association(typeof(FacilityType))]
        public XPCollection<FacilityType> Children {
            get { return GetCollection<FacilityType>(nameof(Children)); }
        }

        private Company company;
        /// <summary>
        /// The company is required and scopes the uniqueness of Name, but it is hidden in list
        /// views.
        /// </summary>
        [VisibleInListView(false)]
        [RuleRequiredField("RuleRequiredField for FacilityType.Company", DefaultContexts.Save)]
        public Company Company {
            get { return company; }
            set { SetPropertyValue("Company", ref company, value); }
        }

        private string name;
        [RuleRequiredField("RuleRequiredField for FacilityType.Name", DefaultContexts.Save)]
        public string Name {
            get { return name; }
            set { SetPropertyValue("Name", ref name, value); }
        }

        private string commonName;
        [RuleRequiredField("RuleRequiredField for FacilityType.CommonName", DefaultContexts.Save)]
        public string CommonName {
            get { return commonName; }
            set { SetPropertyValue("CommonName", ref commonName, value); }
        }

        private String description;
        [Size(SizeAttribute.Unlimited)]
        public String Description {
            get { return description; }
            set { SetPropertyValue("Description", ref description, value); }
        }

        /// <summary>
        /// This is the reverse side of the facility's FacilityType link, and the delete rule
        /// depends on it.
        /// </summary>
        [Association]
        public XPCollection<Facility> Facilities {
            get { return GetCollection<Facility>(nameof(Facilities)); }
        }

        /// <summary>
        /// These explicit members expose the same Children, Name and Parent through ITreeNode for
        /// tree-based views.
        /// </summary>
        IBindingList ITreeNode.Children => Children;
        string ITreeNode.Name => Name;
        ITreeNode ITreeNode.Parent => Parent;
        public FacilityType(Session session) : base(session) { }
    }
}

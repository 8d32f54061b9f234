/*
 * Builds a company-scoped hierarchy of fixed asset categories through a self-referencing
 * Parent/Children association, and exposes it through ITreeNode so tree-style editors can show it.
 * Each category also lists the FixedAsset rows classified under it. Saving needs a Name, a
 * CommonName and a Company, with the name unique within a company. It also runs the IsValidParent
 * check, which rejects a parent chain that leads back to this node. Deleting is refused while any
 * fixed asset still refers to the type.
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
using System.Drawing;

namespace Brinerix.Module.Parties.Assets {
   [VisibleInReports()]
   [VisibleInDashboards()]
   [ImageName("BO_ProductGroup")]
   [NavigationItem("Company")]
   [RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique FixedAssetType", DefaultContexts.Save, "Name, Company", "Type with same name already exists.")]
   [RuleIsReferenced("FixedAssetType.Delete_LinkedFixedAsset", DefaultContexts.Delete,
        typeof(FixedAsset), nameof(FixedAssetType),
        MessageTemplateMustBeReferenced = "This Fixed Asset Type is linked to Fixed Assets.",
        InvertResult = true)]
    public class FixedAssetType : XPObject, IFilteredByCompany, ITreeNode, IHasDescription {
        /// <summary>
        /// Both ends of this association name FixedAssetType, which pairs Parent with the Children
        /// collection below.
        /// </summary>
        FixedAssetType _parent;
        [Association(typeof(FixedAssetType))]
        public FixedAssetType Parent {
            get { return _parent; }
            set { SetPropertyValue("Parent", ref _parent, value); }
        }

        private string name;
        [RuleRequiredField("RuleRequiredField for FixedAssetType.Name", DefaultContexts.Save)]
        public string Name {
            get { return name; }
            set { SetPropertyValue("Name", ref name, value); }
        }

        private string commonName;
        [RuleRequiredField("RuleRequiredField for FixedAssetType.CommonName", DefaultContexts.Save)]
        public string CommonName {
            get { return commonName; }
            set { SetPropertyValue("CommonName", ref commonName, value); }
        }

        private string code;
        /// <summary>
        /// The short code is limited to 8 characters and is optional.
        /// </summary>
        [Size(8)]
        public string Code {
            get { return code; }
            set { SetPropertyValue("Code", ref code, value); }
        }

        private string description;
        [Size(SizeAttribute.Unlimited)]
        public string Description {
            get { return description; }
            set { SetPropertyValue("Description", ref description, value); }
        }

        /// <summary>
        /// This value is computed and not stored; a save rule reads it and fails when it returns
        /// false. It climbs the parent chain from Parent upward. For example, if A.Parent is B and
        /// B.Parent is A, checking A visits B and then A, which equals this, so it returns false. A
        /// node whose parent is itself also returns false.
        /// </summary>
        [NonPersistent]
        [RuleFromBoolProperty("FixedAssetType.IsValidParent", DefaultContexts.Save, "Cannot select yourself as parent.")]
        [MemberDesignTimeVisibility(false)]
        public bool IsValidParent {
            get {
                FixedAssetType checkItem = Parent;
                while (checkItem != null) {
                    if (checkItem == this) return false;
                    if (checkItem == checkItem.Parent) return false;
                    checkItem = checkItem.Parent;
                }
                return true;
            }
        }

        /// <summary>
        /// This collection holds every category whose Parent is this one.
        /// </summary>
        [Association(typeof(FixedAssetType))]
        public XPCollection<FixedAssetType> Children {
            get { return GetCollection<FixedAssetType>(nameof(Children)); }
        }

        private Company company ;
        /// <summary>
        /// Company is hidden from list views but required, and it scopes the name uniqueness rule.
        /// </summary>
        [VisibleInListView(false)]
        [RuleRequiredField("RuleRequiredField for FixedAssetType.Company", DefaultContexts.Save)]
        public Company Company {
            get { return company; }
            set { SetPropertyValue("Company", ref company, value); }
        }

        /// <summary>
        /// The picture is loaded from the database only when first read, and ImageValueConverter
        /// converts the stored value to and from an Image.
        /// </summary>
        [ImageEditor(ImageSizeMode = ImageSizeMode.Zoom, DetailViewImageEditorFixedWidth = 150)]
        [Size(SizeAttribute.Unlimited)]
        [Delayed()]
        [ValueConverter(typeof(DevExpress.Xpo.Metadata.ImageValueConverter))]
        public Image Image {
            get { return GetDelayedPropertyValue<Image>("Image"); }
            set { SetDelayedPropertyValue("Image", value); }
        }

        /// <summary>
        /// This is the reverse side of FixedAsset.FixedAssetType, and the delete rule above checks
        /// this relationship.
        /// </summary>
        [Association]
        public XPCollection<FixedAsset> FixedAssets {
            get { return GetCollection<FixedAsset>(nameof(FixedAssets)); }
        }
        /// <summary>
        /// These explicit ITreeNode members forward to Children, Name and Parent, so tree editors
        /// walk the same hierarchy.
        /// </summary>
        IBindingList ITreeNode.Children => Children;
        string ITreeNode.Name => Name;
        ITreeNode ITreeNode.Parent => Parent;
        public FixedAssetType(Session session) : base(session) { }
    }
}

/*
 * Hierarchical item type owned by a company. Each type can have a parent and children through a
 * self-association, exposed through ITreeNode for tree display. It also holds a common name,
 * category, ERP code, image, description, its property types and the items it aggregates. On save,
 * Company, Name and CommonName are required, Company plus Name must be unique, and IsValidParent
 * must be true. Deletion is refused while any Item references the type through its Type property.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.Data.Filtering;

using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Xpo;
using System.Drawing;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.Base.General;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
namespace Brinerix.Module.Items
{
    [NavigationItem("Brinerix")]
    [ImageName("BO_ProductGroup")]
    [VisibleInReports(true)]
    [VisibleInDashboards(true)]
    [RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique ItemType", DefaultContexts.Save, "Company, Name", CustomMessageTemplate = "Type already exists.")]
    [RuleIsReferenced("ItemType.Delete_LinkedItems", DefaultContexts.Delete, typeof(Item), "Type", InvertResult = true, MessageTemplateMustBeReferenced = "This Item Type is linked to Items.")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Top)]
    public class ItemType : XPObject, IFilteredByCompany, ITreeNode, IHasDescription
    {
        /// <summary>
        /// _parent and Children are the two ends of one association, so setting Parent also places
        /// this object in the new parent's Children.
        /// </summary>
        private ItemType _parent;
        Company company;
        string name;
        string commonName;
        ItemCategory category;
        string erpCode;
        string description;

        [Association(typeof(ItemType))]
        public ItemType Parent
        {
            get { return _parent; }
            set { SetPropertyValue("Parent", ref _parent, value); }
        }

        /// <summary>
        /// Walks up from Parent and returns false on reaching this object or a node that is its own
        /// parent. Example: with A.Parent = B and B.Parent = A, checking A visits B, then A, which
        /// equals this, so the result is false.
        /// </summary>
        [RuleFromBoolProperty("ItemType.IsValidParent", DefaultContexts.Save, "Cannot select yourself as parent.")]
        [NonPersistent]
        [MemberDesignTimeVisibility(false)]
        public bool IsValidParent
        {
            get
            {
                ItemType parent = Parent;
                while (parent != null)
                {
                    if ((parent == this) || (parent == parent.Parent)) return false;
                    parent = parent.Parent;
                }
                return true;
            }
        }

        [Association(typeof(ItemType))]
        public XPCollection<ItemType> Children
        {
            get
            {
                return GetCollection<ItemType>("Children");
            }
        }

        /// <summary>
        /// Company is hidden from list views but required on save; it also forms part of the
        /// Company plus Name uniqueness key.
        /// </summary>
        [VisibleInListView(false)]
        [RuleRequiredField("RuleRequiredField for ItemType.Company", DefaultContexts.Save)]
        public Company Company
        {
            get { return company; }
            set { SetPropertyValue("Company", ref company, value); }
        }

        [RuleRequiredField("RuleRequiredField for ItemType.Name", DefaultContexts.Save)]
        public string Name
        {
            get { return name; }
            set { SetPropertyValue("Name", ref name, value); }
        }

        [RuleRequiredField("RuleRequiredField for ItemType.CommonName", DefaultContexts.Save)]
        public string CommonName
        {
            get { return commonName; }
            set { SetPropertyValue("CommonName", ref commonName, value); }
        }

        public ItemCategory Category
        {
            get { return category; }
            set { SetPropertyValue("Category", ref category, value); }
        }

        [Size(100)]
        [ModelDefault("Caption", "ERP Code")]
        public string ERPCode
        {
            get { return erpCode; }
            set { SetPropertyValue("ERPCode", ref erpCode, value); }
        }

        /// <summary>
        /// The image is stored as bytes in an unlimited column and loaded only when first read. The
        /// detail view shows it zoomed at a fixed width of 150.
        /// </summary>
        [ValueConverter(typeof(ImageValueConverter))]
        [ImageEditor(ImageSizeMode = ImageSizeMode.Zoom, DetailViewImageEditorFixedWidth = 150)]
        [Delayed()]
        [Size(SizeAttribute.Unlimited)]
        public Image Image
        {
            get { return GetDelayedPropertyValue<Image>("Image"); }
            set { SetDelayedPropertyValue<Image>("Image", value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string Description
        {
            get { return description; }
            set { SetPropertyValue("Description", ref description, value); }
        }

        /// <summary>
        /// The other end of this association is declared on ItemPropertyType; GetCollection loads
        /// it on first access.
        /// </summary>
        [Association]
        public XPCollection<ItemPropertyType> Properties
        {
            get { return GetCollection<ItemPropertyType>("Properties"); }
        }

        /// <summary>
        /// Aggregated marks the items as parts of this type, so they are created and edited within
        /// the type's detail view.
        /// </summary>
        [Association]
        [Aggregated]
        public XPCollection<Item> Items
        {
            get { return GetCollection<Item>("Items"); }
        }

        /// <summary>
        /// These explicit ITreeNode members adapt the typed Children, Name and Parent to the
        /// interface that tree editors read.
        /// </summary>
        IBindingList ITreeNode.Children
        {
            get { return Children; }
        }

        string ITreeNode.Name
        {
            get { return Name; }
        }

        ITreeNode ITreeNode.Parent
        {
            get { return Parent; }
        }
        public ItemType(Session session) : base(session) { }
    }
}

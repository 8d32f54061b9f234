/*
 * Defines a persisted item that belongs to a company through its item type and owns its tests,
 * property values and tolerances. On save, validation requires a type and a code, and it rejects a
 * second item with the same company, type and code. Deletion is refused while any ItemTest still
 * points at the item. When the type is assigned during normal editing, the item gets one
 * ItemProperty row for each property of that type that it does not already have. Audit fields and
 * the current status are kept but hidden from the generated views.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.Validation;
using Xafari.BC;

namespace Brinerix.Module.Items
{
    /// <summary>
    /// Lists open with the detail view beside them, and new rows are typed in at the bottom. The
    /// delete rule is inverted, so it fails while references exist rather than when they are
    /// missing.
    /// </summary>
    [ImageName("BO_Product"), VisibleInReports, VisibleInDashboards, NavigationItem("Brinerix")]
    [DefaultListViewOptions(
        MasterDetailMode.ListViewAndDetailView,
        true,
        NewItemRowPosition.Bottom)]
    [RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique Item", DefaultContexts.Save, "Company, Type, Code", "Item already exists.")]
    [RuleIsReferenced(
        "Item.Delete_LinkedItemTests",
        DefaultContexts.Delete,
        typeof(ItemTest),
        "Item",
        MessageTemplateMustBeReferenced = "This Item is tested. Delete tests",
        InvertResult =true)]
    public class Item : XPObject, IFilteredByCompany, ICreatedByChangedBy, IHasDescription
    {
        public Item(Session session) : base(session) { }
        public Item() { }
        public Item(Session session, DevExpress.Xpo.Metadata.XPClassInfo classInfo) : base(session, classInfo) { }
        public override void AfterConstruction() { base.AfterConstruction();  }
        /// <summary>
        /// Returns null for an item whose code has not been set yet.
        /// </summary>
        public override string ToString()
        {
            return Code;
        }
        private ItemType type;
        [Association]
        [RuleRequiredField("RuleRequiredField for Item.Type", DefaultContexts.Save)]
        public ItemType Type
        {
            get { return type; }
            set { SetPropertyValue(nameof(Type), ref type, value); }
        }
        /// <summary>
        /// Because this is a persistent alias, queries and filters on Company become criteria on
        /// Type.Company. In memory the getter gives null until a type is assigned.
        /// </summary>
        [PersistentAlias("Type.Company"), VisibleInListView(false)]
        public Company Company
        {
            get
            {
                return Type?.Company;
            }
        }
        private string code;
        /// <summary>
        /// Code only has to be unique within one company and type, so the same code can appear
        /// under two types.
        /// </summary>
        [RuleRequiredField("RuleRequiredField for Item.Code", DefaultContexts.Save)]
        public string Code
        {
            get { return code; }
            set { SetPropertyValue(nameof(Code), ref code, value); }
        }
        private string description;
        [Size(512)]
        public string Description
        {
            get { return description; }
            set { SetPropertyValue(nameof(Description), ref description, value); }
        }
        private string description2;
        [Size(512)]
        public string Description2
        {
            get { return description2; }
            set { SetPropertyValue(nameof(Description2), ref description2, value); }
        }
        private string erpCode;
        /// <summary>
        /// Indexed so lookups by ERP code do not scan the table.
        /// </summary>
        [Size(100), Indexed, ModelDefault("Caption", "ERP Code")]
        public string ERPCode
        {
            get { return erpCode; }
            set { SetPropertyValue(nameof(ERPCode), ref erpCode, value); }
        }
        /// <summary>
        /// Aggregated children are deleted with the item, but the delete rule above first refuses
        /// any item that still has tests.
        /// </summary>
        [Aggregated, Association]
        public XPCollection<ItemTest> Tests
        {
            get { return GetCollection<ItemTest>(nameof(Tests)); }
        }
        [Aggregated, Association]
        public XPCollection<ItemProperty> Properties
        {
            get { return GetCollection<ItemProperty>(nameof(Properties)); }
        }
        [Aggregated, Association]
        public XPCollection<Tolerances.Tolerance> Tolerances
        {
            get { return GetCollection<Tolerances.Tolerance>(nameof(Tolerances)); }
        }
        /// <summary>
        /// The four audit properties below are read-only and hidden in every view, and nothing in
        /// this class sets them.
        /// </summary>
        private Security.Employee createdBy;
        [ModelDefault("AllowEdit", "false"), VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false)]
        public Security.Employee CreatedBy
        {
            get { return createdBy; }
            set { SetPropertyValue(nameof(CreatedBy), ref createdBy, value); }
        }
        private DateTime createdOn;
        [ModelDefault("AllowEdit", "false"), VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false)]
        [ModelDefault("DisplayFormat", "g")]
        public DateTime CreatedOn
        {
            get { return createdOn; }
            set { SetPropertyValue(nameof(CreatedOn), ref createdOn, value); }
        }
        private Security.Employee changedBy;
        [ModelDefault("AllowEdit", "false"), VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false)]
        public Security.Employee ChangedBy
        {
            get { return changedBy; }
            set { SetPropertyValue(nameof(ChangedBy), ref changedBy, value); }
        }
        private DateTime changedOn;
        [ModelDefault("AllowEdit", "false"), VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false)]
        [ModelDefault("DisplayFormat", "g")]
        public DateTime ChangedOn
        {
            get { return changedOn; }
            set { SetPropertyValue(nameof(ChangedOn), ref changedOn, value); }
        }
        /// <summary>
        /// The guard skips values arriving from the database, values applied during a save, and
        /// deleted objects, so rows are only generated for user or code edits.
        /// </summary>
        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            if (!IsLoading && !IsSaving && !IsDeleted)
            {
                switch (propertyName)
                {
                    case nameof(Type):
                        // Rows are only ever added. For example, if the item has A and its type
                        // lists A and B, only B is created. Switching to a type that lists C then
                        // adds C and leaves A and B in place.
                        if (Type != null && Type.Properties != null)
                        {
                            foreach (var p in Type.Properties)
                                if (!Properties.Any(m => m.Property == p))
                                {
                                    // Setting Item adds the new row to Properties through the
                                    // association.
                                    new ItemProperty(Session) { Property = p, Item = this };
                                }
                                      
                        }  
                        
                        break;
                }

            }
        }
        /// <summary>
        /// This property has no backing field and keeps its value in XPO's own value store.
        /// NonCloneable keeps a copied item from carrying over the status.
        /// </summary>
        [NonCloneable, Browsable(false)]
        public StatusTypes CurrentStatus
        {
            get { return GetPropertyValue<StatusTypes>(nameof(CurrentStatus)); }
            set { SetPropertyValue(nameof(CurrentStatus), value); }
        }
    }
}

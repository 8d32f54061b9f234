/*
 * Abstract persistent base for orders, holding a code, description, date, status and owning
 * company. It also keeps four audit members recording who created and last changed the record and
 * when. Concrete subclasses such as ProductionOrder add their own columns on top of these. The
 * audit members are hidden from list, detail and lookup views and marked non-editable in the
 * application model, so users cannot change them through generated views.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

using Brinerix.Module.Security;

namespace Brinerix.Module.Documents
{
    /// <summary>
    /// Code is the default property, so it is the text shown when an order appears as a reference.
    /// List views open without a detail pane and are editable in place, with the new-item row at
    /// the top.
    /// </summary>
    [DefaultProperty("Code")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Top)]
    public abstract class Order : XPObject, ICreatedByChangedBy, IFilteredByCompany, IHasDescription
    {
        private string code;
        private string description;
        private DateTime date;
        private OrderStatus status;
        private Company company;
        private Employee createdBy;
        private DateTime createdOn;
        private Employee changedBy;
        private DateTime changedOn;

        /// <summary>
        /// The Code column is limited to 100 characters and Description to 512; longer values do
        /// not fit the database column.
        /// </summary>
        [Size(100)]
        public string Code
        {
            get { return code; }
            set { SetPropertyValue("Code", ref code, value); }
        }

        [Size(512)]
        public string Description
        {
            get { return description; }
            set { SetPropertyValue("Description", ref description, value); }
        }
        public DateTime Date
        {
            get { return date; }
            set { SetPropertyValue("Date", ref date, value); }
        }

        public OrderStatus Status
        {
            get { return status; }
            set { SetPropertyValue("Status", ref status, value); }
        }

        /// <summary>
        /// Company is the only member of this class with a save rule, so an order without a company
        /// is rejected on save.
        /// </summary>
        [VisibleInListView(false)]
        [RuleRequiredField("RuleRequiredField for Order.Company", DefaultContexts.Save)]
        public Company Company
        {
            get { return company; }
            set { SetPropertyValue("Company", ref company, value); }
        }

        /// <summary>
        /// CreatedBy, CreatedOn, ChangedBy and ChangedOn share the same hidden, read-only setup;
        /// nothing in this class fills them in.
        /// </summary>
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [VisibleInLookupListView(false)]
        [ModelDefault("AllowEdit", "false")]
        public Employee CreatedBy
        {
            get { return createdBy; }
            set { SetPropertyValue("CreatedBy", ref createdBy, value); }
        }

        /// <summary>
        /// The "g" display format shows the timestamp as a short date followed by a short time.
        /// </summary>
        [ModelDefault("AllowEdit", "false")]
        [ModelDefault("DisplayFormat", "g")]
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [VisibleInLookupListView(false)]
        public DateTime CreatedOn
        {
            get { return createdOn; }
            set { SetPropertyValue("CreatedOn", ref createdOn, value); }
        }

        [ModelDefault("AllowEdit", "false")]
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [VisibleInLookupListView(false)]
        public Employee ChangedBy
        {
            get { return changedBy; }
            set { SetPropertyValue("ChangedBy", ref changedBy, value); }
        }

        [ModelDefault("AllowEdit", "false")]
        [ModelDefault("DisplayFormat", "g")]
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [VisibleInLookupListView(false)]
        public DateTime ChangedOn
        {
            get { return changedOn; }
            set { SetPropertyValue("ChangedOn", ref changedOn, value); }
        }
        /// <summary>
        /// There is only a session constructor because the class is abstract; instances are always
        /// one of its concrete subclasses.
        /// </summary>
        public Order(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}

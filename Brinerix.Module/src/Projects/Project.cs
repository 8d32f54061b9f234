/*
 * Stores a project owned by a company, with a required code, an optional description and an
 * optional partner organisation. Description is the default display property, so a project without
 * one shows no caption. Partner is one end of Organisation.Projects, and Organisation's delete
 * rule checks this property. Hidden audit fields record who created and changed the project and
 * when. ItemTests lists the related item tests.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using Brinerix.Module.Parties;
using Brinerix.Module.Items;
using Brinerix.Module.Security;

namespace Brinerix.Module.Projects {
    [VisibleInReports, VisibleInDashboards, ImageName("BO_Project"), NavigationItem("Brinerix"), DefaultProperty(nameof(Description)), 
        DefaultListViewOptions(MasterDetailMode.ListViewAndDetailView, true, NewItemRowPosition.Bottom)]
    public class Project : XPObject, ICreatedByChangedBy, IFilteredByCompany, IHasDescription {
        // Fields...
        private Company company;
        private Organisation partner;
        private string code;
        private string description;
        // Audit Trail properties:
        private Employee createdBy;
        private DateTime createdOn;
        private Employee changedBy;
        private DateTime changedOn;
        public Project(Session session) : base(session) { }

        #region methods
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        #endregion

        /// <summary>
        /// The company must be set before saving and is hidden from list views.
        /// </summary>
        [VisibleInListView(false), RuleRequiredField("RuleRequiredField for Project.Company", DefaultContexts.Save)]
        public Company Company {
            get { return company; }
            set { SetPropertyValue(nameof(Company), ref company, value); }
        }
        /// <summary>
        /// The partner is optional, since no required rule is declared. Setting it adds the project
        /// to that organisation's Projects collection, and clearing it removes the project.
        /// </summary>
        [Association]
        public Organisation Partner {
            get { return partner; }
            set { SetPropertyValue(nameof(Partner), ref partner, value); }
        }
        /// <summary>
        /// The code is required on save, but no uniqueness rule is declared, so two projects may
        /// share a code.
        /// </summary>
        [RuleRequiredField("RuleRequiredField for Project.Code", DefaultContexts.Save)]
        public string Code {
            get { return code; }
            set { SetPropertyValue(nameof(Code), ref code, value); }
        }
        /// <summary>
        /// The description is limited to 512 characters. As the default display property, it is the
        /// caption shown in lookups.
        /// </summary>
        [Size(512)]
        public string Description {
            get { return description; }
            set { SetPropertyValue(nameof(Description), ref description, value); }
        }
        #region Audit Trail
        /// <summary>
        /// The audit properties are hidden from every view and read-only in the model, and nothing
        /// in this class assigns them.
        /// </summary>
        [VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false), ModelDefault("AllowEdit", "false")]
        public Employee CreatedBy {
            get { return createdBy; }
            set { SetPropertyValue(nameof(CreatedBy), ref createdBy, value); }
        }
        /// <summary>
        /// DisplayFormat g shows the value as a short date followed by a short time.
        /// </summary>
        [VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false), ModelDefault("AllowEdit", "false"), ModelDefault("DisplayFormat", "g")]
        public DateTime CreatedOn {
            get { return createdOn; }
            set { SetPropertyValue(nameof(CreatedOn), ref createdOn, value); }
        }
        
        [VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false), ModelDefault("AllowEdit", "false")]
        public Employee ChangedBy {
            get { return changedBy; }
            set { SetPropertyValue(nameof(ChangedBy), ref changedBy, value); }
        }
        
        [VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false), ModelDefault("AllowEdit", "false"), ModelDefault("DisplayFormat", "g")]
        public DateTime ChangedOn {
            get { return changedOn; }
            set { SetPropertyValue(nameof(ChangedOn), ref changedOn, value); }
        }

        #endregion
        // Collections:
        [Association]
        public XPCollection<ItemTest> ItemTests {
            // The string passed to GetCollection must match the property name. The items are
            // loaded from the ItemTest side of the association.
            get { return GetCollection<ItemTest>("ItemTests"); }
        }
    }
}

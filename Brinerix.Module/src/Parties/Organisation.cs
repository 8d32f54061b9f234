/*
 * A party subtype for partner organisations, with supplier and customer flags and a required
 * owning company. MapInheritance ParentTable keeps its columns in the parent Party table. The
 * inverted RuleIsReferenced check blocks deleting an organisation while any Project names it as
 * Partner, and shows the template message instead.
 */
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using Brinerix.Module.Geography;
using Brinerix.Module.Security;
using Brinerix.Module.Projects;
using DevExpress.ExpressApp;

namespace Brinerix.Module.Parties {
    [VisibleInReports, VisibleInDashboards, ImageName("BO_Organization"), NavigationItem("Brinerix"), 
        MapInheritance(MapInheritanceType.ParentTable),
        DefaultListViewOptions(MasterDetailMode.ListViewAndDetailView, true, NewItemRowPosition.Bottom),
        RuleIsReferenced("Organisation.Delete_LinkedProjects", DefaultContexts.Delete, typeof(Project), nameof(Project.Partner), MessageTemplateMustBeReferenced = "This Organisation has Projects.", InvertResult = true)
    ]
    public class Organisation : Party, IFilteredByCompany {
        // Fields...
        private bool supplier;
        private bool customer;
        private Company company;
        public Organisation(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        /// <summary>
        /// Supplier and Customer are separate flags, so one organisation can be both, or neither.
        /// </summary>
        public bool Supplier {
            get { return supplier; }
            set { SetPropertyValue(nameof(Supplier), ref supplier, value); }
        }
        public bool Customer {
            get { return customer; }
            set { SetPropertyValue(nameof(Customer), ref customer, value); }
        }
        /// <summary>
        /// The company is required on save and hidden from list views, as in the other
        /// company-filtered types.
        /// </summary>
        [VisibleInListView(false), RuleRequiredField("RuleRequiredField for Organisation.Company", DefaultContexts.Save)]
        public Company Company {
            get { return company; }
            set { SetPropertyValue(nameof(Company), ref company, value); }
        }
        #region Relations
        #region Projects
        /// <summary>
        /// This collection is the other end of Project.Partner. Aggregated treats these projects as
        /// parts of the organisation, while the delete rule above still blocks removing an
        /// organisation that has any.
        /// </summary>
        [Association, Aggregated]
        public XPCollection<Project> Projects {
            get { return GetCollection<Project>("Projects"); }
        }
        #endregion
        #endregion
    }
}

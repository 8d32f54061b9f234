/*
 * Records a named facility that belongs to a company, with an optional type, description and
 * address. Only the company is required on save, and there is no uniqueness rule. Facilities with
 * equal names, or with no address at all, can therefore be stored.
 */
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp;

namespace Brinerix.Module.Parties.Facilities {
    [VisibleInReports, VisibleInDashboards, NavigationItem("Company"),
        DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
    public class Facility : XPObject, IFilteredByCompany {
        // Fields...
        private FacilityType facilityType;
        private string name;
        private string description;
        private Address address;
        private Company company;
        public Facility(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        /// <summary>
        /// Optional; an empty type passes validation.
        /// </summary>
        [Association]
        public FacilityType FacilityType {
            get { return facilityType; }
            set { SetPropertyValue(nameof(FacilityType), ref facilityType, value); }
        }
        [Size(100)]
        public string Name {
            get { return name; }
            set { SetPropertyValue(nameof(Name), ref name, value); }
        }
        [Size(512)]
        public string Description {
            get { return description; }
            set { SetPropertyValue(nameof(Description), ref description, value); }
        }
        /// <summary>
        /// This is a plain reference with no association attribute. Address exposes no collection
        /// of the facilities that point at it.
        /// </summary>
        public Address Address {
            get { return address; }
            set { SetPropertyValue(nameof(Address), ref address, value); }
        }

        /// <summary>
        /// The company must be set before saving and is hidden from list views. The association
        /// attribute ties it to the company side of the relation.
        /// </summary>
        [Association, VisibleInListView(false), RuleRequiredField("RuleRequiredField for Facility.Company", DefaultContexts.Save)]
        public Company Company {
            get { return company; }
            set { SetPropertyValue(nameof(Company), ref company, value); }
        }
    }
}

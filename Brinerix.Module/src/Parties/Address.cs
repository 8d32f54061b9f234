/*
 * Stores one postal address that a company owns: two street lines, a city, a postal code and a
 * country read from the city. The class-level rule refuses to save two addresses with the same
 * company, street, second street and city. Because SkipNullOrEmptyValues is off, empty values
 * still take part in that comparison. Addresses and parties are linked many-to-many through the
 * association named Address-Parties.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp;
using Brinerix.Module.Geography;

namespace Brinerix.Module.Parties {
    [VisibleInReports, VisibleInDashboards, NavigationItem("Company"),

        DefaultListViewOptions(MasterDetailMode.ListViewOnly, true , NewItemRowPosition.Bottom),
        RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique Address", DefaultContexts.Save, "Company, Street, Street2, City", SkipNullOrEmptyValues = false)
    ]
    public class Address : XPObject, IFilteredByCompany {
        // Fields...
        private string street;
        private string street2;
        private Geography.City city;
        private string postalCode;
        private Company company;
        /// <summary>
        /// String.Format turns a null City name into an empty text, so an address without a city
        /// still formats without throwing.
        /// </summary>
        public override string ToString() { return String.Format("{0}, {1} {2}, {3}", Street, PostalCode, City?.Name, Country); }
        public Address(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        [RuleRequiredField("RuleRequiredField for Address.Street", DefaultContexts.Save)]
        public string Street {
            get { return street; }
            set { SetPropertyValue(nameof(Street), ref street, value); }
        }
        [Size(100)]
        public string Street2 {
            get { return street2; }
            set { SetPropertyValue(nameof(Street2), ref street2, value); }
        }
        [RuleRequiredField("RuleRequiredField for Address.City", DefaultContexts.Save)]
        public City City {
            get { return city; }
            set { SetPropertyValue(nameof(City), ref city, value); }
        }
        [Size(20)]
        public string PostalCode {
            get { return postalCode; }
            set { SetPropertyValue(nameof(PostalCode), ref postalCode, value); }
        }
        /// <summary>
        /// This property has no setter and is worked out from City on each read, so it is null
        /// whenever City is null.
        /// </summary>
        public Country Country {
            get { return City?.Country; }
        }
        /// <summary>
        /// The association name must match the one on Party.Addresses, because the two collections
        /// form the two ends of the same link.
        /// </summary>
        [Association("Address-Parties")]
        public XPCollection<Party> Parties {
            get { return GetCollection<Party>("Parties"); }
        }
        /// <summary>
        /// The company is hidden from list views but must be set before any save.
        /// </summary>
        [VisibleInListView(false), RuleRequiredField("RuleRequiredField for Address.Company", DefaultContexts.Save)]
        public Company Company {
            get { return company; }
            set { SetPropertyValue(nameof(Company), ref company, value); }
        }
    }
}

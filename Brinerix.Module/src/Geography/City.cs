/*
 * Persistent city with a name and a country, listed under "Types". Saving fails if another city
 * has the same Name and Country pair. Deletion is refused while any Address references the city.
 * ToString returns the name, so lookups and captions show it.
 */
using System.Drawing;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Validation;
using DevExpress.Xpo.Metadata;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Base;

using DevExpress.Persistent.Validation;
using Brinerix.Module.Parties;

namespace Brinerix.Module.Geography
{
    [NavigationItem("Types")]
    [RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique City", DefaultContexts.Save, "Name, Country", CustomMessageTemplate = "City already exists.")]
    [RuleIsReferenced("City.Delete_LinkedAddresses", DefaultContexts.Delete, typeof(Address), "City", InvertResult = true, MessageTemplateMustBeReferenced = "This City is linked to Addresses.")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Top)]
    public class City : XPObject
    {
        string name;
        Country country;

        /// <summary>
        /// Returns null while Name has not been set, because it returns the field unchanged.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        [Size(100)]
        public string Name
        {
            get { return name; }
            set { SetPropertyValue("Name", ref name, value); }
        }

        /// <summary>
        /// Country is keyed by its two-character Code, so this reference is stored as that code in
        /// the city's foreign key column.
        /// </summary>
        public Country Country
        {
            get { return country; }
            set { SetPropertyValue("Country", ref country, value); }
        }
        public City(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}

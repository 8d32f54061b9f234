/*
 * Defines a company-scoped kind of test that owns a collection of TestPropertyType rows and may
 * run its measurements in cycles. Company, Name and CommonName are required, and Name must be
 * unique within a company. Deleting is refused while any Test references the type. When the user
 * turns HasMeasurementCycles on, StartingCycle is filled from a resource string, and turning it
 * off clears StartingCycle, so the two stay in step during interactive edits.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Xpo.DB.Helpers;
using Brinerix.Module.Properties;
using DevExpress.ExpressApp.Layout;

using DevExpress.Persistent.Validation;
using Brinerix.Module.Items;

namespace Brinerix.Module.Measurements {
    [VisibleInReports]
    [VisibleInDashboards]
    [NavigationItem("Types")]
    [ImageName("TemplatesV2Images.Action_Report_ShowDesigner")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
    [RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique TestType", DefaultContexts.Save, "Company, Name", "Type already exists.")]
    [RuleIsReferenced("TestType.Delete_LinkedTests", DefaultContexts.Delete,
        typeof(Test), nameof(TestType),
        MessageTemplateMustBeReferenced = "This Test Type is linked to Tests.",
        InvertResult = true)]
    public class TestType : XPObject, IFilteredByCompany {
        /// <summary>
        /// Backing fields for the required members below. They stay null until set, which makes the
        /// save rules fail.
        /// </summary>
        private Company company;
        private string name;
        private string commonName;

        public override string ToString() {
            return Name;
        }        
        /// <summary>
        /// Hidden from list views but required on save; the uniqueness rule on Name is checked
        /// within this company.
        /// </summary>
        [VisibleInListView(false)]
        [RuleRequiredField("RuleRequiredField for TestType.Company", DefaultContexts.Save)]
        public Company Company {
            get { return company; }
            set { SetPropertyValue("Company", ref company, value); }
        }
        /// <summary>
        /// An optional ordering value with no default, so it stays null unless set.
        /// </summary>
        private int? orderNumber;
        public int? OrderNumber {
            get { return orderNumber; }
            set { SetPropertyValue("OrderNumber", ref orderNumber, value); }
        }
        [RuleRequiredField("RuleRequiredField for TestType.Name", DefaultContexts.Save)]
        public string Name {
            get { return name; }
            set { SetPropertyValue("Name", ref name, value); }
        }
        [RuleRequiredField("RuleRequiredField for TestType.CommonName", DefaultContexts.Save)]
        public string CommonName {
            get { return commonName; }
            set { SetPropertyValue("CommonName", ref commonName, value); }
        }
        /// <summary>
        /// This is one end of an association, and the collection is filled by TestPropertyType rows
        /// that point back to this type.
        /// </summary>
        [Association]
        public XPCollection<TestPropertyType> Properties {
            get { return GetCollection<TestPropertyType>("Properties"); }
        }
        private bool hasMeasurementCycles = false;
        /// <summary>
        /// Immediate posting sends the checkbox value as soon as it changes, so OnChanged can fill
        /// or clear StartingCycle while the form is still open.
        /// </summary>
        [ImmediatePostData]
        public bool HasMeasurementCycles {
            get { return hasMeasurementCycles; }
            set { SetPropertyValue("HasMeasurementCycles", ref hasMeasurementCycles, value); }
        }
        private string startingCycle;
        /// <summary>
        /// The starting cycle label is limited to 24 characters, so a longer resource value will
        /// not fit the column.
        /// </summary>
        [Size(24)]
        public string StartingCycle {
            get { return startingCycle; }
            set { SetPropertyValue("StartingCycle", ref startingCycle, value); }
        }
        private int numberOfMeasurementsPerCycle;
        public int NumberOfMeasurementsPerCycle {
            get { return numberOfMeasurementsPerCycle; }
            set { SetPropertyValue("NumberOfMeasurementsPerCycle", ref numberOfMeasurementsPerCycle, value); }
        }

        public TestType(Session session) : base(session) { }
        /// <summary>
        /// This runs only for newly created objects, not for ones loaded from the database, so each
        /// new test type starts at one measurement per cycle.
        /// </summary>
        public override void AfterConstruction() { 
            base.AfterConstruction();
            NumberOfMeasurementsPerCycle = 1;
        }
        protected override void OnChanged(string propertyName, object oldValue, object newValue) {
            base.OnChanged(propertyName, oldValue, newValue);
            // Skipping load, save and delete keeps a stored StartingCycle from being reset when
            // the object is read back.
            if (!IsLoading && !IsSaving && !IsDeleted) {
                switch (propertyName) {
                    case "HasMeasurementCycles":
                        // Turning cycles on overwrites any StartingCycle already entered with the
                        // resource default. Turning them off sets it to null.
                        if (HasMeasurementCycles) StartingCycle = Resources.TestTypeStartingCycle;
                        else StartingCycle = null;
                        break;
                }
            }
        }
    }
}

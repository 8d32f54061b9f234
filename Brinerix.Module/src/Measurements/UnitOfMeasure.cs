/*
 * Defines the persisted unit of measure with three save-required values: a Company, an
 * Abbreviation and a Name. The class-level rules check these on save and delete, and the Company
 * reference pairs with the Abbreviation for the per-company uniqueness check. Each setter goes
 * through SetPropertyValue so XPO records the change.
 */
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.ExpressApp.DC;

using DevExpress.Persistent.Validation;

namespace Brinerix.Module.Measurements {
    /// <summary>
    /// The display value is Abbreviation, which must be unique per company. Name is required but
    /// may repeat.
    /// </summary>
    [VisibleInReports]
    [VisibleInDashboards]
    [ImageName("BO_List")]
    [NavigationItem("Types")]
    [DefaultProperty("Abbreviation")]
    [RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique UnitOfMeasure", DefaultContexts.Save, "Company, Abbreviation", "Unit of Measure already exists.")]
    [RuleIsReferenced("UnitOfMeasure.Delete_LinkedMeasurementTypes", DefaultContexts.Delete,
        typeof(MeasurementType), "UnitOfMeasure",
        MessageTemplateMustBeReferenced = "This Unit Of Measure is linked to Measurement Types.",
        InvertResult = true)]
    public class UnitOfMeasure : XPObject, IFilteredByCompany {
        /// <summary>
        /// Backing fields are assigned only through the property setters below, so direct writes to
        /// them would bypass XPO change tracking.
        /// </summary>
        private Company company;
        private string abbreviation;
        private string name;
        [VisibleInListView(false)]
        [RuleRequiredField("RuleRequiredField for UnitOfMeasure.Company", DefaultContexts.Save)]
        public Company Company {
            get { return company; }
            // A null Company can be held in memory but fails the required rule on save.
            set { SetPropertyValue("Company", ref company, value); }
        }
        /// <summary>
        /// Abbreviation is limited to 16 characters in storage.
        /// </summary>
        [Size(16)]
        [RuleRequiredField("RuleRequiredField for UnitOfMeasure.Abbreviation", DefaultContexts.Save)]
        public string Abbreviation {
            get { return abbreviation; }
            set { SetPropertyValue("Abbreviation", ref abbreviation, value); }
        }
        [RuleRequiredField("RuleRequiredField for UnitOfMeasure.Name", DefaultContexts.Save)]
        public string Name {
            get { return name; }
            set { SetPropertyValue("Name", ref name, value); }
        }
        /// <summary>
        /// XPO creates and loads objects through this session constructor. No AfterConstruction
        /// override exists, so new units start with all three values null.
        /// </summary>
        public UnitOfMeasure(Session session) : base(session) { }
    }
}

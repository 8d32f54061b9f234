/*
 * Holds a reason for testing, kept per company with names unique within each company. It is stored
 * in the PropertyType table and edited inline in its list, with the new-item row at the bottom.
 * Deleting is refused while any ItemTestReasonForTesting still refers to it through its
 * ReasonForTesting member.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.BaseImpl;
using Brinerix.Module.Core;
using Brinerix.Module.Items;

namespace Brinerix.Module.Measurements {
    [VisibleInReports]
    [VisibleInDashboards, ImageName("TemplatesV2Images.Action_Report_ShowDesigner")]
    [NavigationItem("Types")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
    [RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique ReasonForTestingType", DefaultContexts.Save, "Company, Name", "Type already exists.")]
    [RuleIsReferenced("ReasonForTestingType.Delete_LinkedItemTestReasonForTesting", DefaultContexts.Delete,
        typeof(ItemTestReasonForTesting), "ReasonForTesting",
        MessageTemplateMustBeReferenced = "This Type is linked to Item Test.",
        InvertResult = true)]
    public class ReasonForTestingType : PropertyType, IFilteredByCompany {
        /// <summary>
        /// Shows only the inherited Name, so an unnamed reason displays as null.
        /// </summary>
        public override string ToString() {
            return Name;
        }
        public ReasonForTestingType(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
        /// <summary>
        /// No property reacts here. Everything is left to the base class.
        /// </summary>
        protected override void OnChanged(string propertyName, object oldValue, object newValue) {
            base.OnChanged(propertyName, oldValue, newValue);
        }
    }
}

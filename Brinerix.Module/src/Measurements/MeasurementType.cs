/*
 * Defines a measurement kind that ties a test type, an item property type and a "measured"
 * classification to the shared PropertyType fields, whose Name, DataType, Mask, Company and
 * UnitOfMeasure it uses from the base class. Rows share the base class's table and are separated
 * by type. Saving fails when another type already has the same Company, TestType, Name, DataType,
 * UnitOfMeasure and Measured values, and deleting fails while any Measurement still points to it.
 * During user edits, choosing a DataType refills Mask with that data type's default mask.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Editors;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.ExpressApp.Layout;

using DevExpress.Persistent.Validation;
using Brinerix.Module.Items;
using DevExpress.ExpressApp.SystemModule;
using Brinerix.Module.Core;

namespace Brinerix.Module.Measurements {
    [VisibleInReports]
    [VisibleInDashboards, NavigationItem("Types")]
    [ImageName("TemplatesV2Images.Action_Report_ShowDesigner")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    [RuleIsReferenced("MeasurementType.Delete_LinkedMeasurements", DefaultContexts.Delete,
        typeof(Measurement), nameof(MeasurementType),
        MessageTemplateMustBeReferenced = "This Measurement Type is linked to Measurements.",
        InvertResult = true)]
    [RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique MeasurementType", DefaultContexts.Save, "Company, TestType, Name, DataType, UnitOfMeasure, Measured", "Type already exists.")]
    public class MeasurementType : PropertyType {
        private ItemPropertyType itemPropertyType;
        public ItemPropertyType ItemPropertyType {
            get { return itemPropertyType; }
            set { SetPropertyValue("ItemPropertyType", ref itemPropertyType, value); }
        }
        private TestType testType;
        public TestType TestType {
            get { return testType; }
            set { SetPropertyValue("TestType", ref testType, value); }
        }
        private MeasuredType measured;
        public MeasuredType Measured {
            get { return measured; }
            set { SetPropertyValue("Measured", ref measured, value); }
        }
        private string identifier;
        /// <summary>
        /// A non-empty Identifier must be unique among saved measurement types, but null or empty
        /// values are skipped, so any number of types may leave it blank.
        /// </summary>
        [RuleUniqueValue("RuleUniqueValue for MeasurementType.Identifier", DefaultContexts.Save, SkipNullOrEmptyValues=true)]
        public string Identifier {
            get { return identifier; }
            set { SetPropertyValue("Identifier", ref identifier, value); }
        }
        #region Expression editor settings
        /// <summary>
        /// The expression editor reads this property through ElementTypeProperty, so the member
        /// list it offers comes from PivotedMeasurements rather than from this class.
        /// </summary>
        protected Type TypeForExpressionEditor { get { return typeof(Helpers.PivotedMeasurements); } }
        private string expression;
        /// <summary>
        /// The expression text is stored in a column of up to 4000 characters.
        /// </summary>
        [Size(4000)]
        [EditorAlias("PopupExpressionPropertyEditor")]
        [ElementTypeProperty("TypeForExpressionEditor")]
        public string Expression {
            get { return expression; }
            set { SetPropertyValue("Expression", ref expression, value); }
        }
        #endregion
        private TestStatus? defaultStatus;
        public TestStatus? DefaultStatus {
            get { return defaultStatus; }
            set { SetPropertyValue("DefaultStatus", ref defaultStatus, value); }
        }
        /// <summary>
        /// With TestType name "Flow", Name "Rate" and a Measured named "Out", the result is
        /// "Flow/Rate Out". Without a Measured it is "Flow/Rate". When the test type or its name is
        /// null or empty, only Name is returned.
        /// </summary>
        public override string ToString() {
            return string.IsNullOrEmpty(TestType?.Name) ? Name : TestType.Name + "/" + Name + (Measured != null ? " " + Measured.Name : "");
        }
        protected override void OnChanged(string propertyName, object oldValue, object newValue) {
            base.OnChanged(propertyName, oldValue, newValue);
            // The guard keeps the mask reset out of loading, saving and deleting, so a stored
            // custom Mask is not overwritten when the object is read back.
            if (!IsLoading && !IsSaving && !IsDeleted)
            {
                switch(propertyName)
                {
                    case nameof(DataType):
                        // This replaces any mask the user typed earlier. A null DataType clears
                        // Mask.
                        Mask = DataType?.DefaultMask;
                        break;
                }
            }
        }
        public override void AfterConstruction() { base.AfterConstruction(); }
        public MeasurementType(Session session) : base(session) { }
    }
}

/*
 * Holds one test run on an item as an XPO persistent object, together with its tests,
 * measurements, item property values, reasons for testing and attachments. Changing Item or
 * Standard during normal editing refills the item property rows from the item and re-applies
 * measurement tolerances. Results is a PivotedMeasurements object created on first read and keyed
 * by measurement identifier. EvaluateResults copies measured values into it, orders calculated
 * measurements so that the identifiers they reference come first, evaluates each expression
 * against Results, writes the values back and then checks every tolerance. CloneTo copies this
 * object's set-up into another ItemTest, adding only the rows that the target lacks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using System.ComponentModel;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Model;
using Brinerix.Module.Documents;
using Brinerix.Module.Projects;
using Brinerix.Module.Tolerances;
using Brinerix.Module.Helpers;
using Brinerix.Module.Security;
using Soltador.Editors;

namespace Brinerix.Module.Items {
    [ImageName("BO_Contract")]
    [NavigationItem("Brinerix")]
    [VisibleInReports]
    [VisibleInDashboards]
    public class ItemTest : XPObject, ICreatedByChangedBy, IFilteredByCompany, IHasDescription, Core.IAutoCounter, ISoltadorPivot, IPivotedPropertyMaskProvider {

        #region Private instance fields
        private ItemType itemType;
        private Item item;
        private ProductionOrder productionOrder;
        private Company company;
        private string testNumber;
        private DateTime? date;
        private TestStatus status;
        private TestStatus qualityManagerStatus;
        private string description;
        private Standard standard;
        private Project project;
        private int importID;
        private Employee createdBy;
        private DateTime createdOn;
        private Employee changedBy;
        private DateTime changedOn;
        /// <summary>
        /// Created by the Results getter on first read and never cleared in this class, so later
        /// measurement edits reach it only through CopyMeasurementsToResults or EvaluateResults.
        /// </summary>
        private PivotedMeasurements results;
        /// <summary>
        /// True while EvaluateResults runs; any nested call made during that time returns at once
        /// without doing anything.
        /// </summary>
        private bool evaluateResultsReentrancyDisabled;
        /// <summary>
        /// Decides whether the first read of Results fills it from the measurements;
        /// AutoPivotAllowed changes it.
        /// </summary>
        private bool autoPivotAllowed = true;
        #endregion

        public ItemTest(Session session) : base(session) {
        }

        /// <summary>
        /// XPO calls AfterConstruction only for newly created objects, so loaded records keep their
        /// stored Company; with no logged-in user, Company stays null.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
            if (SecuritySystem.CurrentUser != null) {
                Company = Session.GetObjectByKey<Company>(CurrentUserFilterHelper.CurrentCompanyID);
            }
        }

        /// <summary>
        /// Uses Item's code and Date; string.Format renders nulls as empty text, so with neither
        /// Item nor Date set the result is " ()".
        /// </summary>
        public override string ToString() {
            return string.Format("{0} ({1})", Item?.Code, Date);
        }

        /// <summary>
        /// The rule is a warning, so saving is not blocked; ImmediatePostData posts the value at
        /// once, which lets the Item lookup refresh its filter.
        /// </summary>
        [RuleRequiredField("RuleRequiredField_Warning for ItemTest.ItemType", DefaultContexts.Save, CustomMessageTemplate = "Have You forgotten Item Type?", ResultType = DevExpress.Persistent.Validation.ValidationResultType.Warning)]
        [ImmediatePostData]
        public ItemType ItemType {
            get { return itemType; }
            set { SetPropertyValue(nameof(ItemType), ref itemType, value); }
        }

        /// <summary>
        /// The lookup only offers items whose Type equals the current ItemType; setting Item starts
        /// PopulateByItem through OnChanged.
        /// </summary>
        [Association]
        [DataSourceCriteria("Type = '@This.ItemType'")]
        [RuleRequiredField("RuleRequiredField_Warning for ItemTest.Item", DefaultContexts.Save, CustomMessageTemplate = "Have You forgotten Item?", ResultType = DevExpress.Persistent.Validation.ValidationResultType.Warning)]
        [ImmediatePostData]
        public Item Item {
            get { return item; }
            set { SetPropertyValue(nameof(Item), ref item, value); }
        }

        public ProductionOrder ProductionOrder {
            get { return productionOrder; }
            set { SetPropertyValue(nameof(ProductionOrder), ref productionOrder, value); }
        }

        public Company Company {
            get { return company; }
            set { SetPropertyValue(nameof(Company), ref company, value); }
        }

        [NonCloneable]
        [ModelDefault("AllowEdit", "false")]
        [Size(20)]
        public string TestNumber {
            get { return testNumber; }
            set { SetPropertyValue(nameof(TestNumber), ref testNumber, value); }
        }

        [RuleRequiredField("RuleRequiredField_Warning for ItemTest.Date", DefaultContexts.Save, CustomMessageTemplate = "Have You forgotten Date?", ResultType = DevExpress.Persistent.Validation.ValidationResultType.Warning)]
        [ModelDefault("DisplayFormat", "g")]
        [ModelDefault("Editmask", "g")]
        public DateTime? Date {
            get { return date; }
            set { SetPropertyValue(nameof(Date), ref date, value); }
        }

        /// <summary>
        /// The alias lets criteria and queries compute the month on the data side, while the getter
        /// computes the same value in memory; both give null when Date is unset.
        /// </summary>
        [PersistentAlias("GetMonth(Date)")]
        public int? Month {
            get {
                if (Date.HasValue) return Date.Value.Month;
                else return null;
            }
        }

        [PersistentAlias("GetYear(Date)")]
        [ModelDefault("AllowEdit", "false")]
        [ModelDefault("DisplayFormat", "D")]
        [ModelDefault("Editmask", "D0")]
        public int? Year {
            get {
                if (Date.HasValue) return Date.Value.Year;
                else return null;
            }
        }

        public TestStatus Status {
            get { return status; }
            set { SetPropertyValue(nameof(Status), ref status, value); }
        }

        public TestStatus QualityManagerStatus {
            get { return qualityManagerStatus; }
            set { SetPropertyValue(nameof(QualityManagerStatus), ref qualityManagerStatus, value); }
        }

        [Size(1024)]
        public string Description {
            get { return description; }
            set { SetPropertyValue(nameof(Description), ref description, value); }
        }

        /// <summary>
        /// A change starts PopulateByItem, which re-applies tolerances only when Item is set and
        /// has properties.
        /// </summary>
        [ImmediatePostData]
        public Standard Standard {
            get { return standard; }
            set { SetPropertyValue(nameof(Standard), ref standard, value); }
        }

        [Association]
        public Project Project {
            get { return project; }
            set { SetPropertyValue(nameof(Project), ref project, value); }
        }

        public int ImportID {
            get { return importID; }
            set { SetPropertyValue(nameof(ImportID), ref importID, value); }
        }

        [Association][Aggregated]
        public XPCollection<ItemTestReasonForTesting> ReasonsForTesting {
            get { return GetCollection<ItemTestReasonForTesting>(nameof(ReasonsForTesting)); }
        }

        [Association][Aggregated]
        public XPCollection<Test> Tests {
            get { return GetCollection<Test>(nameof(Tests)); }
        }

        /// <summary>
        /// Builds a new list on every read by walking Tests, so adding to or removing from it
        /// changes nothing that is stored.
        /// </summary>
        [VisibleInDetailView(false)]
        public IList<TestProperty> TestProperties {
            get { return Tests.SelectMany(t => t.TestProperties).ToList(); }
        }

        [VisibleInDetailView(false)]
        public IList<Measurement> AllMeasurements {
            get { return Tests.SelectMany(t => t.Measurements).ToList(); }
        }

        /// <summary>
        /// Queries Measurement records by their ItemTest reference and returns a new collection on
        /// every read, unlike AllMeasurements, which walks Tests.
        /// </summary>
        public XPCollection<Measurement> Measurements {
            get { return new XPCollection<Measurement>(Session) { Filter = CriteriaOperator.Parse("ItemTest=?", this) }; }
        }

        [Aggregated]
        [Association]
        public XPCollection<ItemOnTestProperty> ItemProperties {
            get { return GetCollection<ItemOnTestProperty>(nameof(ItemProperties)); }
        }

        [Association][Aggregated]
        public XPCollection<ItemTestAttachment> Attachments {
            get { return GetCollection<ItemTestAttachment>(nameof(Attachments)); }
        }

        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [VisibleInLookupListView(false)]
        [ModelDefault("AllowEdit", "false")]
        public Employee CreatedBy {
            get { return createdBy; }
            set { SetPropertyValue(nameof(CreatedBy), ref createdBy, value); }
        }

        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [VisibleInLookupListView(false)]
        [ModelDefault("AllowEdit", "false")]
        [ModelDefault("DisplayFormat", "g")]
        public DateTime CreatedOn {
            get { return createdOn; }
            set { SetPropertyValue(nameof(CreatedOn), ref createdOn, value); }
        }

        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [VisibleInLookupListView(false)]
        [ModelDefault("AllowEdit", "false")]
        public Employee ChangedBy {
            get { return changedBy; }
            set { SetPropertyValue(nameof(ChangedBy), ref changedBy, value); }
        }

        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [VisibleInLookupListView(false)]
        [ModelDefault("AllowEdit", "false")]
        [ModelDefault("DisplayFormat", "g")]
        public DateTime ChangedOn {
            get { return changedOn; }
            set { SetPropertyValue(nameof(ChangedOn), ref changedOn, value); }
        }

        /// <summary>
        /// Reacts only to edits, not to loading, saving or deleting, so reading a record from the
        /// database does not rebuild its property rows.
        /// </summary>
        protected override void OnChanged(string propertyName, object oldValue, object newValue) {
            base.OnChanged(propertyName, oldValue, newValue);
            if (!IsLoading && !IsSaving && !IsDeleted) {
                switch (propertyName) {
                    case nameof(Item):
                        PopulateByItem();
                        break;
                    case nameof(Standard):
                        PopulateByItem();
                        break;
                }
            }
        }

        /// <summary>
        /// Adds one ItemOnTestProperty for each item property not already present, so repeated
        /// calls do not duplicate rows and existing values stay. The value falls back from the
        /// item's value to the property default, then to false for boolean types, else null. Item
        /// must be non-null here.
        /// </summary>
        public void PopulateItemProperties() {
            if (Item.Properties != null) {
                foreach (ItemProperty itemProperty in Item.Properties) {
                    if (!ItemProperties.Any(itp => itp.Property == itemProperty.Property)) {
                        // Setting ItemTest links the new row to this test through the association.
                        new ItemOnTestProperty(Session) {
                            Property = itemProperty.Property,
                            Value = itemProperty.Value ?? itemProperty.Property.DefaultValue ?? (itemProperty?.Property?.DataType?.SystemType == typeof(bool) ? (object)false : null),
                            ItemTest = this
                        };
                    }
                }
                // Runs only when Item.Properties is not null, after the rows have been added.
                RecalculateTolerances();
            }
        }

        /// <summary>
        /// Clearing Item deletes every item property row. Setting Item only adds missing rows, so
        /// rows for properties of a previous item that the new item lacks stay.
        /// </summary>
        private void PopulateByItem() {
            if (Item == null) {
                Session.Delete(ItemProperties);
            } else {
                PopulateItemProperties();
            }
        }

        /// <summary>
        /// Templates name no auto-number property, while every other ItemTest names TestNumber.
        /// </summary>
        [Browsable(false)]
        public string AutoNumberPropertyName => IsTemplate ? null : nameof(TestNumber);

        /// <summary>
        /// Pending outranks Failed, which outranks Passed. For example, one Failed and one Pending
        /// measurement give Pending; with no measurements at all the result is Passed.
        /// </summary>
        public void SetStatusFromMeasurements() {
            TestStatus status = TestStatus.Passed;
            if (Tests.Any(t => t.Measurements.Any(m => m.Status == TestStatus.Pending))) {
                status = TestStatus.Pending;
            } else if (Tests.Any(t => t.Measurements.Any(m => m.Status == TestStatus.Failed))) {
                status = TestStatus.Failed;
            }
            Status = status;
        }

        /// <summary>
        /// Does nothing without a Standard; otherwise it calls SetTolerance on every measurement of
        /// every test.
        /// </summary>
        public void RecalculateTolerances() {
            if (Standard != null) {
                foreach (Test t in Tests) {
                    foreach (Measurement m in t.Measurements) {
                        m.SetTolerance();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when Item is null or when no property matches; otherwise it returns the
        /// first match.
        /// </summary>
        public ItemProperty FindItemProperty(ItemPropertyType itemPropertyType) {
            return Item?.Properties.FirstOrDefault(i => i.Property == itemPropertyType);
        }

        /// <summary>
        /// Stores the new state and returns the previous one so a caller can restore it afterwards;
        /// the first call to AutoPivotAllowed(false) returns true.
        /// </summary>
        public bool AutoPivotAllowed(bool state) {
            bool res = autoPivotAllowed;
            autoPivotAllowed = state;
            return res;
        }

        [VisibleInListView(false)]
        [VisibleInDetailView(false)][VisibleInLookupListView(false)]
        public PivotedMeasurements Results {
            get {
                if (results == null) {
                    // The field is assigned before copying, so the Results read inside
                    // CopyMeasurementsToResults returns this same object instead of creating
                    // another.
                    results = new PivotedMeasurements(Session, this);
                    if (autoPivotAllowed) {
                        CopyMeasurementsToResults();
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Measurements without a type or with an empty identifier are skipped. When two
        /// measurements share an identifier, the later one in Tests order overwrites the earlier
        /// one.
        /// </summary>
        public void CopyMeasurementsToResults() {
            List<Measurement> flattened = Tests.SelectMany(t => t.Measurements).ToList();
            foreach (Measurement m in flattened) {
                if (!string.IsNullOrEmpty(m.MeasurementType?.Identifier)) {
                    Results.SetMemberValue(m.MeasurementType.Identifier, m.Value);
                }
            }
        }

        /// <summary>
        /// Works in two steps. The first reorders the measurements so that each dependency named in
        /// an expression comes before the measurement that uses it. The second evaluates
        /// expressions in that order, so every result is already in Results when a later expression
        /// reads it.
        /// </summary>
        void EvaluateResultsInner()
        {
            // Assign measured values firstly.
            CopyMeasurementsToResults();

            // Construct resulting measurements, assigning number values to them.
            List<Measurement> flattened = Tests.SelectMany(t => t.Measurements).ToList();
            // Two measurements may share an identifier (the same type measured twice); the last one
            // stands for it, as it does in Results.
            Dictionary<string, Measurement> byIdentifiers = flattened
                .Where(m => m.MeasurementType != null && !string.IsNullOrEmpty(m.MeasurementType.Identifier))
                .GroupBy(m => m.MeasurementType.Identifier)
                .ToDictionary(g => g.Key, g => g.Last());
            // Measurements with neither an identifier nor an expression take no part in ordering
            // or evaluation.
            List<Measurement> measurements = flattened
                .Where(m => m.MeasurementType != null && (!string.IsNullOrEmpty(m.MeasurementType.Identifier) 
                        || !string.IsNullOrEmpty(m.MeasurementType.Expression))).ToList();

            // Inter-measurement dependencies resolution (resolves any mutual dependencies).
            foreach (Measurement innerCurrent in flattened)
            {
                if (innerCurrent.MeasurementType == null)
                    continue;
                string exp = innerCurrent.MeasurementType.Expression;
                if (string.IsNullOrEmpty(exp))
                    continue;
                // j is where the next search for '[' starts; each bracketed name in the expression
                // is looked up in turn.
                int j = 0;
                while (j < exp.Length)
                {
                    int expStartPos = exp.IndexOf('[', j);
                    if (expStartPos >= 0)
                    {
                        int expEndPos = exp.IndexOf(']', expStartPos);
                        if (expEndPos >= 0)
                        {
                            // Takes the text between the brackets, so "[A]*2" yields "A".
                            string id = exp.Substring(expStartPos + 1, expEndPos - expStartPos - 1);
                            Measurement dep;
                            if (byIdentifiers.TryGetValue(id, out dep))
                            {
                                // Both indexes are found: the dependency has an identifier and the
                                // current measurement has an expression, so both passed the filter
                                // for measurements.
                                int first = measurements.IndexOf(dep);
                                int second = measurements.IndexOf(innerCurrent);
                                // Example: with the order [C, A] and C's expression "[A]+1", first
                                // is 1 and second is 0, so A is removed and inserted at 0, giving
                                // [A, C]. Each move puts the dependency directly before the
                                // dependent as the list stands at that moment.
                                if (first > second)
                                {
                                    // Switcheroo.
                                    Measurement tmp = measurements[first];
                                    measurements.RemoveAt(first);
                                    measurements.Insert(second, tmp);
                                }
                                // A known name was found, so the search resumes after its closing
                                // bracket.
                                j = expEndPos + 1;
                            }
                            else
                            {
                                // For an unknown name, the search resumes just past this '[', so a
                                // '[' nested inside the name is still examined.
                                j = expStartPos + 1;
                            }
                        }
                        else
                            break;
                    }
                    else
                        break;
                }
            }

            // Measurements with an identifier but no expression keep the values that
            // CopyMeasurementsToResults already put into Results.
            foreach (Measurement calc in measurements)
            {
                if (calc.MeasurementType != null && !string.IsNullOrEmpty(calc.MeasurementType.Expression))
                {
                    calc.Value = Results.Evaluate(calc.MeasurementType.Expression);
                    if (!string.IsNullOrEmpty(calc.MeasurementType.Identifier))
                    {
                        // A result without an identifier is stored only on the measurement and
                        // cannot be referenced by later expressions.
                        Results.SetMemberValue(calc.MeasurementType.Identifier, calc.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates all calculated values first, then calls CheckTolerance on every measurement so
        /// tolerances see the final values.
        /// </summary>
        public void EvaluateResults() {
            if (evaluateResultsReentrancyDisabled)
                return;

            // Reenttrancy guard is required because of Measurement.Value setter which calls Recalculate thus EvaluateResults.
            evaluateResultsReentrancyDisabled = true;
            try {
                EvaluateResultsInner();
                List<Measurement> flattened = Tests.SelectMany(t => t.Measurements).ToList();
                foreach (Measurement m in flattened) {
                    m.CheckTolerance();
                }
            } finally {
                // Runs even if evaluation throws, so a failure does not block every later call.
                evaluateResultsReentrancyDisabled = false;
            }
        }

        public void Recalculate() {
            EvaluateResults();
        }

        /// <summary>
        /// Templates return null from AutoNumberPropertyName.
        /// </summary>
        public bool IsTemplate {
            get { return isTemplate; }
            set { SetPropertyValue(nameof(IsTemplate), ref isTemplate, value); }
        }
        private bool isTemplate;

        /// <summary>
        /// Reference properties are copied only where the target's are null, and child rows are
        /// added only where the target has no match, so data already on the target is kept.
        /// </summary>
        public void CloneTo(ItemTest otherItemTest) {
            if (otherItemTest.Item == null) otherItemTest.Item = this.Item;
            if (otherItemTest.ItemType == null) otherItemTest.ItemType = this.ItemType;
            if (otherItemTest.ProductionOrder == null) otherItemTest.ProductionOrder = ProductionOrder;
            if (otherItemTest.Project == null) otherItemTest.Project = Project;
            if (otherItemTest.Standard == null) otherItemTest.Standard = Standard;

            // Existing measurements and tests are kept intact.
            foreach (ItemTestReasonForTesting reason in ReasonsForTesting) {
                // Reasons are matched by ReasonForTesting; the value is copied along with it.
                if (!otherItemTest.ReasonsForTesting.Any(rft => rft.ReasonForTesting == reason.ReasonForTesting)) {
                    new ItemTestReasonForTesting(Session) {
                        ReasonForTesting = reason.ReasonForTesting,
                        Value = reason.Value,
                        ItemTest = otherItemTest
                    };
                }
            }
            // Item property rows are copied, with their values, only when the target ends up with
            // the same Item, for example when it had none and has just received this one.
            if (otherItemTest.Item == this.Item) {
                foreach (ItemOnTestProperty itemProperty in ItemProperties) {
                    if (!otherItemTest.ItemProperties.Any(ip => ip.Property == itemProperty.Property)) {
                        new ItemOnTestProperty(Session) {
                            Property = itemProperty.Property,
                            Value = itemProperty.Value,
                            ItemTest = otherItemTest
                        };
                    }
                }
            }

            foreach (ItemTestAttachment attachment in Attachments) {
                // Attachments are matched by file name, so one with a different file name is added
                // even when an attachment already exists.
                if (!otherItemTest.Attachments.Any(a => a.Attachment.FileName == attachment.Attachment.FileName)) {
                    new ItemTestAttachment(Session) {
                        Attachment = attachment.Attachment,
                        ItemTest = otherItemTest
                    };
                }
            }

            foreach (Test sourceTest in Tests) {
                // Tests are matched by TestType, and a missing one is created on the target.
                Test targetTest = otherItemTest.Tests.FirstOrDefault(t => t.TestType == sourceTest.TestType);
                if (targetTest == null) {
                    targetTest = new Test(Session) { TestType = sourceTest.TestType, ItemTest = otherItemTest };
                }

                // Unlike item properties, new test properties take the property's default value
                // (or false for booleans), not the value from the source.
                foreach (TestProperty p in sourceTest.TestProperties) {
                    if (!targetTest.TestProperties.Any(tp => tp.Property == p.Property)) {
                        new TestProperty(Session) {
                            Property = p.Property,
                            Value = p.Property?.DefaultValue ?? (p.Property?.DataType?.SystemType == typeof(bool) ? (object)false : null),
                            Test = targetTest
                        };
                    }
                }

                foreach (Measurement sourceMeasurement in sourceTest.Measurements) {
                    // A measurement is matched by both MeasurementType and Measured.
                    Measurement measurement = targetTest.Measurements.Where(m => m.MeasurementType == sourceMeasurement.MeasurementType && m.Measured == sourceMeasurement.Measured).FirstOrDefault();
                    if (measurement == null) {
                        // A new measurement is dated now only when the item type's company config
                        // enables it; otherwise it gets DateTime's default. Its value starts at
                        // false for boolean types and null for others, and MeasurementTemplate
                        // points back to the source measurement.
                        measurement = new Measurement(Session) {
                            Date = this.ItemType?.Company?.Config?.AutoInsertMeasurementDate == true ? DateTime.Now : new DateTime(),
                            Value = sourceMeasurement?.MeasurementType?.DataType.SystemType == typeof(bool) ? (object)false : null,
                            OrderNumber = sourceMeasurement.OrderNumber,
                            MeasurementType = sourceMeasurement.MeasurementType,
                            Measured = sourceMeasurement.Measured,
                            MeasurementTemplate = sourceMeasurement,
                            Status = sourceMeasurement.Status,
                            Test = targetTest
                        };
                    }
                    // Tolerances are set again for matched and newly created measurements alike.
                    measurement.SetTolerance();
                }
            }
        }
    }
}

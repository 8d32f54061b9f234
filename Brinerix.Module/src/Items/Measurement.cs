/*
 * Holds one measurement of a test, keeping its value and its lower and upper limits both as typed
 * objects and as persisted strings, and setting a pass or fail status from them. Setting a typed
 * value converts it to the type given by the measurement type's mask, writes the storage string
 * and triggers a re-evaluation of the item test's results. On load the typed values are rebuilt
 * from the strings, and the value is copied into the item test's results under the measurement
 * type's identifier. Changing the measurement type drops the cached masks, re-reads the limits
 * from the standard's tolerance or the template measurement, and re-checks the status.
 */
namespace Brinerix.Module.Items
{
	using Brinerix.Module.Core;
	using Brinerix.Module.Security;
	using Brinerix.Module.Tolerances;

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	using Brinerix.HierarchyNumbers;
	using Brinerix.Module.Measurements;
	using DevExpress.Persistent.Base;
	using DevExpress.Persistent.BaseImpl;
	using DevExpress.Persistent.Validation;
	using DevExpress.Xpo;
	using DevExpress.ExpressApp;
	using DevExpress.ExpressApp.Model;

	[VisibleInReports,VisibleInDashboards]
	[ImageName("Sextant")]
	[NavigationItem("Brinerix")]
	[ModelDefault("DefaultListViewAllowEdit", "true")]
	public class Measurement : XPObject, IMasksProvider, ICreatedByChangedBy, IFilteredByCompany
	{
		Test test;
		HierarchyNumber orderNumber;
		MeasurementType measurementType;
        MeasuredType measured;
		DateTime date;
		Measurement measurementTemplate;
		/// <summary>
		/// Typed copies of the limits and the value; only the string fields are persisted, under
		/// the column names MinValue, MaxValue and Value.
		/// </summary>
		object minValue;
		object maxValue;
		string minStorageValue;
		string maxStorageValue;
		TestStatus? status;
        object _value;
        string storageValue;
		bool hasMeasurementCycles;
		string cycle;
	    int sequenceNumber;
        Employee createdBy;
        DateTime createdOn;
        Employee changedBy;
        DateTime changedOn;
        /// <summary>
        /// Cache of conversion masks, built on first read of Masks and cleared by OnMaskChanged.
        /// </summary>
        Dictionary<string, MaskInfo> masks;

	    public override string ToString() => $"{Test}";

	    [Association]
		public Test Test
		{
			get { return test; }
			set { SetPropertyValue(nameof(Test), ref test, value); }
		}

        [PersistentAlias("Test.ItemTest")]
        public ItemTest ItemTest => Test?.ItemTest;

        [PersistentAlias("Test.Company")]
        public Company Company => Test?.Company;

        [PersistentAlias("Test.TestType")]
        public TestType TestType => Test?.TestType;

        [Size(10), ValueConverter(typeof (HierarchyNumberValueConverter))]
        public HierarchyNumber OrderNumber
		{
			get { return orderNumber; }
			set { SetPropertyValue(nameof(OrderNumber), ref orderNumber, value); }
		}

        /// <summary>
        /// Offers only measurement types with no test type or the same test type as this
        /// measurement's test; ImmediatePostData makes a change reach OnChanged at once.
        /// </summary>
        [DataSourceCriteria("[TestType] Is Null || [TestType]='@This.TestType'"), ImmediatePostData]
		public MeasurementType MeasurementType
		{
			get { return measurementType; }
			set { SetPropertyValue(nameof(MeasurementType), ref measurementType, value); }
		}

        public MeasuredType Measured
        {
            get { return measured; }
            set { SetPropertyValue(nameof(Measured), ref measured, value); }
        }

        [PersistentAlias("MeasurementType.UnitOfMeasure")]
        public UnitOfMeasure UnitOfMeasure => MeasurementType?.UnitOfMeasure;

		[ModelDefault("Editmask", "g")]
		[ModelDefault("DisplayFormat", "g")]
		public DateTime Date
		{
			get { return date; }
			set { SetPropertyValue(nameof(Date), ref date, value); }
		}

		/// <summary>
		/// Only measurements whose item test is marked as a template can be picked.
		/// </summary>
		[DataSourceCriteria("Test.ItemTest.IsTemplate = true")]
		public Measurement MeasurementTemplate
		{
			get { return measurementTemplate; }
			set { SetPropertyValue(nameof(MeasurementTemplate), ref measurementTemplate, value); }
		}

		[NonPersistent, NonCloneable]
		public object MinValue
		{
			get { return minValue; }
			set
			{
				object oldValue = minValue;
				// A value that cannot be converted to the mask type is kept as given rather than
				// rejected; ValidateValue reports it on save.
				try
				{
					minValue = value != null ? Convert.ChangeType(value, Masks["MinValue"].Type) : null;
				}
				catch
				{
					minValue = value;
				}
				// The storage string is written from the converted value, so both forms stay in
				// step before OnChanged fires.
				MinStorageValue = MaskProviderHelper.ValueToStorage(Masks["MinValue"], MinValue);
				OnChanged(nameof(MinValue), oldValue, minValue);
			}
		}

		[NonPersistent, NonCloneable]
		public object MaxValue
		{
			get { return maxValue; }
			set
			{
				object oldValue = maxValue;
				try
				{
					 maxValue = value != null ? Convert.ChangeType(value, Masks["MaxValue"].Type) : null;
				}
				catch
				{
					maxValue = value;
				}
				MaxStorageValue = MaskProviderHelper.ValueToStorage(Masks["MaxValue"], MaxValue);
				OnChanged(nameof(MaxValue), oldValue, maxValue);
			}
		}

		[Persistent("MinValue"), NonCloneable, Browsable(false)]
		public string MinStorageValue
		{
			get { return minStorageValue; }
			set { SetPropertyValue(nameof(MinStorageValue), ref minStorageValue, value); }
		}

		[Persistent("MaxValue"), NonCloneable, Browsable(false)]
		public string MaxStorageValue
		{
			get { return maxStorageValue; }
			set { SetPropertyValue(nameof(MaxStorageValue), ref maxStorageValue, value); }
		}

		public TestStatus? Status
		{
			get { return status; }
			set { SetPropertyValue(nameof(Status), ref status, value); }
		}

        [NonPersistent, NonCloneable]
		public object Value
		{
			get { return _value; }
			set
			{
				object oldValue = _value;
				// Same pattern as MinValue: convert, fall back to the raw value, write
				// StorageValue, then raise the change that leads to Recalculate.
				try
				{
					_value = value != null ? Convert.ChangeType(value, Masks["Value"].Type) : null;
				}
				catch
				{
					_value = value;
				}
				StorageValue = MaskProviderHelper.ValueToStorage(Masks["Value"], Value);
				OnChanged(nameof(Value), oldValue, _value);
			}
		}

		[Persistent("Value"), NonCloneable, Browsable(false)]
		public string StorageValue
		{
			get { return storageValue; }
			set { SetPropertyValue(nameof(StorageValue), ref storageValue, value); }
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();
			// Fields are set directly rather than through the setters, so loading neither rewrites
			// the storage strings nor raises change events.
			_value = MaskProviderHelper.ValueFromStorage(Masks["Value"], StorageValue);
			minValue = MaskProviderHelper.ValueFromStorage(Masks["MinValue"], MinStorageValue);
			maxValue = MaskProviderHelper.ValueFromStorage(Masks["MaxValue"], MaxStorageValue);

			// The value is published in the item test's results under the type's identifier; auto
			// pivoting is switched off for the write and its earlier setting is put back in the
			// finally block even if the write throws.
			if (ItemTest != null && MeasurementType != null && !string.IsNullOrEmpty(MeasurementType.Identifier))
			{
				var autoPivotAllowed = ItemTest.AutoPivotAllowed(false);
				try
				{
					ItemTest.Results.SetMemberValue(MeasurementType.Identifier, Value);
				}
				finally
				{
					ItemTest.AutoPivotAllowed(autoPivotAllowed);
				}
			}
		}

		[ImmediatePostData]
		public bool HasMeasurementCycles
		{
			get { return hasMeasurementCycles; }
			set { SetPropertyValue(nameof(HasMeasurementCycles), ref hasMeasurementCycles, value); }
		}

		[Size(24)]
		public string Cycle
		{
			get { return cycle; }
			set { SetPropertyValue(nameof(Cycle), ref cycle, value); }
		}

		public int SequenceNumber
		{
			get { return sequenceNumber; }
			set { SetPropertyValue(nameof(SequenceNumber), ref sequenceNumber, value); }
		}

		public void SetNextSequenceNumber()
		{
		}

		[Browsable(false), NonPersistent]
		[RuleFromBoolProperty("ValueNotOfCorrectType", DefaultContexts.Save, "Value is not of correct type.", UsedProperties = "Value")]
		public bool ValidateValue
		{
			get
			{
				// An empty stored value counts as valid.
				if (string.IsNullOrEmpty(StorageValue))
					return true;

				MaskInfo mi = Masks["Value"];
				System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(mi.Type);
				// Parses the stored string with the type's converter in invariant culture; for an
				// Int32 mask, "abc" throws and the save rule fails, while "42" passes.
				try
				{
					tc.ConvertFromInvariantString(StorageValue);
				}
				catch
				{
					return false;
				}
				return true;
			}
		}

        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [VisibleInLookupListView(false)]
        [ModelDefault("AllowEdit", "false")]
        public Employee CreatedBy
        {
            get { return createdBy; }
            set { SetPropertyValue(nameof(CreatedBy), ref createdBy, value); }
        }

        [ModelDefault("AllowEdit", "false")]
        [ModelDefault("DisplayFormat", "g")]
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [VisibleInLookupListView(false)]
        public DateTime CreatedOn
        {
            get { return createdOn; }
            set { SetPropertyValue(nameof(CreatedOn), ref createdOn, value); }
        }

        [ModelDefault("AllowEdit", "false")]
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [VisibleInLookupListView(false)]
        public Employee ChangedBy
        {
            get { return changedBy; }
            set { SetPropertyValue(nameof(ChangedBy), ref changedBy, value); }
        }

        [ModelDefault("AllowEdit", "false")]
        [ModelDefault("DisplayFormat", "g")]
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [VisibleInLookupListView(false)]
        public DateTime ChangedOn
        {
            get { return changedOn; }
            set { SetPropertyValue(nameof(ChangedOn), ref changedOn, value); }
        }

        /// <summary>
        /// Stamps the current local time on Date.
        /// </summary>
        [Action(ToolTip = "Set Date:Time of Measurement")]
		public void SetDateTime()
		{
			Date = DateTime.Now;
		}

		protected override void OnChanged(string propertyName, object oldValue, object newValue)
		{
			base.OnChanged(propertyName, oldValue, newValue);

			// Changes made while the object is loading, saving or being deleted are passed to the
			// base class only, with no recalculation or status update.
			if (!IsLoading && !IsSaving && !IsDeleted)
			{
				switch (propertyName)
				{
					case nameof(Test):
						SetNextSequenceNumber();
						break;
					case nameof(MinValue):
					case nameof(MaxValue):
					case nameof(Value):
						Recalculate();
						break;
					case nameof(MeasurementType):
						// A type with a default status sets it first; SetTolerance below may then
						// replace it through CheckTolerance.
						if (MeasurementType?.DefaultStatus != null)
							Status = MeasurementType.DefaultStatus;
                        if (MeasurementType != null)
                            Measured = MeasurementType.Measured;
                        // The mask cache is dropped first, so the limits are reset with the new type.
						OnMaskChanged();
                        SetTolerance();
						break;
				}
			}
		}

		public void Recalculate()
		{
			// Does nothing when there is no test or item test.
			ItemTest?.EvaluateResults();
		}

		public void CheckTolerance()
		{
			if (ItemTest != null)
			{
				// With no value there is nothing to judge, so the status falls back to the type
				// default, or Pending.
				if (Value == null)
					Status = MeasurementType?.DefaultStatus ?? TestStatus.Pending;
				else if (MinValue == null && MaxValue == null)
					Status = TestStatus.Passed;
				else if (MinValue == null)
					Status = (dynamic)Value <= (dynamic)MaxValue ? TestStatus.Passed : TestStatus.Failed;
				else if (MaxValue == null)
					Status = (dynamic)Value >= (dynamic)MinValue ? TestStatus.Passed : TestStatus.Failed;
				else if (Value is string)
				{
					// Strings are compared with string.CompareTo, so with limits "A" and "C" the
					// value "B" passes and "D" fails.
					string val = (string)Value;
					Status = val.CompareTo(MinValue) < 0 || val.CompareTo(MaxValue) > 0 ? TestStatus.Failed : TestStatus.Passed;
				}
				else
					Status = (dynamic)MinValue <= (dynamic)Value && (dynamic)MaxValue >= (dynamic)Value ? TestStatus.Passed : TestStatus.Failed;

				// Once this measurement's status is set, the item test's status is worked out
				// again from its measurements.
				ItemTest.SetStatusFromMeasurements();
			}
			else
				Status = MeasurementType?.DefaultStatus ?? TestStatus.Pending;
		}

		/// <summary>
		/// Limits come from the standard's tolerance for this type and item when found, otherwise
		/// from the template measurement, otherwise both stay null, which makes any present value
		/// pass.
		/// </summary>
		public void SetTolerance()
		{
			object min = null;
			object max = null;

			if (ItemTest != null && ItemTest.Standard != null )
			{
                if (MeasurementType != null)
                {
                    Tolerance tol = ItemTest.Standard.FindTolerance(MeasurementType, ItemTest.Item);
                    if (tol != null)
                    {
                        min = tol.MinValue;
                        max = tol.MaxValue;
                    }
                    else if( MeasurementTemplate != null)
                    {
						min = MeasurementTemplate.MinValue;
						max = MeasurementTemplate.MaxValue;
                    }
                }
			}

			// Each assignment goes through the typed setter, so both limits are converted, stored
			// and raise a change that re-evaluates results before CheckTolerance sets the status.
			MinValue = min;
			MaxValue = max;
			CheckTolerance();
		}

		public event EventHandler MaskChanged;

		[Browsable(false)]
		public Dictionary<string, MaskInfo> Masks => masks ?? (masks = new Dictionary<string, MaskInfo>
		{
			{ "Value", new MaskInfo(MeasurementType?.Mask, MeasurementType?.DataType?.SystemType, MeasurementType?.Lookups.Select(l => l.Value).ToList(), !string.IsNullOrEmpty(MeasurementType?.Expression)) },
			{ "MinValue", new MaskInfo(MeasurementType?.Mask, MeasurementType?.DataType?.SystemType, MeasurementType?.Lookups.Select(l => l.Value).ToList(), false) },
			{ "MaxValue", new MaskInfo(MeasurementType?.Mask, MeasurementType?.DataType?.SystemType, MeasurementType?.Lookups.Select(l => l.Value).ToList(), false) }
		});

		/// <summary>
		/// Clearing the cache makes the next read of Masks rebuild it from the current
		/// MeasurementType; listeners of MaskChanged are then notified.
		/// </summary>
		protected virtual void OnMaskChanged()
		{
			masks = null;
			MaskChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Session constructor used by XPO to create and load persistent objects.
		/// </summary>
		public Measurement(Session session) : base(session)
		{
		}
	}
}

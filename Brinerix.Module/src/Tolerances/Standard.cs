/*
 * Defines standards that group tolerances. Each tolerance gives min and max limits for a
 * measurement type and can be narrowed to one item. Standard holds its company directly, and
 * Tolerance reads the company through its Standard. Tolerance keeps its limits twice: typed
 * MinValue and MaxValue in memory, and persisted string columns. Setting a typed value rewrites
 * its string, and OnLoaded rebuilds the typed values from the strings. The value type and mask
 * come from MeasurementType, and changing it discards the cached Masks and raises MaskChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp;

namespace Brinerix.Module.Tolerances
{
    /// <summary>
    /// A company-owned set of tolerances, edited inline in its list view and shown by its Name.
    /// </summary>
    [NavigationItem("Brinerix")]
    [ModelDefault("DefaultListViewAllowEdit", "true")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, false, NewItemRowPosition.None)]
    public class Standard : XPObject, IFilteredByCompany
    {
        private Company company;
        public override string ToString()
        {
            return Name;
        }

        private string name;
        private string commonName;

        /// <summary>
        /// Hidden in both views but required on save, so it must be assigned without the UI.
        /// </summary>
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        [RuleRequiredField("RuleRequiredField for Standard.Company", DefaultContexts.Save)]
        public Company Company
        {
            get
            {
                return company;
            }
            set
            {
                SetPropertyValue("Company", ref company, value);
            }
        }

        [RuleRequiredField("RuleRequiredField for Standard.Name", DefaultContexts.Save)]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                SetPropertyValue("Name", ref name, value);
            }
        }

        [RuleRequiredField("RuleRequiredField for Tolerance.CommonName", DefaultContexts.Save)]
        public string CommonName
        {
            get
            {
                return this.commonName;
            }
            set
            {
                this.SetPropertyValue("CommonName", ref commonName, value);
            }
        }

        /// <summary>
        /// Aggregated means tolerances are owned by the standard and deleted with it; the other end
        /// of the association is Tolerance.Standard.
        /// </summary>
        [Association, Aggregated]
        public XPCollection<Tolerance> Tolerances
        {
            get
            {
                return GetCollection<Tolerance>("Tolerances");
            }
        }

        public Standard(Session session) : base(session) { }

        /// <summary>
        /// Prefers a tolerance for this exact item and measurement type, then falls back to one
        /// with no item as the generic rule for that type. Returns null if neither exists, and the
        /// first match in collection order wins.
        /// </summary>
        public Tolerance FindTolerance(Brinerix.Module.Measurements.MeasurementType measurementType, Brinerix.Module.Items.Item item)
        {
            // When item is null, this first search already finds the generic tolerance.
            Tolerance match = this.Tolerances.FirstOrDefault(t => t.Item == item && t.MeasurementType == measurementType);
            if (match != null) return match;

            return this.Tolerances.FirstOrDefault(t => t.Item == null && t.MeasurementType == measurementType);
        }
    }

    /// <summary>
    /// One min/max limit pair for a measurement type within a standard, optionally specific to one
    /// item.
    /// </summary>
    [ModelDefault("DefaultListViewAllowEdit", "true")]
    [NavigationItem("Brinerix")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
    public class Tolerance : XPObject, IMasksProvider, IFilteredByCompany, IHasDescription
    {
        private Standard standard;
        private Brinerix.Module.Measurements.MeasurementType measurementType;
        private Brinerix.Module.Items.Item item;
        private object minValue;
        private object maxValue;
        private string description;

        [Association]
        public Standard Standard
        {
            get
            {
                return standard;
            }
            set
            {
                SetPropertyValue("Standard", ref standard, value);
            }
        }

        /// <summary>
        /// The alias lets database criteria such as "Company.Oid = ?" reach Standard.Company; in
        /// memory the value is null while there is no standard.
        /// </summary>
        [PersistentAlias("Standard.Company")]
        public Company Company
        {
            get
            {
                return this.Standard?.Company;
            }
        }

        /// <summary>
        /// Posts edits at once, so OnChanged resets Masks while the view is still open.
        /// </summary>
        [ImmediatePostData]
        public Brinerix.Module.Measurements.MeasurementType MeasurementType
        {
            get
            {
                return measurementType;
            }
            set
            {
                SetPropertyValue("MeasurementType", ref measurementType, value);
            }
        }

        [Association]
        [ImmediatePostData]
        public Brinerix.Module.Items.Item Item
        {
            get
            {
                return item;
            }
            set
            {
                SetPropertyValue("Item", ref item, value);
            }
        }

        /// <summary>
        /// Not persisted; its persisted counterpart is MinStorageValue.
        /// </summary>
        [NonCloneable]
        [NonPersistent]
        public object MinValue
        {
            get
            {
                return this.minValue;
            }
            set
            {
                var oldValue = this.minValue;
                try
                {
                    // Coerces the input to the mask type, so the int 5 becomes 5m under the
                    // default decimal type. If conversion fails, including when the type is null,
                    // the raw value is kept.
                    this.minValue = value != null ? Convert.ChangeType(value, this.GetMaskInfo().Type) : null;
                }
                catch
                {
                    this.minValue = value;
                }
                // Writing through the persisted property is what saves the limit. A null type or a
                // failed conversion stores null.
                this.MinStorageValue = MaskProviderHelper.ValueToStorage(this.GetMaskInfo(), this.MinValue);
                this.OnChanged("MinValue", oldValue, value);
            }
        }
        [NonCloneable]
        [NonPersistent]
        public object MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                var oldValue = this.maxValue;
                try
                {
                    this.maxValue = value != null ? Convert.ChangeType(value, this.GetMaskInfo().Type) : null;
                }
                catch
                {
                    this.maxValue = value;
                }
                this.MaxStorageValue = MaskProviderHelper.ValueToStorage(this.GetMaskInfo(), this.MaxValue);
                this.OnChanged("MaxValue", oldValue, this.maxValue);
            }
        }

        [Size(255)]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                SetPropertyValue("Description", ref description, value);
            }
        }

        private string minStorageValue;
        /// <summary>
        /// Persists MinValue as text in the column named MinValue and is hidden from the UI.
        /// </summary>
        [NonCloneable]
        [Persistent("MinValue"), Browsable(false)]
        public string MinStorageValue
        {
            get
            {
                return this.minStorageValue;
            }
            set
            {
                this.SetPropertyValue("MinStorageValue", ref this.minStorageValue, value);
            }
        }

        private string maxStorageValue;
        [NonCloneable]
        [Persistent("MaxValue"), Browsable(false)]
        public string MaxStorageValue
        {
            get
            {
                return this.maxStorageValue;
            }
            set
            {
                this.SetPropertyValue("MaxStorageValue", ref this.maxStorageValue, value);
            }
        }

        /// <summary>
        /// Rebuilds the typed limits from their strings using the loaded MeasurementType. The
        /// fields are set directly, so no change events or storage rewrites happen during load.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            this.minValue = Brinerix.MaskProviderHelper.ValueFromStorage(this.GetMaskInfo(), this.MinStorageValue);
            this.maxValue = Brinerix.MaskProviderHelper.ValueFromStorage(this.GetMaskInfo(), this.MaxStorageValue);
        }

        /// <summary>
        /// Without a measurement type, limits are plain decimals with no mask. A new MaskInfo is
        /// built on each call.
        /// </summary>
        private Brinerix.Module.MaskInfo GetMaskInfo()
        {
            if (this.MeasurementType != null)
            {
                // If the measurement type has no data type, Type is null and the helpers return
                // null for every value.
                return new Brinerix.Module.MaskInfo(this.MeasurementType.Mask, this.MeasurementType.DataType?.SystemType, this.MeasurementType.Lookups.Select(l => l.Value).ToList(), false);
            }
            return new Brinerix.Module.MaskInfo(null, typeof(decimal), null, false);
        }

        public event EventHandler MaskChanged;
        Dictionary<string, Brinerix.Module.MaskInfo> masks;
        /// <summary>
        /// Per-property masks for MinValue and MaxValue, built on first read and cached until
        /// OnMaskChanged clears them.
        /// </summary>
        [Browsable(false)]
        public Dictionary<string, Brinerix.Module.MaskInfo> Masks
        {
            get
            {
                if (this.masks == null)
                {
                    this.masks = new Dictionary<string, Module.MaskInfo>
                    {
                        { "MinValue", this.GetMaskInfo() },
                        { "MaxValue", this.GetMaskInfo() }
                    };
                }
                return this.masks;
            }
        }

        /// <summary>
        /// Clearing the cache makes the next read of Masks rebuild from the current MeasurementType
        /// before subscribers are notified.
        /// </summary>
        protected virtual void OnMaskChanged()
        {
            this.masks = null;
            if (this.MaskChanged != null)
                this.MaskChanged(this, EventArgs.Empty);
        }
        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            // Only edits to a live object reset masks; changes during load or save, or after
            // deletion, are ignored.
            if (!this.IsLoading && !this.IsSaving && !this.IsDeleted)
            {
                switch (propertyName)
                {
                    case "MeasurementType":
                        this.OnMaskChanged();
                        break;
                }
            }
        }

        public Tolerance(Session session) : base(session) { }
    }
}

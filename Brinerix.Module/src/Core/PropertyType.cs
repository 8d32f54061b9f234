/*
 * Serves as the abstract base for company-scoped property definitions, each with a data type, a
 * mask, an optional unit of measure, lookup values and a parent for building a tree. The typed
 * DefaultValue exists only in memory and is converted to and from the persisted string
 * StorageValue through MaskProviderHelper, using the current Mask and the data type's system type.
 * Changing DataType through the UI resets Mask to that type's default mask. Masks exposes one
 * MaskInfo, for DefaultValue, built from the mask, the system type and the lookup values.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using System.Collections.Generic;
using System.Linq;
using Brinerix.Module.Measurements;

namespace Brinerix.Module.Core
{
    /// <summary>
    /// Children are listed under the "Types" navigation item and shown by Name.
    /// </summary>
    [DefaultProperty("Name")]
    [NavigationItem("Types")]
    [ImageName("BO_List")]
    public abstract class PropertyType : XPObject, IFilteredByCompany, IHasDescription, ITreeNode, IMasksProvider
    {
        private Company company;

        [VisibleInListView(false)]
        [RuleRequiredField("RuleRequiredField for PropertyType.Company", DefaultContexts.Save)]
        public Company Company
        {
            get
            {
                return company;
            }
            set
            {
                SetPropertyValue(nameof(Company), ref company, value);
            }
        }

        private int? orderNumber;
        public int? OrderNumber
        {
            get
            {
                return orderNumber;
            }
            set
            {
                SetPropertyValue(nameof(OrderNumber), ref orderNumber, value);
            }
        }
        private string name;
        [Size(100), RuleRequiredField("RuleRequiredField for PropertyType.Name", DefaultContexts.Save)]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                SetPropertyValue(nameof(Name), ref name, value);
            }
        }
        private string commonName;
        [RuleRequiredField("RuleRequiredField for PropertyType.CommonName", DefaultContexts.Save)]
        public string CommonName
        {
            get
            {
                return commonName;
            }
            set
            {
                SetPropertyValue(nameof(CommonName), ref commonName, value);
            }
        }
        private DataType dataType;
        [RuleRequiredField("RuleRequiredField for PropertyType.DataType", DefaultContexts.Save)]
        public DataType DataType
        {
            get
            {
                return dataType;
            }
            set
            {
                SetPropertyValue(nameof(DataType), ref dataType, value);
            }
        }
        private string mask;
        /// <summary>
        /// The tooltip points users to a regular-expression reference because Mask holds the
        /// pattern applied to values.
        /// </summary>
        [ToolTip("http://www.rexegg.com/regex-quickstart.html")]
        public string Mask
        {
            get
            {
                return mask;
            }
            set
            {
                SetPropertyValue(nameof(Mask), ref mask, value);
            }
        }
        private UnitOfMeasure unitOfMeasure;
        public UnitOfMeasure UnitOfMeasure
        {
            get
            {
                return unitOfMeasure;
            }
            set
            {
                SetPropertyValue(nameof(UnitOfMeasure), ref unitOfMeasure, value);
            }
        }
        /// <summary>
        /// Holds the typed form of StorageValue; it is filled in OnLoaded and written back to
        /// StorageValue each time it is set.
        /// </summary>
        private object defaultValue;
        [NonPersistent]
        public object DefaultValue
        {
            get { return defaultValue; }
            // Sets the field first because the conversion below reads DefaultValue, not the value
            // argument.
            set
            {
                object oldValue = defaultValue;
                defaultValue = value;
                // Uses DataType.SystemType, which is null when the data type has no .NET type;
                // when there is no DataType the value is treated as object.
                StorageValue = MaskProviderHelper.ValueToStorage(new MaskInfo(Mask, DataType != null ? DataType.SystemType : typeof(object), null, false), DefaultValue);
                OnChanged(nameof(DefaultValue), oldValue, value);
            }
        }
        private string description;
        [Size(2000)]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                SetPropertyValue(nameof(Description), ref description, value);
            }
        }
        /// <summary>
        /// Saved in the "DefaultValue" column as text. NonCloneable keeps cloning from copying it.
        /// </summary>
        private string storageValue;
        [Persistent("DefaultValue"), NonCloneable]
        [Browsable(false)]
        public string StorageValue
        {
            get
            {
                return storageValue;
            }
            set
            {
                SetPropertyValue(nameof(StorageValue), ref storageValue, value);
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Writes the backing field directly so that loading does not run the setter, which
            // would write StorageValue again and raise a change.
            defaultValue = MaskProviderHelper.ValueFromStorage(new MaskInfo(Mask, DataType != null ? DataType.SystemType : typeof(object), null, false), StorageValue);
        }

        public override string ToString()
        {
            return Name;
        }

        #region IMasksProvider implementation
        /// <summary>
        /// Drops the cached Masks so the next read rebuilds it from the current Mask, DataType and
        /// Lookups.
        /// </summary>
        protected virtual void OnMaskChanged()
        {
            masks = null;
            if (MaskChanged != null)
            {
                MaskChanged(this, EventArgs.Empty);
            }
        }
        public virtual event EventHandler MaskChanged;
        private Dictionary<string, MaskInfo> masks;
        [Browsable(false)]
        public virtual Dictionary<string, MaskInfo> Masks
        {
            // Built on first read and cached afterwards, so later changes to Mask or Lookups show
            // up only after OnMaskChanged has cleared the cache.
            get
            {
                if (masks == null)
                {
                    masks = new Dictionary<string, MaskInfo>
                    {
                        { nameof(DefaultValue), new MaskInfo(Mask, DataType?.SystemType, Lookups.Select(l => l.Value).ToList(), false) }
                    };
                }
                return masks;
            }
        }
        #endregion

        public Type ThisType
        {
            get { return GetType(); }
        }

        /// <summary>
        /// Aggregated makes the lookups part of this property type in XPO, so they are deleted
        /// along with it.
        /// </summary>
        [Association, Aggregated]
        public XPCollection<PropertyTypeLookup> Lookups
        {
            get { return GetCollection<PropertyTypeLookup>(nameof(Lookups)); }
        }

        private PropertyType _parent;
        /// <summary>
        /// Parent and Children are the two ends of the same self-association.
        /// </summary>
        [Association(typeof(PropertyType))]
        public PropertyType Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                SetPropertyValue(nameof(Parent), ref _parent, value);
            }
        }

        [RuleFromBoolProperty("PropertyType.IsValidParent", DefaultContexts.Save, "Cannot select yourself as parent.")]
        [NonPersistent]
        [MemberDesignTimeVisibility(false)]
        public bool IsValidParent
        {
            // Walks up the parent chain. It fails if the chain reaches this object again, or
            // reaches a node that is its own parent. Example: if A's parent is B and B's parent is
            // A, then from A we get p = B, which passes, and next p = A, which equals this, so the
            // result is false.
            get
            {
                for (PropertyType p = this.Parent; p != null; p = p.Parent)
                {
                    if (p == this || p == p.Parent) return false;
                }
                return true;
            }
        }

        [Association(typeof(PropertyType))]
        public XPCollection<PropertyType> Children
        {
            get
            {
                return GetCollection<PropertyType>(nameof(Children));
            }
        }

        #region DevExpress.Persistent.Base.General.ITreeNode implementation
        /// <summary>
        /// Explicit ITreeNode members expose Parent, Children and Name to tree-based UI.
        /// </summary>
        DevExpress.Persistent.Base.General.ITreeNode ITreeNode.Parent
        {
            get { return Parent; }
        }
        System.ComponentModel.IBindingList ITreeNode.Children
        {
            get { return Children; }
        }
        string ITreeNode.Name
        {
            get { return Name; }
        }
        #endregion

        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            // Skipped while the object is loading, saving or deleted, so stored masks are not
            // overwritten by the reset below.
            if (!IsLoading && !IsSaving && !IsDeleted)
            {
                switch (propertyName)
                {
                    case nameof(DataType):
                        // A new DataType replaces any custom mask with that type's DefaultMask, or
                        // with null when DataType is cleared.
                        Mask = DataType?.DefaultMask;
                        break;
                }
            }
        }

        public PropertyType(Session session, XPClassInfo classInfo) : base(session, classInfo) { }
        public PropertyType() : base() { }
        public PropertyType(Session session) : base(session) { }
    }
}

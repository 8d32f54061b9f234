/*
 * Holds one property value for an item. The value lives in memory as an object and is persisted as
 * a string in the "Value" column. Conversion in both directions goes through MaskProviderHelper
 * with a MaskInfo that is built from the property type's mask, data type and lookup values.
 * Choosing a different Property discards the cached mask and loads that type's default value.
 * Loading from the database rebuilds the object value from the stored string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Security;
using Brinerix.Module.Core;

namespace Brinerix.Module.Items
{
    /// <summary>
    /// Deletion is refused while any ItemOnTestProperty still references this row through its
    /// Property.
    /// </summary>
    [ImageName("BO_List"), VisibleInReports, NavigationItem("Brinerix"), VisibleInDashboards]    
    [RuleIsReferenced(
       "ItemProperty.Delete_LinkedItemTestProperties",
       DefaultContexts.Delete,
       typeof(ItemOnTestProperty),
       "Property",
       MessageTemplateMustBeReferenced ="This Item Property is linked to Item Test Properties.",
       InvertResult=true)]
    [DefaultListViewOptions(
        MasterDetailMode.ListViewOnly,
        true,
        NewItemRowPosition.Bottom)]
    public class ItemProperty : XPObject, IMasksProvider, IFilteredByCompany, IHasDescription
    {
        private Item item;
        private ItemPropertyType property;
        private object _value;
        private string storageValue;

        /// <summary>
        /// Produces "code.property", and a missing side becomes empty text. For example, an item
        /// "X1" with no property gives "X1.".
        /// </summary>
        public override string ToString()
        {
            return Item?.ToString() + "." + Property?.ToString();
        }
        [Association]
        [RuleRequiredField("RuleRequiredField for ItemProperty.Item", DefaultContexts.Save)]
        public Item Item
        {
            get { return item; }
            set { SetPropertyValue<Item>(nameof(Item), ref item, value); }
        }
        [PersistentAlias("Item.Company")]
        public Company Company
        {
            get { return this.Item?.Company; }
        }
        [Association]
        [RuleRequiredField("RuleRequiredField for ItemProperty.Property", DefaultContexts.Save)]
        [ImmediatePostData]
        public ItemPropertyType Property
        {
            get { return property; }
            set { SetPropertyValue<ItemPropertyType>(nameof(Property), ref property, value); }
        }
        /// <summary>
        /// Not persisted, and null while no Property is chosen.
        /// </summary>
        public int? OrderNumber
        {
            get { return Property?.OrderNumber; }
        }
        [NonPersistent]
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // _value is assigned before conversion because the next line reads it back through
                // Value. OnChanged is raised by hand since no SetPropertyValue call covers this
                // non-persistent field.
                var oldValue = _value;
                _value = value;
                StorageValue = MaskProviderHelper.ValueToStorage(Masks["Value"], Value);
                OnChanged(nameof(Value), oldValue, value);
            }
        }
        /// <summary>
        /// This string is what is actually written, under the column name "Value". Writing it
        /// through SetPropertyValue marks the object as modified.
        /// </summary>
        [NonCloneable]
        [Persistent("Value")]
        [Browsable(false)]
        public string StorageValue
        {
            get
            {
                return storageValue;
            }

            set
            {
                SetPropertyValue<string>("StorageValue", ref storageValue, value);
            }
        }
        protected override void OnLoaded()
        {
            base.OnLoaded();
            // The mask is built here from the Property that was just loaded, so the typed value
            // matches that property's data type.
            _value = MaskProviderHelper.ValueFromStorage(Masks["Value"], StorageValue);
        }
        public ItemProperty() { }
        public ItemProperty(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
        #region masks
        public event EventHandler MaskChanged;


        /// <summary>
        /// This is a lazy cache. It captures Property as it is on first access and stays stale
        /// until OnMaskChanged clears it. With no Property, the null-conditional chain leaves the
        /// mask, type and lookup list null.
        /// </summary>
        Dictionary<string, MaskInfo> masks;
        [Browsable(false)]
        public Dictionary<string, MaskInfo> Masks {
            get
            {
                if (masks == null)
                    masks = new Dictionary<string, MaskInfo>()
                    {
                        {
                            "Value",
                            new MaskInfo(Property?.Mask, Property?.DataType?.SystemType,Property?.Lookups.Select(l=>l.Value).ToList(), false)
                        }
                    };
                return masks;
            }
        }

        /// <summary>
        /// Clearing the cache makes the next Masks access rebuild it from the current Property.
        /// Subscribers are told so they can reapply input masks.
        /// </summary>
        protected virtual void OnMaskChanged()
        {
            masks = null;
            if (MaskChanged != null)
                MaskChanged(this, EventArgs.Empty);
        }
        #endregion
        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            if(!IsLoading && !IsSaving && !IsDeleted)
            {
                switch (propertyName)
                {
                    case "Property":
                        // The mask is reset before the default is assigned, so the default is
                        // converted with the new property's mask. If the order were swapped, the
                        // old mask would be used and a stale StorageValue would be written.
                        OnMaskChanged();
                        Value = Property?.DefaultValue; 
                        break;
                }
            }
        }
        /// <summary>
        /// This value is read from the property type each time and is never stored on the row.
        /// </summary>
        [Browsable(false)]
        public string Description { get { return Property?.Description; } }
    }
}

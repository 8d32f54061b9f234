/*
 * Stores one allowed value for a PropertyType, together with an English variant (ValueEng), each
 * up to 100 characters. The Value strings are collected into the lookup list of the owning type's
 * MaskInfo.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Model;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;

namespace Brinerix.Module.Core
{
    /// <summary>
    /// Shows only a list view, with new rows added at the bottom, so lookups are edited inline.
    /// </summary>
    [DefaultListViewOptions(DevExpress.ExpressApp.MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
    public class PropertyTypeLookup : XPObject
    {
        private PropertyType propertyType;

        /// <summary>
        /// This is the child end of PropertyType.Lookups, which is aggregated, so the lookup is
        /// removed when its owner is deleted.
        /// </summary>
        [Association]
        public PropertyType PropertyType
        {
            get
            {
                return propertyType;
            }
            set
            {
                SetPropertyValue(nameof(PropertyType), ref propertyType, value);
            }
        }
        private string _value;
        [Size(100)]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                SetPropertyValue(nameof(Value), ref _value, value);
            }
        }
        private string _valueEng;
        [Size(100)]
        public string ValueEng
        {
            get
            {
                return _valueEng;
            }
            set
            {
                SetPropertyValue(nameof(ValueEng), ref _valueEng, value);
            }
        }

        public PropertyTypeLookup() : base() { }

        public PropertyTypeLookup(Session session) : base(session) { }

    }

}

/*
 * Stores HierarchyNumber properties in XPO as their dotted string text and rebuilds them on load
 * through the implicit string conversion, which parses that text.
 */
using System;
using DevExpress.Xpo.Metadata;

namespace Brinerix.HierarchyNumbers {
    // xpo class value converter
    public class HierarchyNumberValueConverter : ValueConverter {
        public override Type StorageType {
            get { return typeof(string); }
        }

        public override object ConvertFromStorageType(object value) {
            // A null stored value still runs the conversion and gives an instance with empty
            // Numbers, not null.
            return (HierarchyNumber)(value != null ? value.ToString() : null);
        }

        public override object ConvertToStorageType(object value) {
            // A null property value is stored as null.
            return ((HierarchyNumber)value)?.ToString();
        }
    }
}

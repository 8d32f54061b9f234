// Stand-in for DevExpress XAF (DevExpress.ExpressApp application model attributes): not served by any registry here.
using System;
using DevExpress.ExpressApp;

namespace DevExpress.ExpressApp.Model {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class ModelDefaultAttribute : Attribute {
        public ModelDefaultAttribute(string propertyName, string propertyValue) { PropertyName = propertyName; PropertyValue = propertyValue; }
        public string PropertyName { get; }
        public string PropertyValue { get; }
    }

    [AttributeUsage(AttributeTargets.Interface)]
    public class KeyPropertyAttribute : Attribute {
        public KeyPropertyAttribute(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; }
    }
}

namespace DevExpress.ExpressApp.DC {
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DomainLogicAttribute : Attribute {
        public DomainLogicAttribute(Type interfaceType) { InterfaceType = interfaceType; }
        public Type InterfaceType { get; }
    }
}

namespace DevExpress.Persistent.Base {
    public enum NewItemRowPosition { None, Top, Bottom }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public class DefaultListViewOptionsAttribute : Attribute {
        /// <summary>
        /// This stub declares only the three-argument constructor, while the XAF attribute also
        /// offers shorter overloads, such as one taking just the master-detail mode.
        /// </summary>
        public DefaultListViewOptionsAttribute(MasterDetailMode masterDetailMode, bool allowEdit, NewItemRowPosition newItemRowPosition) {
            MasterDetailMode = masterDetailMode; AllowEdit = allowEdit; NewItemRowPosition = newItemRowPosition;
        }
        public MasterDetailMode MasterDetailMode { get; }
        public bool AllowEdit { get; }
        public NewItemRowPosition NewItemRowPosition { get; }
    }
}

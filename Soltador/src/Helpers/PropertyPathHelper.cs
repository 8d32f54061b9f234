/*
 * Resolves a dotted property path against a type by reflection into a chain of PropertyInfo, then
 * reads or writes the value at the chain's end for a given object. It also reports the last
 * property's name and type and the type that owns it. Setting PropertyPath rebuilds the chain, so
 * Type has to be set before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;

namespace Soltador.Helpers {
    public class PropertyPathHelper {
        /// <summary>
        /// Type is assigned first because the PropertyPath setter runs Prepare, which starts the
        /// lookup from Type.
        /// </summary>
        public PropertyPathHelper(Type type, string propertyPath) {
            this.Type = type;
            this.PropertyPath = propertyPath;
        }

        string propertyPath;
        public string PropertyPath {
            get {
                return propertyPath;
            }
            set {
                propertyPath = value;
                Prepare();
            }
        }
        /// <summary>
        /// Changing Type alone does not rebuild the chain; assign PropertyPath again afterwards.
        /// </summary>
        public Type Type { get; set; }

        public Type LastPropertyType {
            get {
                CheckInitialized();
                return MembersInfo.Count > 0 ? MembersInfo[MembersInfo.Count - 1].PropertyType : null;
            }
        }
        /// <summary>
        /// For path "Customer.Address" on Order this is the type of Customer; for a one-segment
        /// path it is Type itself.
        /// </summary>
        public Type LastObjectType {
            get {
                CheckInitialized();
                return MembersInfo.Count > 0 ?
                       MembersInfo.Count > 1 ? MembersInfo[MembersInfo.Count - 2].PropertyType : Type :
                       null;
            }
        }
        public string LastPropertyName {
            get {
                CheckInitialized();
                return MembersInfo.Count > 0 ? MembersInfo[MembersInfo.Count - 1].Name : null;
            }
        }
        List<PropertyInfo> MembersInfo { get; set; }

        void Prepare() {
            if(string.IsNullOrEmpty(PropertyPath)) {
                throw new ArgumentException($"{nameof(PropertyPath)} must not be null or empty.");
            }
            Type tp = Type;
            // Example: "Customer.Address" is split into two segments; Customer is looked up on
            // Type, then Address on Customer's property type.
            string[] properties = PropertyPath.Split('.');
            MembersInfo = new List<PropertyInfo>();
            foreach(string property in properties) {
                if(tp == null) {
                    throw new Exception(string.Format("Class info for property before {0} is null", property));
                }
                // Both public and non-public instance properties are matched, so private
                // properties can form part of the path.
                PropertyInfo mi = tp.GetProperty(property, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                MembersInfo.Add(mi);
                tp = mi.PropertyType;
            }
        }
        /// <summary>
        /// Throws unless Prepare has built at least one link, which guards every accessor below.
        /// </summary>
        void CheckInitialized() {
            if(MembersInfo == null || MembersInfo.Count < 1) {
                throw new Exception("Unitialized PropertyPathHelper!");
            }
        }
        /// <summary>
        /// Walks the whole chain; a null at any step stops the walk and null is returned.
        /// </summary>
        public object GetValue(object o) {
            CheckInitialized();
            foreach(var mi in MembersInfo) {
                o = mi.GetValue(o, null);
                if(o == null) {
                    break;
                }
            }
            return o;
        }
        /// <summary>
        /// Walks every link but the last to reach the owning object, then sets the last property on
        /// it; for a one-segment path the loop runs zero times and the value is set on o itself.
        /// </summary>
        public void SetValue(object o, object value) {
            CheckInitialized();
            for(int i = 0; i < MembersInfo.Count - 1; i++) {
                o = MembersInfo[i].GetValue(o, null);
                if(o == null) {
                    break;
                }
            }
            // When an intermediate value is null the set is skipped without an error.
            if(o != null) {
                MembersInfo[MembersInfo.Count - 1].SetValue(o, value, null);
            }
        }

    }
}

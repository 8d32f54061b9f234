/*
 * Keeps a list of Info key paths that together pick out a group of objects. InitializeObject
 * writes every key value into an object, and IsMatchingObject checks that an object holds all of
 * them. ResetKeyValues reloads each key value by its ID from a given object space.
 */
namespace Soltador.Win.Editors {
    using System;
    using System.Collections.Generic;
    using DevExpress.ExpressApp;

    internal class KeyGrouping {
        public KeyGrouping() {
            PropertyPaths = new List<Info>();
        }
        public void AddKey(Type type, string key, string caption, object keyValue, object keyID) {
            PropertyPaths.Add(new Info(type, key, caption, keyValue, keyID));
        }
        private List<Info> PropertyPaths { get; set; }

        public void InitializeObject(object o) {
            foreach (Info info in PropertyPaths) {
                info.SetValue(o, info.KeyValue);
            }
        }
        /// <summary>
        /// Stops at the first key that differs, so with no keys added every object matches.
        /// </summary>
        public bool IsMatchingObject(object o) {
            foreach (Info info in PropertyPaths) {
                if (!Object.Equals(info.KeyValue, info.GetValue(o)))
                    return false;
            }

            return true;
        }


        public void ResetKeyValues(IObjectSpace objectSpace) {
            foreach (Info info in PropertyPaths) {
                // Replaces each stored key object with the one that object space returns for the
                // saved ID.
                info.KeyValue = objectSpace.GetObjectByKey(info.ObjectType, info.KeyID);
            }
        }
    }
}

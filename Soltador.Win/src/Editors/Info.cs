/*
 * Wraps a PropertyPathHelper built from a type and a property path, reading and writing values
 * through that path. It also carries a caption and a key value with its ID, and takes the path's
 * type details straight from the helper.
 */
namespace Soltador.Win.Editors {
    using System;
    using Soltador.Helpers;

    public class Info {
        public Info(Type type, string propertyPath, string caption, object keyValue, object keyID) {
            PropertyPath = new PropertyPathHelper(type, propertyPath);
            Caption = caption;
            KeyValue = keyValue;
            KeyID = keyID;
        }
        private PropertyPathHelper PropertyPath { get; set; }
        public object GetValue(object o) {
            return PropertyPath.GetValue(o);
        }
        public void SetValue(object o, object value) {
            PropertyPath.SetValue(o, value);
        }
        public string Caption { get; set; }
        public object KeyValue { get; set; }
        public object KeyID { get; set; }
        public Type ObjectType { get { return PropertyPath.Type; } }
        public Type LastPropertyType { get { return PropertyPath.LastPropertyType; } }
        public Type LastObjectType { get { return PropertyPath.LastObjectType; } }
        public string LastPropertyName { get { return PropertyPath.LastPropertyName; } }
    }
}

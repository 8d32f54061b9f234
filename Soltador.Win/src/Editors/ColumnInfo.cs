/*
 * Describes one pivot column tied to a master object's collection. Each column stands for the
 * collection item whose CollectionKey member equals KeyValue, so that value picks out one row in
 * the collection. GetItem finds that item, CreateItem makes a new one with the key already set,
 * and RemoveItem removes the item GetItem returns. A column built without a property node is
 * marked as an existence column.
 */
namespace Soltador.Win.Editors {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using DevExpress.ExpressApp;
    using DevExpress.ExpressApp.DC;
    using Soltador.Model;

    public struct ColumnInfo {
        public ColumnInfo(ISoltadorPivotCollectionPropertyNode propertyNode, ISoltadorPivotCollectionNode collectionNode, IMemberInfo collection, Info info, IMemberInfo collectionKey, Object keyValue, object keyID)
            : this() {
            PropertyNode = propertyNode;
            Collection = collection;
            Column = info;
            CollectionKey = collectionKey;
            KeyValue = keyValue;
            KeyID = keyID;
            CollectionNode = collectionNode;
            // For example, passing a null propertyNode sets IsExistanceColumn to true.
            IsExistanceColumn = propertyNode == null;
        }
        public Info Column { get; private set; }
        /// <summary>
        /// The current value of this item belongs to the parent(Master) and the value of this property uniquely identify its collection's items
        /// </summary>
        public object KeyValue { get; set; }
        public IMemberInfo Collection { get; private set; }
        public IMemberInfo CollectionKey { get; private set; }
        public object KeyID { get; private set; }
        public ISoltadorPivotCollectionNode CollectionNode { get; private set; }
        public bool IsExistanceColumn { get; private set; }
        public ISoltadorPivotCollectionPropertyNode PropertyNode { get; private set; }

        /// <summary>
        /// Scans in list order with Object.Equals and returns the first match, or null if no item's
        /// key equals KeyValue.
        /// </summary>
        public object GetItem(IList collectionObject) {
            object match = null;
            foreach (object collectionItem in collectionObject) {
                if (Object.Equals(CollectionKey.GetValue(collectionItem), KeyValue)) {
                    match = collectionItem;
                    break;
                }
            }
            return match;
        }
        /// <summary>
        /// No check is made for an item that already has this key, so calling this when GetItem
        /// would succeed adds a duplicate.
        /// </summary>
        public object CreateItem(IList collectionObject, Type rowType, IObjectSpace objectSpace) {            
            object newItem = objectSpace.CreateObject(rowType);
            CollectionKey.SetValue(newItem, KeyValue);
            collectionObject.Add(newItem);
            return newItem;
        }
        public void RemoveItem(IList collectionObject) {
            object match = GetItem(collectionObject);
            collectionObject.Remove(match);
        }
    }

}

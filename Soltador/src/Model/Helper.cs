/*
 * Resolves model data for a keys node by walking up to its enclosing collection node, taking the
 * list view two levels above that, finding the named collection member on the list view's class
 * and inspecting the collection's element type. These results feed the domain logic that fills
 * KeyType and the candidate lists in the model editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp;

namespace Soltador.Model {
    internal static class Helper {
        /// <summary>
        /// Names of the members found by GetPropertiesInfo, in the same name order; null passes
        /// through.
        /// </summary>
        public static IList<string> GetProperties(ISoltadorPivotCollectionKeysNode collectionNode) {
            IList<IMemberInfo> members = GetPropertiesInfo(collectionNode);
            if(members != null) {
                return members.Select(c => c.Name).ToList();
            }
            return null;
        }

        /// <summary>
        /// Resolves the key property's type through the enclosing collection; it returns null when
        /// there is no collection or no collection name, or KeyProperty names no member.
        /// </summary>
        public static ITypeInfo GetKeyType(ISoltadorPivotCollectionKeysNode collectionKeyNode) {
            IModelNode node = collectionKeyNode;
            // Climbs parents until the first collection node; no such ancestor gives null.
            while(node != null && !(node is ISoltadorPivotCollectionNode)) {
                node = node.Parent;
            }
            if(node == null)
                return null;

            ISoltadorPivotCollectionNode collectionNode = (ISoltadorPivotCollectionNode)node;
            // The cast requires the collection node to sit exactly two levels below an
            // IModelListView.
            IModelListView listView = (IModelListView)node.Parent.Parent;
            if(!String.IsNullOrEmpty(collectionNode.CollectionName)) {
                IModelMember modelMember = listView.ModelClass.FindMember(collectionNode.CollectionName);
                if(modelMember != null) {
                    return modelMember.MemberInfo.ListElementTypeInfo.FindMember(collectionKeyNode.KeyProperty)?.MemberTypeInfo;
                }
            }
            return null;
        }

        public static IList<IMemberInfo> GetPropertiesInfo(ISoltadorPivotCollectionKeysNode collectionKeyNode) {
            IModelNode node = collectionKeyNode;
            while(node != null && !(node is ISoltadorPivotCollectionNode)) {
                node = node.Parent;
            }
            if(node == null)
                return null;

            ISoltadorPivotCollectionNode collectionNode = (ISoltadorPivotCollectionNode)node;
            IModelListView listView = (IModelListView)node.Parent.Parent;
            if(!String.IsNullOrEmpty(collectionNode.CollectionName)) {
                IModelMember modelMember = listView.ModelClass.FindMember(collectionNode.CollectionName);
                if(modelMember != null) {
                    // Keeps public, non-list properties sorted by name; an element with Amount,
                    // Region and an Items collection yields Amount then Region.
                    return modelMember.MemberInfo.ListElementTypeInfo.Members
                        .Where(m => m.IsProperty && m.IsPublic && !m.IsList)
                        .OrderBy(m => m.Name).ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Null when keyProperty is not among members; otherwise the persistent scalar members of the
        /// key's type.
        /// </summary>
        public static IList<string> GetKeyValueSourceCandidates(string keyProperty, IList<IMemberInfo> members) {
            // Exact, case-sensitive name match; the first matching member is used.
            IMemberInfo propertyInfo = members.FirstOrDefault(mi => mi.Name == keyProperty);
            if(propertyInfo != null) {
                // Only persistent, non-list members of the key's type are offered, sorted by name.
                return propertyInfo.MemberTypeInfo.Members.Where(m => m.IsPersistent && !m.IsList).OrderBy(m => m.Name).Select(n => n.Name).ToList();
            }
            return null;
        }
    }
}

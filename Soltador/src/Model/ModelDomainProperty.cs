/*
 * Supplies defaults for property nodes: the property-name choices from the nearest keys ancestor,
 * Visible as true, and Caption taken from the business-object model class of the collection's
 * element type.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp;

namespace Soltador.Model
{
    [DomainLogic(typeof(ISoltadorPivotCollectionPropertyNode))]
    public static class ModelDomainProperty
    {
        public static IList<string> Get_Properties(ISoltadorPivotCollectionPropertyNode elementModel) {
            // Starts from the node itself and returns the first keys node found upward; with none,
            // null.
            for(IModelNode node = elementModel; node != null; node = node.Parent) {
                if(node is ISoltadorPivotCollectionKeysNode) {
                    return Helper.GetProperties((ISoltadorPivotCollectionKeysNode)node);
                }
            }
            return null;
        }
        public static bool Get_Visible(ISoltadorPivotCollectionPropertyNode elementModel) {
            return true;
        }
        public static string Get_Caption(ISoltadorPivotCollectionPropertyNode elementModel) {
            if(!String.IsNullOrEmpty(elementModel.PropertyName)) {
                // A property node sits in a properties list under either a collection node or a
                // key node; under a key node, two more levels (keys list, then collection node)
                // reach the collection.
                IModelNode node = elementModel.Parent.Parent;
                if(node is ISoltadorPivotCollectionKeyNode) {
                    node = node.Parent.Parent;
                }
                if(node is ISoltadorPivotCollectionNode) {
                    ISoltadorPivotCollectionNode collectionNode = (ISoltadorPivotCollectionNode)node;
                    IModelListView listView = (IModelListView)collectionNode.Parent.Parent;
                    IModelMember modelMember = listView.ModelClass.FindMember(collectionNode.CollectionName);
                    if(modelMember != null) {
                        // Looks up the element type's class in the BO model and finds the member
                        // by PropertyName, so the caption follows the model's caption for that
                        // member.
                        IModelMember elementMember = elementModel.Application.BOModel.GetClass(modelMember.MemberInfo.ListElementTypeInfo.Type).FindMember(elementModel.PropertyName);
                        if(elementMember != null) {
                            return elementMember.Caption;
                        }
                    }
                }
            }
            // Null when PropertyName is empty or the collection or member cannot be resolved.
            return null;
        }
    }
}

/*
 * Sets column widths when XAF generates list view columns. Each column's member is looked up on
 * the list view's class, then on base classes until one declares it. A nonzero
 * DefaultListViewWidth wins; otherwise decimal and DateTime members get 80, and string members get
 * 60 or 80 by size. Columns of other types, or whose member is not found, keep their generated
 * width.
 */
using System;
using System.Drawing;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.DC;

namespace Soltador.Model {
    public class ModelDefaultWidthNodeUpdater : ModelNodesGeneratorUpdater<ModelListViewColumnsNodesGenerator> {
        public override void UpdateNode(ModelNode node) {
            // Only columns nodes are handled; other nodes pass through unchanged.
            IModelColumns modelColumns = node as IModelColumns;
            if(modelColumns != null) {
                IModelClass listViewClass = (modelColumns.Parent as IModelListView).ModelClass;
                foreach(IModelColumn column in modelColumns) {
                    IModelClass modelClass = listViewClass;
                    // FindOwnMember sees only members declared on that class, so the loop climbs
                    // BaseClass until one declares the property or the hierarchy ends.
                    IModelMember modelMember = modelClass.FindOwnMember(column.PropertyName);
                    while(modelMember == null && modelClass.BaseClass != null) {
                        modelClass = modelClass.BaseClass;
                        modelMember = modelClass.FindOwnMember(column.PropertyName);

                    }
                    if(null != modelMember) {
                        // The cast relies on SoltadorModule extending IModelMember with
                        // IModelClassMemberDefaultWidth.
                        int width = ((IModelClassMemberDefaultWidth)modelMember).DefaultListViewWidth;

                        // Zero means no width was configured, so the type-based defaults apply.
                        if(0 != width) {
                            column.Width = width;
                        } else {
                            if(modelMember.Type == typeof(decimal) || modelMember.Type == typeof(decimal?)) {
                                column.Width = 80;
                            } else if(modelMember.Type == typeof(DateTime) || modelMember.Type == typeof(DateTime?)) {
                                column.Width = 80;
                            } else if(modelMember.Type == typeof(String)) {
                                // Size 4 gives 60; Size 100 gives 80.
                                column.Width = modelMember.Size < 6 ? 60 : 80;
                            }
                        }
                    }
                }
            }
        }

    }
}

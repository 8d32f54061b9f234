/*
 * Extension interface that SoltadorPivotCollectionViewController adds to every list view model
 * node, exposing its SoltadorPivot settings node.
 */
using DevExpress.ExpressApp.Model;

namespace Soltador.Model {
    public interface ISoltadorPivotRootNode : IModelNode {
        ISoltadorPivotNode SoltadorPivot { get; }
    }
}

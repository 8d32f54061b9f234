using DevExpress.ExpressApp.Model;

namespace Soltador.Model {
    /// <summary>
    /// The collections of a list view that are pivoted into columns.
    /// </summary>
    public interface ISoltadorPivotNode : IModelNode, IModelList<ISoltadorPivotCollectionNode> {
    }

    /// <summary>
    /// The properties of a collection element that get a column per key.
    /// </summary>
    public interface ISoltadorPivotCollectionPropertiesNode : IModelNode, IModelList<ISoltadorPivotCollectionPropertyNode> {
    }

    public interface ISoltadorPivotCollectionKeysForbiddenNode : IModelNode, IModelList<ISoltadorPivotCollectionKeyForbiddenNode> {
    }

    public interface ISoltadorPivotCollectionKeysVisibleNode : IModelNode, IModelList<ISoltadorPivotCollectionKeyVisibleNode> {
    }

    public interface ISoltadorPivotKeys : IModelNode, IModelList<ISoltadorPivotKey> {
    }
}

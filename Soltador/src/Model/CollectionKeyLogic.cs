/*
 * Computes a keys node's KeyType as the full name of the key property's type, or null when
 * unresolved.
 */
using DevExpress.ExpressApp.DC;

namespace Soltador.Model {
    [DomainLogic(typeof(ISoltadorPivotCollectionKeysNode))]
    public static class CollectionKeyLogic {
        public static string Get_KeyType(ISoltadorPivotCollectionKeysNode elementNode) {
            return Helper.GetKeyType(elementNode)?.FullName;
        }
    }
}

/*
 * Supplies the keys node's KeyCandidates and KeyValueSourceCandidates through Helper, both derived
 * from the enclosing collection's element type.
 */
using System.Collections.Generic;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp;

namespace Soltador.Model
{
    [DomainLogic(typeof(ISoltadorPivotCollectionKeysNode))]
    public static class ModelDomainKey
    {        
        public static IList<string> Get_KeyValueSourceCandidates(ISoltadorPivotCollectionKeysNode elementModel) {            
            // Null when the collection cannot be resolved; a resolved collection still gives null
            // if KeyProperty is not among its members.
            IList<IMemberInfo> result = Helper.GetPropertiesInfo(elementModel);
            if(result != null) {
                return Helper.GetKeyValueSourceCandidates(elementModel.KeyProperty, result);
            }
            return null;
        }

        public static IList<string> Get_KeyCandidates(ISoltadorPivotCollectionKeysNode elementModel) {
            return Helper.GetProperties(elementModel);
        }
    }
}

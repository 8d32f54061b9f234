/*
 * Supplies defaults for collection nodes: caption format, prefetch size, single-band flag and the
 * list of collection member names offered for CollectionName.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp;

namespace Soltador.Model {
    [DomainLogic(typeof(ISoltadorPivotCollectionNode))]
    public static class ModelDomainCollection {

        public static string Get_CaptionFormat(ISoltadorPivotCollectionNode elementModel) {
            // Key North and property Sales give "Sales North".
            return "{1} {0}";
        }

        public static int Get_PrefetchSize(ISoltadorPivotCollectionNode elementNode) {
            return 100;
        }

        public static bool Get_ShowInOneBand(ISoltadorPivotCollectionNode elementNode) {
            return false;
        }

        static IList<string> GetCollections(IModelClass modelClass) {
            List<string> result = new List<string>();
            while(modelClass != null) {
                // Gathers list members declared on the class and on each base class; Distinct
                // drops a name found on more than one level, then names are sorted.
                result.AddRange(modelClass.OwnMembers.Where(m => m.MemberInfo.IsList).Select(m => m.Name));
                modelClass = modelClass.BaseClass;
            }
            return result.Distinct().OrderBy(m => m).ToList();
        }

        public static IList<string> Get_Collections(ISoltadorPivotCollectionNode elementModel) {
            // The list view is taken two levels above the collection node.
            IModelListView listView = elementModel.Parent.Parent as IModelListView;
            IModelClass modelClass = listView.ModelClass;
            return GetCollections(modelClass);
        }
    }
}

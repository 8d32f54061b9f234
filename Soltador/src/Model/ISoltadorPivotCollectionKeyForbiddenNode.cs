/*
 * Model node holding a single key value as a string.
 */
using DevExpress.ExpressApp.Model;
using System;
using System.Drawing.Design;

namespace Soltador.Model {
    public interface ISoltadorPivotCollectionKeyForbiddenNode : IModelNode {

        String KeyValue { get; set; }


    }
}

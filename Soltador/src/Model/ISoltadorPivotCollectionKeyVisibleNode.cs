/*
 * Model node pairing one key value with a visibility flag.
 */
using DevExpress.ExpressApp.Model;
using System;
using System.Drawing.Design;

namespace Soltador.Model {
    public interface ISoltadorPivotCollectionKeyVisibleNode : IModelNode {
        String KeyValue { get; set; }
        bool Visible { get; set; }
    }
}

/*
 * Element of the AllowedKeys list: one key value with its own properties node, a list-source
 * string and a background color.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;

namespace Soltador.Model {
    public interface ISoltadorPivotCollectionKeyNode : IModelNode {
        ISoltadorPivotCollectionPropertiesNode Properties { get; }        
        String KeyValue { get; set; }
        String KeyValuesListSource { get; set; }
        Color BackgroundColor { get; set; }
    }
}

/*
 * Model node for a key identified by KeyProperty, with a display property, a value, per-key
 * property settings, a background color and a nested Subkeys hierarchy.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using DevExpress.Data;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base;

namespace Soltador.Model {
    /// <summary>
    /// KeyProperty serves as the node's identifier among its siblings.
    /// </summary>
    [KeyProperty("KeyProperty")]
    public interface ISoltadorPivotKey : IModelNode {
        String KeyProperty { get; set; }

        String DisplayProperty { get; set; }
        
        String KeyValue { get; set; }

        ISoltadorPivotCollectionPropertiesNode Properties { get; }
        Color BackgroundColor { get; set; }

        [Description("Hierarchy of keys to be added dynamically " +
            "rather than statically as KeyProperty is.")]
        ISoltadorPivotKeys Subkeys { get; }     
    }
}

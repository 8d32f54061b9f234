/*
 * Lists key nodes for a collection and selects which element property serves as the key and how
 * its value is read. ModelDomainKey fills the two candidate lists and CollectionKeyLogic fills
 * KeyType, all through Helper from the enclosing collection node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;

namespace Soltador.Model {
    public interface ISoltadorPivotCollectionKeysNode : IModelNode, IModelList<ISoltadorPivotCollectionKeyNode> {
        /// <summary>
        /// Choices are the element type's public, non-list properties.
        /// </summary>
        [DataSourceProperty("KeyCandidates")]
        String KeyProperty { get; set; }

        /// <summary>
        /// Choices depend on KeyProperty; the list is null when KeyProperty names no element
        /// member.
        /// </summary>
        [Description("Property from key class that serves as unique, never" +
            "changing key. Defaults to ToString().")]
        [DataSourceProperty("KeyValueSourceCandidates")]
        String KeyValueSource { get; set; }

        /// <summary>
        /// The criteria editor is bound to KeyType, so criteria are written against the key
        /// property's type.
        /// </summary>
        [CriteriaOptions("KeyType")]
        [Editor("DevExpress.ExpressApp.Win.Core.ModelEditor.CriteriaModelEditorControl, DevExpress.ExpressApp.Win.v17.2, Version=17.2.4.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(UITypeEditor))]
        String Criteria { get; set; }

        /// <summary>
        /// Hidden and computed rather than entered: the key type's full name, or null.
        /// </summary>
        [Browsable(false)]
        string KeyType { get; set; }

        [Browsable(false)]
        IList<string> KeyCandidates { get; }

        [Browsable(false)]
        IList<string> KeyValueSourceCandidates { get; }
    }
}

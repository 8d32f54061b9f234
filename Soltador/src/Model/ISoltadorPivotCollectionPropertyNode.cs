/*
 * Settings for one element property, identified by PropertyName, with a summary type, visibility
 * and caption. ModelDomainProperty defaults Visible to true and Caption to the member's caption in
 * the business-object model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;

namespace Soltador.Model {
    [KeyProperty("PropertyName")]
    public interface ISoltadorPivotCollectionPropertyNode : IModelNode {
        String PropertyName { get; set; }
        SummaryType Summary { get; set; }
        Boolean Visible { get; set; }
        String Caption { get; set; }

        /// <summary>
        /// Choices come from the nearest keys-node ancestor, via Helper.GetProperties.
        /// </summary>
        [Browsable(false)]
        IList<string> Properties { get; }
    }
}

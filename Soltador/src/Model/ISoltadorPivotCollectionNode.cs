/*
 * Configures one collection member of the list view's class for pivot display, named by
 * CollectionName. It holds per-property settings, allowed, forbidden and visible key lists,
 * caption format, prefetch size and band settings. ModelDomainCollection supplies defaults and the
 * collection choices, and SoltadorModule.UpdateNode moves KeyProperty and KeyValueSource values
 * stored on this node onto AllowedKeys.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using System.ComponentModel;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.Xpo;

namespace Soltador.Model {
    /// <summary>
    /// CollectionName serves as the node's identifier in the model.
    /// </summary>
    [KeyProperty("CollectionName")]
    public interface ISoltadorPivotCollectionNode
        : IModelNode {
        /// <summary>
        /// Choices are list members of the list view's class and all its base classes, deduplicated
        /// and sorted.
        /// </summary>
        [DataSourceProperty("Collections")]
        string CollectionName { get; set; }

        ISoltadorPivotCollectionPropertiesNode Properties { get; }

        [Description("Keys that might be shown to user.")]
        ISoltadorPivotCollectionKeysNode AllowedKeys { get; }

        [Description("Keys that cannot be shown to user but might be present in collection.")]
        ISoltadorPivotCollectionKeysForbiddenNode ForbiddenKeys { get; }

        [Description("Currently visible keys. Leave empty if all keys should be visible.")]
        ISoltadorPivotCollectionKeysVisibleNode VisibleKeys { get; }
        
        /// <summary>
        /// The default "{1} {0}" puts the property before the key: key North and property Sales
        /// give "Sales North".
        /// </summary>
        [Description("{0} is Key, {1} is property.")]
        string CaptionFormat { get; set; }

        /// <summary>
        /// Defaults to 100 through ModelDomainCollection.
        /// </summary>
        [Description("0 to disable prefetching, otherwise number of rows to actively preload.")]
        int PrefetchSize { get; set; }

        /// <summary>
        /// Defaults to false through ModelDomainCollection.
        /// </summary>
        [Description("True to add single band for all key values (only if list is shown in banded mode)")]
        Boolean ShowInOneBand { get; set; }

        [Description("Band caption")]
        string BandCaption { get; set; }

        [Browsable(false)]
        IList<string> Collections { get; }

        [Browsable(false)]        
        IList<string> KeyCandidates { get; }

        [Browsable(false)]        
        IList<string> KeyValueSourceCandidates { get; }
    }
}

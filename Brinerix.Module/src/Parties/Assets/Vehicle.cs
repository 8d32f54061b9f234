/*
 * Represents a company vehicle as a kind of fixed asset that adds no fields of its own. Its rows
 * live in FixedAsset's table, and it is listed and edited inline under the Company navigation
 * group.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Layout;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Xpo;
using Brinerix.Module.Parties.Facilities;
using DevExpress.Persistent.Base.General;

namespace Brinerix.Module.Parties.Assets {
    [NavigationItem("Company")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class Vehicle : FixedAsset {
        /// <summary>
        /// All state and rules come from FixedAsset.
        /// </summary>
        public Vehicle(Session session) : base(session) {}
        public override void AfterConstruction() { base.AfterConstruction(); }
    }
}

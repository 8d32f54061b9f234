/*
 * Represents a fixed asset that can be placed at a Facility. It keeps all base asset data,
 * including the name, type, company and image, in FixedAsset's table, where the inheritance
 * mapping stores its rows.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Layout;
using DevExpress.Persistent.Base;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Xpo;
using Brinerix.Module.Parties.Facilities;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.DC;
using Brinerix.Module.Core;

namespace Brinerix.Module.Parties.Assets {
    [VisibleInReports]
    [VisibleInDashboards]
    [NavigationItem("Company")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class Equipment : FixedAsset {

        /// <summary>
        /// The facility link is optional and is not covered by any validation rule here.
        /// </summary>
        private Facility facility;
        public Facility Facility {
            get { return facility; }
            set { SetPropertyValue("Facility", ref facility, value); }
        }

        public Equipment(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
    }
}

/*
 * Order status type persisted in its own table joined to the Status base table, listed under
 * "Types" and displayed by its Name.
 */
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;

using Brinerix.Module.Core;

namespace Brinerix.Module.Documents
{
    [NavigationItem("Types")]
    [ImageName("BO_List")]
    [MapInheritance(MapInheritanceType.OwnTable)]
    [DefaultProperty("Name")]
    public class OrderStatus : Status
    {
        public OrderStatus(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}

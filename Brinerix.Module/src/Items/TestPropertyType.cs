/*
 * Property type for tests, stored in its own table on top of the PropertyType base and displayed
 * by Name under "Types". It links to test types and test properties through two associations.
 * Deletion is refused while any TestProperty references it through its Property member.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Model;

using Brinerix.Module.Core;
using Brinerix.Module.Measurements;

namespace Brinerix.Module.Items
{
    [NavigationItem("Types")]
    [ImageName("BO_List")]
    [VisibleInReports(true)]
    [VisibleInDashboards(true)]
    [MapInheritance(MapInheritanceType.OwnTable)]
    [DefaultProperty("Name")]
    [RuleIsReferenced("TestPropertyType.Delete_LinkedTestProperties", DefaultContexts.Delete, typeof(TestProperty), "Property", InvertResult = true, MessageTemplateMustBeReferenced = "This Test Property Type is linked to Item Properties.")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Top)]
    public class TestPropertyType : PropertyType
    {
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// The other ends of TestTypes and TestProperties are declared on TestType and
        /// TestProperty; each collection is loaded on first access.
        /// </summary>
        [Association]
        public XPCollection<TestType> TestTypes
        {
            get { return GetCollection<TestType>("TestTypes"); }
        }

        [Association]
        public XPCollection<TestProperty> TestProperties
        {
            get { return GetCollection<TestProperty>("TestProperties"); }
        }
        /// <summary>
        /// The parameterless constructor places the object in XPO's default session.
        /// </summary>
        public TestPropertyType() { }
        public TestPropertyType(Session session) : base(session) { }
    }
}

/*
 * Links one test type to an item test, with an optional report document and the test's own
 * property values and measurements. Validation allows each test type only once per item test. It
 * refuses deletion while any Measurement still points at the test.
 */
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.Persistent.Validation;
using Brinerix.Module.Measurements;
using DevExpress.Persistent.BaseImpl;
using Brinerix.Module.Documents;

namespace Brinerix.Module.Items
{
	[NavigationItem("Brinerix")]
	[RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique for Test", DefaultContexts.Save, "ItemTest, TestType", "This TEst has this TestType.")]
	[RuleIsReferenced("Test.Delete_LinkedMeasurements", DefaultContexts.Delete, typeof(Measurement), "Test",
		MessageTemplateMustBeReferenced = "This Test has measuremens", InvertResult = true)]
	[DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
	[ImageName("BO_List")]
	public class Test : XPObject, IFilteredByCompany
	{
		#region Properties

		ItemTest itemTest;
		[Association]
		[RuleRequiredField("RuleRequiredField for Test.ItemTest", DefaultContexts.Save)]
		public ItemTest ItemTest { get { return itemTest; } set { SetPropertyValue(nameof(ItemTest), ref itemTest, value); } }

        /// <summary>
        /// The alias lets queries and company filters reach the item test's company. The getter
        /// returns null while no item test is set.
        /// </summary>
        [PersistentAlias("ItemTest.Company")]
        public Company Company { get { return ItemTest ?.Company; } }

		TestType testType;
		[RuleRequiredField("RuleRequiredField for Test.TestType", DefaultContexts.Save)]
		public TestType TestType { get { return testType; } set { SetPropertyValue(nameof(TestType), ref testType, value); } }

		Document report;
		public Document Report { get { return report; } set { SetPropertyValue(nameof(Report), ref report, value); } }

		/// <summary>
		/// Property rows and measurements are aggregated, so they belong to the test and are
		/// deleted with it.
		/// </summary>
		[Association, Aggregated]
		public XPCollection<TestProperty> TestProperties
		{
			get { return GetCollection<TestProperty>(nameof(TestProperties)); }
		}

		[Association, Aggregated]
		public XPCollection<Measurement> Measurements
		{
			get { return GetCollection<Measurement>(nameof(Measurements)); }
		}

		#endregion

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		/// <summary>
		/// A null part becomes empty text, so a test with no TestType shows as its item test
		/// followed by ", ".
		/// </summary>
		public override string ToString() { return ItemTest + ", " + TestType; }
		public Test(Session session) : base(session) { }
	}
}

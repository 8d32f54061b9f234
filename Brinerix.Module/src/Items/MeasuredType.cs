/*
 * Persists the types that measurements refer to, each owned by a company and checked by validation
 * rules on save and delete. Company, Name and CommonName are required on save, and Description can
 * hold text of any length. No uniqueness rule applies, so two types in the same company may share
 * a Name.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Persistent.BaseImpl;
using Brinerix.Module.Measurements;
using DevExpress.Persistent.Base;
using System.ComponentModel;
using Brinerix.Module.Items;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp;

namespace Brinerix.Module.Items
{
	/// <summary>
	/// Deletion is refused while any Measurement points to this type through Measured.
	/// </summary>
	[RuleIsReferenced("MeasuredType.Delete_LinkedItems", DefaultContexts.Delete, typeof(Measurement), "Measured",
		MessageTemplateMustBeReferenced = "This Measured is linked to Measurements.", InvertResult = true)]
	[DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
	[VisibleInReports, VisibleInDashboards]
	[NavigationItem("Types")]
	public class MeasuredType : XPObject, IFilteredByCompany, IHasDescription
	{
		#region Properties

		/// <summary>
		/// Required so that company filtering can place every type.
		/// </summary>
		Company company;
		/// <summary>
		/// Hidden from list views, but the required rule still stops a save without a company.
		/// </summary>
		[VisibleInListView(false)]
		[RuleRequiredField("RuleRequiredField for MeasuredType.Company", DefaultContexts.Save)]
		public Company Company { get { return company; } set { SetPropertyValue(nameof(Company), ref company, value); } }

		/// <summary>
		/// With no uniqueness rule, a repeated Name saves, and the two types then show the same
		/// text because ToString returns only Name.
		/// </summary>
		string name;
		[RuleRequiredField("RuleRequiredField for MeasuredType.Name", DefaultContexts.Save)]
		public string Name { get { return name; } set { SetPropertyValue(nameof(Name), ref name, value); } }

		string commonName;
		[RuleRequiredField("RuleRequiredField for MeasuredType.CommonName", DefaultContexts.Save)]
		public string CommonName { get { return commonName; } set { SetPropertyValue(nameof(CommonName), ref commonName, value); } }

		/// <summary>
		/// Unlimited size maps this to an unbounded text column instead of the default length.
		/// </summary>
		string description;
		[Size(SizeAttribute.Unlimited)]
		public string Description { get { return description; } set { SetPropertyValue(nameof(Description), ref description, value); } }

		#endregion

		/// <summary>
		/// Returns the Name as it is, so a type with no name yet shows as null.
		/// </summary>
		public override string ToString() { return Name; }
		/// <summary>
		/// XPO uses this session constructor to create and load instances.
		/// </summary>
		public MeasuredType(Session session) : base(session) { }
	}
}

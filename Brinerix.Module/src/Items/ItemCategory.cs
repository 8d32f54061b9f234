/*
 * Persists item categories that belong to a company and checks them with validation rules when
 * they are saved or deleted. On save, Company, Name and CommonName must be filled and no two
 * categories may share the same Company and Name pair. The delete rule follows each Item's
 * Type.Category path to find what still uses a category.
 */
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Xpo.Metadata;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp;

namespace Brinerix.Module.Items
{
	/// <summary>
	/// Deletion is refused while any Item still points to this category through its type's Category.
	/// </summary>
	[RuleIsReferenced("ItemCategory.Delete_LinkedItems", DefaultContexts.Delete, typeof(Item), "Type.Category",
		MessageTemplateMustBeReferenced = "This Item Category is linked to Items.", InvertResult = true)]
	[RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique ItemCategory", DefaultContexts.Save, "Company, Name", "ItemCategory already exists.")]
	[DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
	[VisibleInReports, VisibleInDashboards]
	[ImageName("BO_ProductGroup")]
	[NavigationItem("Brinerix")]
	public class ItemCategory : XPObject, IFilteredByCompany
	{
		#region Properties

		/// <summary>
		/// Half of the uniqueness pair with Name: the same Name can be saved once for each company.
		/// </summary>
		Company company;
		/// <summary>
		/// Hidden from list views, but the required rule still stops a save without a company.
		/// </summary>
		[VisibleInListView(false)]
		[RuleRequiredField("RuleRequiredField for ItemCategory.Company", DefaultContexts.Save)]
		public Company Company { get { return company; } set { SetPropertyValue(nameof(Company), ref company, value); } }

		string name;
		[RuleRequiredField("RuleRequiredField for ItemCategory.Name", DefaultContexts.Save)]
		public string Name { get { return name; } set { SetPropertyValue(nameof(Name), ref name, value); } }

		string commonName;
		[RuleRequiredField("RuleRequiredField for ItemCategory.CommonName", DefaultContexts.Save)]
		public string CommonName { get { return commonName; } set { SetPropertyValue(nameof(CommonName), ref commonName, value); } }

		/// <summary>
		/// Optional and limited to 100 characters in storage; ToString puts it in parentheses.
		/// </summary>
		string erpCode;
		[Size(100)]
		[DevExpress.ExpressApp.Model.ModelDefault("Caption", "ERP Code")]
		public string ERPCode { get { return erpCode; } set { SetPropertyValue(nameof(ERPCode), ref erpCode, value); } }

		#endregion

		/// <summary>
		/// Example: Name "Pipes" with no ERP code shows as "Pipes()".
		/// </summary>
		public override string ToString() { return $"{Name}({ERPCode})"; }

		/// <summary>
		/// XPO uses this session constructor to create and load instances.
		/// </summary>
		public ItemCategory(Session session) : base(session) { }
	}
}

/*
 * Defines a kind of property that items and item tests can carry, and links it to item types, item
 * properties and item-on-test properties. Validation refuses deletion while any ItemProperty or
 * ItemOnTestProperty still points at it through Property. It also refuses a save that repeats an
 * existing Company and Name pair.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Xpo.Metadata;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using System.ComponentModel;
using Brinerix.Module.Core;
using Brinerix.Module.Measurements;

namespace Brinerix.Module.Items
{
	/// <summary>
	/// OwnTable keeps this class's own fields in a separate table, next to the data of the base
	/// PropertyType.
	/// </summary>
	[MapInheritance(MapInheritanceType.OwnTable)]
	[RuleIsReferenced("ItemPropertyType.Delete_LinkedItemProperties", DefaultContexts.Delete, typeof(ItemProperty), "Property",
		MessageTemplateMustBeReferenced = "This Item Property Type is linked to Item Properties.", InvertResult = true)]
	[RuleIsReferenced("ItemPropertyType.Delete_LinkedItemTestProperties", DefaultContexts.Delete, typeof(ItemOnTestProperty), "Property",
		MessageTemplateMustBeReferenced = "This Item Property Type is linked to Item On Test Properties.", InvertResult = true)]
	[RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique ItemPropertyType", DefaultContexts.Save, "Company, Name", "ItemPropertyType already exists.")]
	[DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
	[VisibleInReports, VisibleInDashboards]
	[ImageName("BO_List")]
	[NavigationItem("Brinerix")]
	[DefaultProperty("Name")]
	public class ItemPropertyType : PropertyType
	{
		[Association]
		public XPCollection<ItemType> ItemTypes
		{
			get { return GetCollection<ItemType>(nameof(ItemTypes)); }
		}

		[Association]
		public XPCollection<ItemProperty> Items
		{
			get { return GetCollection<ItemProperty>(nameof(Items)); }
		}

		/// <summary>
		/// This is the other end of ItemOnTestProperty.Property, so setting that property on a row
		/// adds the row to this collection.
		/// </summary>
		[Association]
		public XPCollection<ItemOnTestProperty> ItemTestProperties
		{
			get { return GetCollection<ItemOnTestProperty>(nameof(ItemTestProperties)); }
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		public ItemPropertyType() : base() { }
		public ItemPropertyType(Session session) : base(session) { }
		public ItemPropertyType(Session session, XPClassInfo classInfo) : base(session, classInfo) { }
	}
}

/*
 * Holds one typed value of a property on an item test, stored in the database as a string. The
 * nonpersistent Value is converted into StorageValue through the mask built from the chosen
 * ItemPropertyType, and converted back from it after loading. Choosing a different Property drops
 * the cached mask and then resets Value to that type's default. Later changes of Value ask the
 * owning ItemTest to recalculate.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Xpo;
using System.Collections.Generic;
using DevExpress.ExpressApp.Editors;

namespace Brinerix.Module.Items
{
	[DefaultProperty("Property")]
	[VisibleInReports, VisibleInDashboards]
	[ImageName("BO_List")]
	[NavigationItem("Brinerix")]
	[ModelDefault("DefaultListViewAllowEdit", "true")]
	public class ItemOnTestProperty : XPObject, IFilteredByCompany, IMasksProvider
	{
		#region Properties

		ItemTest itemTest;
		[Association]
		public ItemTest ItemTest { get { return itemTest; } set { SetPropertyValue(nameof(ItemTest), ref itemTest, value); } }

		/// <summary>
		/// The alias lets queries and company filters reach the owning test's company. The getter
		/// returns the same company, or null while no test is set.
		/// </summary>
		[PersistentAlias("ItemTest.Company")]
		public Company Company { get { return this.ItemTest?.Company; } }

		ItemPropertyType property;
		[Association]
		[ModelDefault("AllowEdit", "true")]
		[RuleRequiredField("RuleRequiredField for ItemOnTestProperty.Property", DefaultContexts.Save)]
		[ImmediatePostData]
		public ItemPropertyType Property { get { return property; } set { SetPropertyValue(nameof(Property), ref property, value); } }

		public int? OrderNumber { get { return Property?.OrderNumber; } }

		private object _value;
		[NonPersistent]
		public object Value
		{
			get { return _value; }
			// OnChanged is called directly rather than through SetPropertyValue, so the change is
			// raised even when the new value equals the old one. StorageValue is rewritten before
			// the change is raised, so a save always sees the converted string.
			set
			{
				object oldValue = _value;
				_value = value;
				StorageValue = MaskProviderHelper.ValueToStorage(Masks[nameof(Value)], Value);
				OnChanged(nameof(Value), oldValue, value);
			}
		}
		private string storageValue;
		[Persistent("Value")]
		[NonCloneable]
		[Browsable(false)]
		public string StorageValue
		{
			get { return storageValue; }
			set { SetPropertyValue(nameof(StorageValue), ref storageValue, value); }
		}
		protected override void OnLoaded()
		{
			base.OnLoaded();
			// Only the field is written, so loading neither marks the object as changed nor
			// triggers a recalculation. Masks is read here after Property has been loaded.
			_value = MaskProviderHelper.ValueFromStorage(Masks[nameof(Value)], StorageValue);
		}

		#endregion

		#region IMasksProvider Members

		public event EventHandler MaskChanged;

		/// <summary>
		/// Cached until OnMaskChanged clears it. It is built once from Property, so a read made
		/// while Property is null keeps a null mask, type and lookup list until Property changes.
		/// </summary>
		Dictionary<string, MaskInfo> masks;
		[Browsable(false)]
		public Dictionary<string, MaskInfo> Masks
		{
			get
			{
				if(masks == null)
					masks = new Dictionary<string, MaskInfo>
				{
					{ nameof(Value), new MaskInfo(Property?.Mask, Property?.DataType?.SystemType, Property?.Lookups.Select(l => l.Value).ToList(), false) }
				};
				return masks;
			}
		}
		protected virtual void OnMaskChanged()
		{
			masks = null;
			MaskChanged?.Invoke(this, EventArgs.Empty);
		}
		protected override void OnChanged(string propertyName, object oldValue, object newValue)
		{
			base.OnChanged(propertyName, oldValue, newValue);
			// Changes during loading, saving or deleting are ignored, so a Property assigned while
			// loading does not overwrite the stored value with its default.
			if (!IsLoading && !IsSaving && !IsDeleted)
			{
				switch(propertyName)
				{
					case nameof(Property):
						// The cache must be cleared before Value is reset, otherwise the default
						// would be converted with the previous type's mask.
						OnMaskChanged();
						Value = Property?.DefaultValue;
						break;
					case nameof(Value):
						if(ItemTest != null)
						{
							ItemTest.Recalculate();
						}
						break;
				}
            }
		}

		#endregion

		public ItemOnTestProperty() { }
		public ItemOnTestProperty(Session session) : base(session) { }
		public override string ToString() { return Property?.ToString(); }
	}
}

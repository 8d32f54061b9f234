/*
 * Records one reason for testing on an item test, together with a typed value kept in the database
 * as a string. Each time Value is set, it goes through the mask of the selected
 * ReasonForTestingType into StorageValue. After loading, it is restored from that string. Picking
 * another reason clears the cached mask and resets Value to that reason's default. Unlike the item
 * property rows, a value change does not ask the test to recalculate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using Brinerix.Module.Measurements;

namespace Brinerix.Module.Items
{
	[DefaultProperty("Property")]
	[VisibleInReports, VisibleInDashboards]
	[ImageName("BO_List")]
	[NavigationItem("Brinerix")]
	[DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
	public class ItemTestReasonForTesting : XPObject, IMasksProvider, IFilteredByCompany
	{
		#region Properties

		ItemTest itemTest;
		[Association]
		public ItemTest ItemTest { get { return itemTest; } set { SetPropertyValue(nameof(ItemTest), ref itemTest, value); } }

		[PersistentAlias("ItemTest.Company")]
		public Company Company { get { return ItemTest ?.Company; } }

		private ReasonForTestingType reasonForTestingType;
		/// <summary>
		/// The reason is required on save. ImmediatePostData sends each selection back at once, so
		/// the reset Value reaches the view.
		/// </summary>
		[ModelDefault("AllowEdit", "true")]
		[RuleRequiredField("RuleRequiredField for ItemTestReasonForTesting.Property", DefaultContexts.Save), ImmediatePostData]
		public ReasonForTestingType ReasonForTesting
		{
			get { return reasonForTestingType; }
			set
			{
				SetPropertyValue(nameof(ReasonForTesting), ref reasonForTestingType, value);
			}
		}

		private object _value;
		[NonPersistent]
		public object Value
		{
			get { return _value; }
			// StorageValue is refreshed before the change is raised. The change is raised
			// directly, so it fires even when the value is equal to the old one.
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
			// Only the field is set, so loading does not count as a change.
			_value = MaskProviderHelper.ValueFromStorage(Masks[nameof(Value)], StorageValue);
		}

		#endregion

		public override string ToString() { return ReasonForTesting?.ToString(); }

		#region IMasksProvider Members

		public event EventHandler MaskChanged;

		/// <summary>
		/// Built lazily from ReasonForTesting and cached until OnMaskChanged. With no reason
		/// chosen, the mask, type and lookup list are all null.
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
					{ nameof(Value), new MaskInfo(ReasonForTesting?.Mask, ReasonForTesting?.DataType?.SystemType, ReasonForTesting?.Lookups.Select(l => l.Value).ToList(), false) }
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
			// Skipping this during loading keeps the stored value instead of replacing it with the
			// reason's default.
			if(!IsLoading && !IsSaving && !IsDeleted)
			{
				switch(propertyName)
				{
					case nameof(ReasonForTesting):
						// The mask is dropped first, so the default value is stored using the new
						// reason's mask.
						OnMaskChanged();
						Value = ReasonForTesting?.DefaultValue;
						break;
				}
			}
		}

		#endregion

		public ItemTestReasonForTesting() { }
		public ItemTestReasonForTesting(Session session) : base(session) { }
	}
}

/*
 * Holds one typed value for a property of a test, stored in a string column named Value. The
 * nonpersistent Value passes through the mask of the selected TestPropertyType into StorageValue
 * when set, and is restored from it after loading. Selecting another Property clears the cached
 * mask and resets Value to that type's default. Other value changes only update the stored string.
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
using Brinerix.Module.Measurements;

namespace Brinerix.Module.Items
{
	[DefaultProperty("Property")]
	[VisibleInReports, VisibleInDashboards]
	[ImageName("BO_List")]
	[NavigationItem("Brinerix")]
	[DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
	public class TestProperty : XPObject, IMasksProvider, IFilteredByCompany
	{
		#region Properties

		Test test;
		[Association]
		public Test Test { get { return test; } set { SetPropertyValue(nameof(Test), ref test, value); } }

        [PersistentAlias("Test.Company")]
        public Company Company { get { return Test ?.Company; } }

		/// <summary>
		/// Property is not required on save, so a row may have no property type. Such a row's mask
		/// has no format, type or lookup list.
		/// </summary>
		TestPropertyType property;
        [Association]
		[ImmediatePostData]
		public TestPropertyType Property { get { return property; } set { SetPropertyValue(nameof(Property), ref property, value); } }

		private object _value;
		[NonCloneable]
		[NonPersistent]
		public object Value
		{
			get { return _value; }
			// The change is raised directly, so it fires even for an equal value. The converted
			// StorageValue is written before the change is raised.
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
		[Browsable(false)]
		public string StorageValue
		{
			get { return storageValue; }
			set { SetPropertyValue(nameof(StorageValue), ref storageValue, value); }
		}
		protected override void OnLoaded()
		{
			base.OnLoaded();
			// Only the field is set, so loading does not mark the row as changed. Masks is read
			// after Property has been loaded.
			_value = MaskProviderHelper.ValueFromStorage(Masks[nameof(Value)], StorageValue);
		}

		#endregion

		public override string ToString() { return Property?.ToString(); }

		#region IMasksProvider Members

		public event EventHandler MaskChanged;

		/// <summary>
		/// Cached until OnMaskChanged clears it. A read made while Property is null caches null
		/// mask details until Property is changed.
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
			// Ignoring changes while loading keeps the stored value instead of the property type's
			// default.
			if(!IsLoading && !IsSaving && !IsDeleted)
			{
				switch(propertyName)
				{
					case nameof(Property):
						// Clearing the mask before resetting Value makes the default convert with
						// the new type's mask.
						OnMaskChanged();
						Value = Property?.DefaultValue;
						break;
				}
			}
		}

		#endregion

		public TestProperty() { }
		public TestProperty(Session session) : base(session) { }
		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}
	}
}

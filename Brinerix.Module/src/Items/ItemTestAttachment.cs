/*
 * Attaches a stored file to an item test and keeps the file's folder pointing at a path built from
 * the company's root folder and the test number. The folder is set again after loading and
 * whenever the attachment or its test changes.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Editors;
using FileSystemData.BusinessObjects;
using System.IO;

namespace Brinerix.Module.Items
{
	public class ItemTestAttachment : XPObject
	{
		#region Properties

		ItemTest itemTest;
		[Association]
		public ItemTest ItemTest { get { return itemTest; } set { SetPropertyValue(nameof(ItemTest), ref itemTest, value); } }

		FileSystemData.BusinessObjects.FileSystemStoreObject attachment;
		/// <summary>
		/// Aggregated makes the file object part of this record, so it is deleted together with it.
		/// </summary>
		[Aggregated]
		public FileSystemStoreObject Attachment
		{
			get { return attachment; }
			set
			{
				SetPropertyValue(nameof(Attachment), ref attachment, value);
			}
		}

		public string DefaultFolder
		{
			get
			{
				// For example, root "Root" and test number "T1" are joined with the platform's
				// directory separator. If either value is missing, the result is null.
				if(ItemTest?.Company?.Config?.RootFolder != null && ItemTest?.TestNumber != null)
				{
					return Path.Combine(ItemTest?.Company?.Config?.RootFolder, ItemTest?.TestNumber);
				}
				else return null;
			}
		}

		#endregion

		protected override void OnLoaded()
		{
			base.OnLoaded();
			// Running after load makes the folder follow the current root folder and test number,
			// even if they changed after the record was saved.
			if(Attachment != null)
			{
				attachment.Folder = DefaultFolder;
			}
		}
		protected override void OnChanged(string propertyName, object oldValue, object newValue)
		{
			base.OnChanged(propertyName, oldValue, newValue);
			if (!IsLoading && !IsSaving && !IsDeleted)
			{
                if (propertyName == nameof(Attachment))
				{
					if (Attachment != null)
					{
						Attachment.Folder = DefaultFolder;
                    }
				}
                else if (propertyName == nameof(ItemTest))
				{
					// Clearing ItemTest leaves the folder unchanged, because this check requires a
					// test.
					if (ItemTest != null && Attachment != null)
					{
						Attachment.Folder = DefaultFolder;
                    }
				}
			}
		}

		public ItemTestAttachment(Session session) : base(session) { }
	}
}

/*
 * Serves as the abstract base for company-owned physical assets such as equipment and vehicles. It
 * carries the name, description, classification by FixedAssetType, owning Company and a picture. A
 * concrete subclass is needed to create instances. Saving fails when another asset shares the same
 * type, name and company, and a company is required. The picture is stored as an image column that
 * is loaded only on demand.
 */
using System;
using Brinerix.Module;
using Brinerix.Module.Core;
using Brinerix.Module.Parties.Facilities;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Layout;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.Persistent.BaseImpl;
using System.Drawing;
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.Utils;

namespace Brinerix.Module.Parties.Assets {
    [NavigationItem("Company")]
    [VisibleInReports()]
    [RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique FixedAsset", DefaultContexts.Save, "FixedAssetType, Name, Company", "Fixed Asset with same name and Type already exists.")]
    [DefaultListViewOptions(MasterDetailMode.ListViewOnly, true, NewItemRowPosition.Bottom)]
    public abstract class FixedAsset : XPObject, IFilteredByCompany {
        private FixedAssetType fixedAssetType;
        /// <summary>
        /// This is paired with FixedAssetType.FixedAssets, so setting the type also updates that
        /// type's collection.
        /// </summary>
        [Association()]
        public FixedAssetType FixedAssetType {
            get { return fixedAssetType; }
            set { SetPropertyValue("FixedAssetType", ref fixedAssetType, value); }
        }

        private string name;
        [Size(100)]
        public string Name {
            get { return name; }
            set { SetPropertyValue("Name", ref name, value); }
        }

        private string description;
        /// <summary>
        /// The description is limited to 512 characters.
        /// </summary>
        [Size(512)]
        public string Description {
            get { return description; }
            set { SetPropertyValue("Description", ref description, value); }
        }

        private Company company;
        /// <summary>
        /// Company is both an association end and required on save, yet hidden from list views.
        /// </summary>
        [Association()]
        [VisibleInListView(false)]
        [RuleRequiredField("RuleRequiredField for FixedAsset.Company", DefaultContexts.Save)]
        public Company Company {
            get { return company; }
            set { SetPropertyValue("Company", ref company, value); }
        }

        /// <summary>
        /// Being delayed, the image is fetched from the database only when it is read, and
        /// ImageValueConverter turns the stored value into an Image and back.
        /// </summary>
        [ImageEditor(ImageSizeMode = ImageSizeMode.Zoom, DetailViewImageEditorFixedWidth = 150)]
        [Size(SizeAttribute.Unlimited)]
        [Delayed()]
        [ValueConverter(typeof(DevExpress.Xpo.Metadata.ImageValueConverter))]
        public Image Image {
            get { return GetDelayedPropertyValue<Image>("Image"); }
            set { SetDelayedPropertyValue("Image", value); }
        }

        public FixedAsset(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
    }
}

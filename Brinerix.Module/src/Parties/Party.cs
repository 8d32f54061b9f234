using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using Brinerix.Module.Geography;
using Brinerix.Module.Security;

namespace Brinerix.Module.Parties {
    [DefaultProperty(nameof(Name))]
    public abstract class Party : XPCustomObject, ICreatedByChangedBy {
        // Fields...
        int oid;
        private string name;
        private string shortName;
        private string internationalIdentifier;
        private string street;
        private string street2;
        private City city;
        private string postalCode;
        private string telephone;
        private string fax;
        private string email;
        private string webSite;
        // Audit Trail properties:
        private Employee createdBy;
        private DateTime createdOn;
        private Employee changedBy;
        private DateTime changedOn;
        /// <summary>
        /// The parameterless constructor binds the object to XPO's default session rather than to a
        /// session that is passed in.
        /// </summary>
        public Party() { }
        public Party(Session session) : base(session) { }
        /// <summary>
        /// This overload lets XPO build the object against explicit class metadata, as it does for
        /// derived types.
        /// </summary>
        public Party(Session session, XPClassInfo classInfo) : base(session, classInfo) { }
        #region methods
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        /// <summary>
        /// This returns null for a new party until Name is set; the required rule applies only when
        /// saving.
        /// </summary>
        public override string ToString() { return this.Name; }
        #endregion
        /// <summary>
        /// Key(true) makes XPO generate the integer on first save, so Oid stays 0 for an object
        /// that has not been saved yet.
        /// </summary>
        [Key(true)]
        public int Oid { get { return oid; } set { SetPropertyValue(nameof(Oid), ref oid, value); } }
        /// <summary>
        /// Name is indexed for lookups, capped at 255 characters and required on save.
        /// </summary>
        [Size(255), Indexed, RuleRequiredField("RuleRequiredField for Party.Name", DefaultContexts.Save)]
        public string Name {
            get { return name; }
            set { SetPropertyValue(nameof(Name), ref name, value); }
        }
        public string ShortName {
            get { return shortName; }
            set { SetPropertyValue(nameof(ShortName), ref shortName, value); }
        }
        [ImageEditor(ImageSizeMode = DevExpress.Persistent.Base.ImageSizeMode.Zoom, DetailViewImageEditorFixedWidth = 100)]
        [Size(SizeAttribute.Unlimited), Delayed, ValueConverter(typeof(ImageValueConverter))]
        public System.Drawing.Image Logo {
            // Because the property is Delayed, the image is read from the database only when this
            // getter first runs. The string passed here must match the property name exactly.
            get { return GetDelayedPropertyValue<System.Drawing.Image>("Logo"); }
            set { SetDelayedPropertyValue<System.Drawing.Image>("Logo", value); }
        }
        [ImageEditor(ImageSizeMode = DevExpress.Persistent.Base.ImageSizeMode.Zoom, DetailViewImageEditorFixedWidth = 100)]
        [Size(SizeAttribute.Unlimited), Delayed, ValueConverter(typeof(ImageValueConverter))]
        public System.Drawing.Image LogoForDocuments {
            // This works the same way as Logo: it is loaded on demand and stored through
            // ImageValueConverter with no size limit.
            get { return GetDelayedPropertyValue<System.Drawing.Image>("LogoForDocuments"); }
            set { SetDelayedPropertyValue<System.Drawing.Image>("LogoForDocuments", value); }
        }
        [Size(32)]
        public string InternationalIdentifier {
            get { return internationalIdentifier; }
            set { SetPropertyValue(nameof(InternationalIdentifier), ref internationalIdentifier, value); }
        }
        /// <summary>
        /// The party keeps one inline address in these fields, separate from the records in the
        /// Addresses collection.
        /// </summary>
        public string Street {
            get { return street; }
            set { SetPropertyValue(nameof(Street), ref street, value); }
        }
        [Size(100)]
        public string Street2 {
            get { return street2; }
            set { SetPropertyValue(nameof(Street2), ref street2, value); }
        }
        public City City {
            get { return city; }
            set { SetPropertyValue(nameof(City), ref city, value); }
        }
        [Size(20)]
        public string PostalCode {
            get { return postalCode; }
            set { SetPropertyValue(nameof(PostalCode), ref postalCode, value); }
        }
        public Country Country {
            // This is computed from City on each read and is null when City is unset.
            get { return City?.Country; }
        }
        /// <summary>
        /// This is the other end of Address.Parties; both sides use the association name
        /// Address-Parties.
        /// </summary>
        [Association("Address-Parties")]
        public XPCollection<Address> Addresses {
            get { return GetCollection<Address>(nameof(Addresses)); }
        }
        public string Telephone {
            get { return telephone; }
            set { SetPropertyValue(nameof(Telephone), ref telephone, value); }
        }
        public string Fax {
            get { return fax; }
            set { SetPropertyValue(nameof(Fax), ref fax, value); }
        }
        /// <summary>
        /// On save, the value must match a local-part@domain pattern whose final label has 2 to 6
        /// letters.
        /// </summary>
        [RuleRegularExpression("Party.Email.RuleRegularExpression", DefaultContexts.Save, @"[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,6}")]
        [EditorAlias("HyperLinkStringPropertyEditor")]
        public string Email {
            get { return email; }
            set { SetPropertyValue(nameof(Email), ref email, value); }
        }
        [Size(255), EditorAlias("HyperLinkStringPropertyEditor")]
        public string WebSite {
            get { return webSite; }
            set { SetPropertyValue(nameof(WebSite), ref webSite, value); }
        }
        #region Audit Trail 
        /// <summary>
        /// The audit properties are hidden from every view and read-only in the model, and nothing
        /// in this class assigns them.
        /// </summary>
        [VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false), ModelDefault("AllowEdit", "false")]
        public Employee CreatedBy {
            get { return createdBy; }
            set { SetPropertyValue(nameof(CreatedBy), ref createdBy, value); }
        }
        /// <summary>
        /// DisplayFormat g shows the value as a short date followed by a short time.
        /// </summary>
        [VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false), ModelDefault("AllowEdit", "false"), ModelDefault("DisplayFormat", "g")]
        public DateTime CreatedOn {
            get { return createdOn; }
            set { SetPropertyValue(nameof(CreatedOn), ref createdOn, value); }
        }
        
        [VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false), ModelDefault("AllowEdit", "false")]
        public Employee ChangedBy {
            get { return changedBy; }
            set { SetPropertyValue(nameof(ChangedBy), ref changedBy, value); }
        }
        
        [VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false), ModelDefault("AllowEdit", "false"), ModelDefault("DisplayFormat", "g")]
        public DateTime ChangedOn {
            get { return changedOn; }
            set { SetPropertyValue(nameof(ChangedOn), ref changedOn, value); }
        }
        #endregion
    }
}

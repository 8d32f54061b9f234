/*
 * Persistent country keyed by its own two-character code rather than a generated ID. It has a
 * name, a local name, a phone code and a flag image that is loaded lazily. Code, Name and
 * NameLocal must each be unique. Deletion is refused while any Party references the country.
 * ToString returns the name for display.
 */
using System.Drawing;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Validation;
using DevExpress.Xpo.Metadata;

using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

using Brinerix.Module.Parties;

namespace Brinerix.Module.Geography
{
    /// <summary>
    /// The Code uniqueness rule runs before saving, so a duplicate code gives the message "Country
    /// already exists." instead of a database key violation.
    /// </summary>
    [RuleCombinationOfPropertiesIsUnique("RuleCombinationOfPropertiesIsUnique Country", DefaultContexts.Save, "Code", CustomMessageTemplate = "Country already exists.")]
    [RuleIsReferenced("Country.Delete_LinkedParties", DefaultContexts.Delete, typeof(Party), "Country", InvertResult = true, MessageTemplateMustBeReferenced = "This Country is referenced in Parties.")]
    [NavigationItem("Types")]
    [ImageName("BO_Country_v92")]
    [VisibleInReports(true)]
    [VisibleInDashboards(true)]
    public class Country : XPCustomObject
    {
        private string phoneCode;
        string code;
        string name;
        string nameLocal;

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Code is the primary key and is not generated. It must be assigned, at most 2 characters
        /// long, before the object is saved.
        /// </summary>
        [Key]
        [Size(2)]
        public string Code
        {
            get { return code; }
            set { SetPropertyValue("Code", ref code, value); }
        }

        /// <summary>
        /// Name has no Size attribute, so its column uses XPO's default string length. It must be
        /// non-empty and unique across countries.
        /// </summary>
        [RuleRequiredField("RuleRequiredField for Country.Name", DefaultContexts.Save)]
        [RuleUniqueValue("RuleUniqueValue for Country.Name", DefaultContexts.Save)]
        public string Name
        {
            get { return name; }
            set { SetPropertyValue("Name", ref name, value); }
        }

        /// <summary>
        /// NameLocal is limited to 100 characters, required, and must differ from every other
        /// country's NameLocal.
        /// </summary>
        [Size(100)]
        [RuleRequiredField("RuleRequiredField for Country.NameLocal", DefaultContexts.Save)]
        [RuleUniqueValue("RuleUniqueValue for Country.NameLocal", DefaultContexts.Save)]
        public string NameLocal
        {
            get { return nameLocal; }
            set { SetPropertyValue("NameLocal", ref nameLocal, value); }
        }

        [Size(10)]
        public string PhoneCode
        {
            get { return phoneCode; }
            set { SetPropertyValue("PhoneCode", ref phoneCode, value); }
        }

        /// <summary>
        /// The flag is converted to bytes by ImageValueConverter and stored in an unlimited column.
        /// Delayed means those bytes are fetched only when the getter first runs, so loading a list
        /// of countries does not pull image data.
        /// </summary>
        [ValueConverter(typeof(ImageValueConverter))]
        [Size(SizeAttribute.Unlimited)]
        [Delayed]
        public Image Flag
        {
            // Delayed members keep no backing field; their value lives in XPO's delayed-property
            // storage and is read and written through these helpers.
            get { return GetDelayedPropertyValue<Image>("Flag"); }
            set { SetDelayedPropertyValue<Image>("Flag", value); }
        }

        public Country(Session session) : base(session) { }
        /// <summary>
        /// The parameterless constructor places the object in XPO's default session.
        /// </summary>
        public Country() { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}

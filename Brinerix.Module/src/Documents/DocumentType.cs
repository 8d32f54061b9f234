/*
 * Defines a persistent document type that is listed under the "Types" navigation group and owned
 * by a company. It carries a name and a common name. Save-context rules reject the object when the
 * name, the common name or the company is empty.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

namespace Brinerix.Module.Documents
{
    [NavigationItem("Types")]
    [ImageName("BO_FileAttachment")]
    public class DocumentType : XPObject, IFilteredByCompany
    {
        private string name;
        private string commonName;
        private Company company;

        /// <summary>
        /// Each setter goes through SetPropertyValue, which writes the backing field and raises
        /// change notification so XPO marks the property as modified and saves it.
        /// </summary>
        [RuleRequiredField("RuleRequiredField for DocumentType.Name", DefaultContexts.Save)]
        public string Name
        {
            get { return name; }
            set { SetPropertyValue("Name", ref name, value); }
        }

        [RuleRequiredField("RuleRequiredField for DocumentType.CommonName", DefaultContexts.Save)]
        public string CommonName
        {
            get { return commonName; }
            set { SetPropertyValue("CommonName", ref commonName, value); }
        }

        /// <summary>
        /// Company is hidden from list views but is still required when saving, so it must be set
        /// from a detail view or from code.
        /// </summary>
        [VisibleInListView(false)]
        [RuleRequiredField("RuleRequiredField for DocumentType.Company", DefaultContexts.Save)]
        public Company Company
        {
            get { return company; }
            set { SetPropertyValue("Company", ref company, value); }
        }

        /// <summary>
        /// The parameterless constructor relies on XPO's default session; the session constructor
        /// is the one used when loading from a unit of work.
        /// </summary>
        public DocumentType() { }
        public DocumentType(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}

/*
 * Represents a company document with a code, an optional name, a document type and an attached
 * file kept in the file system. The file's Folder is kept at the company's configured root folder
 * combined with the document type name. It is set again on load and when Company, File or
 * DocumentType changes.
 */
using System.ComponentModel;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base.General;
using FileSystemData.BusinessObjects;
using System.IO;

namespace Brinerix.Module.Documents
{
    [DefaultProperty("Code")]
    [NavigationItem("Brinerix")]
    [ImageName("BO_FileAttachment")]
    public class Document: XPObject, IFilteredByCompany
    {
        private Company company;
        private DocumentType documentType;
        private string code;
        private string name;
        private FileSystemStoreObject file;

        [VisibleInListView(false)]
        [RuleRequiredField("RuleRequiredField for Document.Company", DefaultContexts.Save)]
        public Company Company
        {
            get
            {
                return company;
            }
            set
            {
                SetPropertyValue(nameof(Company), ref company, value);
            }
        }

        [RuleRequiredField("RuleRequiredField for Document.DocumentType", DefaultContexts.Save)]
        public DocumentType DocumentType
        {
            get
            {
                return documentType;
            }
            set
            {
                SetPropertyValue(nameof(DocumentType), ref documentType, value);
            }
        }

        [RuleRequiredField("RuleRequiredField Document.Code", DefaultContexts.Save)]
        public string Code
        {
            get
            {
                return code;
            }
            set
            {
                SetPropertyValue(nameof(Code), ref code, value);
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                SetPropertyValue(nameof(Name), ref name, value);
            }
        }

        [Aggregated]
        public FileSystemStoreObject File
        {
            get
            {
                return file;
            }
            set
            {
                SetPropertyValue(nameof(File), ref file, value);
            }
        }

        /// <summary>
        /// Null unless both the company's RootFolder and the type's Name are set. For example, root
        /// "Docs" with type "Invoices" gives "Docs" and "Invoices" joined by the platform's path
        /// separator.
        /// </summary>
        public string DefaultFolder
        {
            get
            {
                if (Company?.Config?.RootFolder != null && DocumentType?.Name != null)
                {
                    return Path.Combine(Company?.Config?.RootFolder, DocumentType?.Name);
                }
                return null;
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Sets the folder again after loading so that it follows the current configuration and
            // type name.
            if (File != null)
            {
                File.Folder = DefaultFolder;
            }
        }


        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            if (!IsLoading && !IsSaving && !IsDeleted)
            {
                switch (propertyName)
                {
                    // A change of company or file always sets the folder, to null as well if
                    // DefaultFolder cannot be built.
                    case nameof(Company):
                    case nameof(File):
                        if (File != null)
                        {
                            File.Folder = DefaultFolder;
                        }
                        break;
                    case nameof(DocumentType):
                        // Clearing DocumentType leaves the file's current folder as it is; only a
                        // non-null new type moves it.
                        if (DocumentType != null && File != null)
                        {
                            File.Folder = DefaultFolder;
                        }
                        break;
                }
            }
        }

        public Document(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}

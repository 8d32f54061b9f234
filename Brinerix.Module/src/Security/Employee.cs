/*
 * Extends the security user with first and family names, an owning company, a contractor flag,
 * contact details and audit fields. MapInheritance ParentTable stores these columns in the base
 * user table. Both names and the company are required on save, and the email must match a pattern.
 * The audit fields point back to Employee, so each record can name another employee, or itself, as
 * its creator or editor. Unlike Party and Project, the audit fields here are not hidden from
 * lookup list views.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security.Strategy;
using Xafari.Security.Xpo;

namespace Brinerix.Module.Security {
    [VisibleInReports, VisibleInDashboards, NavigationItem,
        MapInheritance(MapInheritanceType.ParentTable)
    ]
    public class Employee : SecuritySystemUser, ICreatedByChangedBy, IFilteredByCompany {
        // Fields...
        private string firstName;
        private string familyName;
        private Company company;
        private bool contractor;
        private string email;
        private string phone;
        private string mobile;
        // Audit Trail properties:
        private Employee createdBy;
        private DateTime createdOn;
        private Employee changedBy;
        private DateTime changedOn;
        public Employee(Session session) : base(session) { }
        /// <summary>
        /// The first name is limited to 100 characters and required on save; FamilyName below
        /// follows the same rule.
        /// </summary>
        [Size(100), RuleRequiredField("RuleRequiredField for Employee.FirstName", DefaultContexts.Save)]
        public string FirstName {
            get { return firstName; }
            set { SetPropertyValue(nameof(FirstName), ref firstName, value); }
        }
        [Size(100), RuleRequiredField("RuleRequiredField for Employee.FamilyName", DefaultContexts.Save)]
        public string FamilyName {
            get { return familyName; }
            set { SetPropertyValue(nameof(FamilyName), ref familyName, value); }
        }

        /// <summary>
        /// The company is required on save, but unlike the other company-filtered types it stays
        /// visible in list views.
        /// </summary>
        [RuleRequiredField("RuleRequiredField for Employee.Company", DefaultContexts.Save)]
        public Company Company {
            get { return company; }
            set { SetPropertyValue(nameof(Company), ref company, value); }
        }
        /// <summary>
        /// A plain stored flag that this class does not read.
        /// </summary>
        public bool Contractor {
            get { return contractor; }
            set { SetPropertyValue(nameof(Contractor), ref contractor, value); }
        }
        /// <summary>
        /// The email uses the same pattern as Party.Email, and it is limited to 100 characters.
        /// </summary>
        [Size(100), EditorAlias("HyperLinkStringPropertyEditor")]
        [RuleRegularExpression("Employee.Email.RuleRegularExpression", DefaultContexts.Save, @"[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,6}")]
        public string Email {
            get { return email; }
            set { SetPropertyValue(nameof(Email), ref email, value); }
        }
        [Size(100)]
        public string Phone {
            get { return phone; }
            set { SetPropertyValue(nameof(Phone), ref phone, value); }
        }
        [Size(100)]
        public string Mobile {
            get { return mobile; }
            set { SetPropertyValue(nameof(Mobile), ref mobile, value); }
        }
        #region Audit Trail
        /// <summary>
        /// This refers back to the Employee type itself, and the value can be left null.
        /// </summary>
        [VisibleInListView(false), VisibleInDetailView(false), ModelDefault("AllowEdit", "false")]
        public Employee CreatedBy {
            get { return createdBy; }
            set { SetPropertyValue(nameof(CreatedBy), ref createdBy, value); }
        }

        /// <summary>
        /// DisplayFormat g shows the value as a short date followed by a short time.
        /// </summary>
        [VisibleInListView(false), VisibleInDetailView(false), ModelDefault("AllowEdit", "false"), ModelDefault("DisplayFormat", "g")]
        public DateTime CreatedOn {
            get { return createdOn; }
            set { SetPropertyValue(nameof(CreatedOn), ref createdOn, value); }
        }

        [VisibleInListView(false), VisibleInDetailView(false), ModelDefault("AllowEdit", "false")]
        public Employee ChangedBy {
            get { return changedBy; }
            set { SetPropertyValue(nameof(ChangedBy), ref changedBy, value); }
        }

        [VisibleInListView(false), VisibleInDetailView(false), ModelDefault("AllowEdit", "false"), ModelDefault("DisplayFormat", "g")]
        public DateTime ChangedOn {
            get { return changedOn; }
            set { SetPropertyValue(nameof(ChangedOn), ref changedOn, value); }
        }
        #endregion
    }
}

/*
 * Seeds the security data once the schema is up to date. It ensures there is an employee account
 * that belongs to an Administrators role marked as administrative. It also ensures a Users role
 * that gets every operation on all types except employees, roles and the security permission
 * objects. Each record is looked up by name before it is created, so running the update again
 * reuses existing rows instead of adding copies. Every change stays in the object space until the
 * single commit at the end.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security.Strategy;
using DevExpress.Data.Filtering;
using Brinerix.Module.Security;
using Xafari.Security.Xpo;
using Xafari.BC;

namespace Brinerix.Module.DatabaseUpdate {
    public class Updater : XafariModuleUpdater {

        public Updater(IObjectSpace objectSpace, Version currentDBVersion)
            : base(objectSpace, currentDBVersion) {
        }

        public override void SafeUpdateDatabaseAfterUpdateSchema() {
            // The inherited update runs first, so whatever it prepares is in place before the
            // employee and role records are queried and changed here.
            base.SafeUpdateDatabaseAfterUpdateSchema();

            //  Migrate user roles:
            // 
            //  Get and modify the Employee
            // 
            Employee employee = ObjectSpace.FindObject<Employee>(new BinaryOperator("UserName", @"EXAMPLE\admin"));
            // A new employee is created only when the lookup by user name finds none; an existing
            // one keeps its stored password and other values.
            if (employee == null) {
                employee = ObjectSpace.CreateObject<Employee>();
                employee.UserName = @"EXAMPLE\admin";
                employee.SetPassword("");
            }

            // 
            //  Get/create and modify the Administrator role
            // 
            XafariSecuritySystemRole roleAdministrator = ObjectSpace.FindObject<XafariSecuritySystemRole>(new BinaryOperator("Name", "Administrators"));
            if (roleAdministrator == null) {
                roleAdministrator = ObjectSpace.CreateObject<XafariSecuritySystemRole>();
                roleAdministrator.Name = "Administrators";
            }
            // This sits outside the null check, so an existing Administrators role is set back to
            // administrative on every update run.
            roleAdministrator.IsAdministrative = true;

            //  
            //  Add roles to Employee
            // 
            employee.Roles.Add(roleAdministrator);

            XafariSecuritySystemRole roleUser = ObjectSpace.FindObject<XafariSecuritySystemRole>(new BinaryOperator("Name", "Users"));
            // The Users role gets the same find-or-create treatment as Administrators, keyed on
            // its Name.
            if (roleUser == null) {
                roleUser = ObjectSpace.CreateObject<XafariSecuritySystemRole>();
                roleUser.Name = "Users";
            }

            //  WorkFlow Permissions: access to all objects
            roleUser.SetTypePermissionsRecursively<object>("Read;Write;Delete;Navigate;Create", SecuritySystemModifier.Allow);

            // User Permissions: 
            // Users have no access to employee and role objects.
            roleUser.SetTypePermissionsRecursively<Employee>("Read;Write;Delete;Navigate;Create", SecuritySystemModifier.Deny);
            // Each operation list is a semicolon-separated set of names. These denials on narrower
            // types come after the allow-all grant on object and cover the same five operations.
            roleUser.SetTypePermissionsRecursively<XafariSecuritySystemRole>("Read;Write;Delete;Navigate;Create", SecuritySystemModifier.Deny);

            // Security Permissions:
            // All actions related to the security system are denied.
            roleUser.SetTypePermissionsRecursively<SecuritySystemTypePermissionsObjectBase>("Read;Write;Delete;Navigate;Create", SecuritySystemModifier.Deny);
            roleUser.SetTypePermissionsRecursively<SecuritySystemTypePermissionsObjectOwner>("Read;Write;Delete;Navigate;Create", SecuritySystemModifier.Deny);

            // Nothing above reaches the database before this call, so an exception earlier in the
            // method leaves the stored users and roles unchanged.
            ObjectSpace.CommitChanges(); //This line persists created object(s).
        }
    }
}

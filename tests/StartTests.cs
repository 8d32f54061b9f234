/*
 * Checks application setup. TestApplication.Create logs on the administrator and loads the Windows
 * pivot module. Logging on an unknown user name throws an exception whose message names that user.
 * Running the updater three times on one named store creates the administrator and the two roles
 * exactly once, with full rights on object and no rights on the security types.
 */
using System;
using System.Linq;
using Brinerix.Module.Security;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security.Strategy;
using Xafari.Security.Xpo;
using Xunit;

namespace Brinerix.Tests {
    public class StartTests {
        [Fact]
        public void J1_SetupLogsOnTheUserAndRefusesAnUnknownOne() {
            var application = TestApplication.Create();
            Assert.Equal(@"EXAMPLE\admin", ((Employee)SecuritySystem.CurrentUser).UserName);
            Assert.Contains(application.Modules, m => m is Soltador.Win.SoltadorWindowsFormsModule);
            // ThrowsAny accepts any exception type; only the message is checked.
            var refused = Assert.ThrowsAny<Exception>(() => TestApplication.LogonAs(application, "nobody"));
            Assert.Contains("nobody", refused.Message);
        }

        [Fact]
        public void J2_UpdaterCreatesAdminAndRolesOnceOnTheSameStore() {
            // A new GUID as the store name keeps the store apart from other tests. Three Create
            // calls run the updater three times, and each Single fails if any object was created
            // twice.
            string store = Guid.NewGuid().ToString();
            TestApplication.Create(store: store);
            TestApplication.Create(store: store);
            var os = TestApplication.Create(store: store).CreateObjectSpace();
            var admin = os.GetObjects<Employee>(CriteriaOperator.Parse("UserName = ?", @"EXAMPLE\admin")).Single();
            var administrators = os.GetObjects<XafariSecuritySystemRole>(CriteriaOperator.Parse("Name = 'Administrators'")).Single();
            Assert.True(administrators.IsAdministrative);
            Assert.Equal(new object[] { administrators }, admin.Roles.Cast<object>());
            var users = os.GetObjects<XafariSecuritySystemRole>(CriteriaOperator.Parse("Name = 'Users'")).Single();
            var allows = users.TypePermissions.ToDictionary(p => p.TargetType, p => new[] { p.AllowRead, p.AllowWrite, p.AllowCreate, p.AllowDelete, p.AllowNavigate });
            // The Users role holds exactly five type permissions: all five rights for object, and
            // none for the four security types (new bool[5] is five false values).
            Assert.Equal(5, allows.Count);
            Assert.Equal(Enumerable.Repeat(true, 5), allows[typeof(object)]);
            foreach (var denied in new[] { typeof(Employee), typeof(XafariSecuritySystemRole), typeof(SecuritySystemTypePermissionsObjectBase), typeof(SecuritySystemTypePermissionsObjectOwner) })
                Assert.Equal(new bool[5], allows[denied]);
        }
    }
}

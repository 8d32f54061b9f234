using System;
using Brinerix.Win;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;

namespace Brinerix.Tests {
    /// <summary>
    /// Builds the application the way the start does: its own class, Setup with the logon user,
    /// each test on a store of its own unless it names one.
    /// </summary>
    static class TestApplication {
        public static BrinerixWindowsFormsApplication Create(string userName = @"EXAMPLE\admin", string store = null) {
            var application = new BrinerixWindowsFormsApplication();
            application.ConnectionString = store ?? Guid.NewGuid().ToString();
            LogonParameters(application).UserName = userName;
            application.Setup();
            return application;
        }

        public static AuthenticationStandardLogonParameters LogonParameters(XafApplication application) =>
            (AuthenticationStandardLogonParameters)((SecurityStrategyComplex)application.Security).Authentication.LogonParameters;

        /// <summary>
        /// Logs off and logs on again as another user, as a user would at the logon window.
        /// </summary>
        public static void LogonAs(XafApplication application, string userName, string password = "") {
            ((SecurityStrategyComplex)application.Security).Logoff();
            LogonParameters(application).UserName = userName;
            LogonParameters(application).Password = password;
            application.Logon();
        }
    }
}

using System;
using DevExpress.ExpressApp.Security;

namespace Brinerix.Win {
    static class Program {
        /// <summary>
        /// Logs on the user named by the first argument, with the second argument as password.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            BrinerixWindowsFormsApplication application = new BrinerixWindowsFormsApplication();
            AuthenticationStandardLogonParameters logon =
                (AuthenticationStandardLogonParameters)((SecurityStrategyComplex)application.Security).Authentication.LogonParameters;
            logon.UserName = args.Length > 0 ? args[0] : "";
            logon.Password = args.Length > 1 ? args[1] : "";
            try {
                application.Setup();
                application.Start();
            }
            catch(Exception e) {
                application.HandleException(e);
            }
        }
    }
}

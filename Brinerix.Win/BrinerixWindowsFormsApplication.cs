using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Win;
using Brinerix.Module;
using Brinerix.Module.Security;
using Brinerix.Module.Win;
using Xafari.Security.Xpo;

namespace Brinerix.Win {
    /// <summary>
    /// The Windows Forms application: the system modules, the Brinerix modules and the security
    /// module, with users of type Employee in Xafari roles.
    /// </summary>
    public class BrinerixWindowsFormsApplication : WinApplication {
        public BrinerixWindowsFormsApplication() {
            ApplicationName = "Brinerix";
            Modules.Add(new DevExpress.ExpressApp.SystemModule.SystemModule());
            Modules.Add(new DevExpress.ExpressApp.Win.SystemModule.SystemWindowsFormsModule());
            Modules.Add(new BrinerixModule());
            Modules.Add(new BrinerixWindowsFormsModule());
            Modules.Add(new SecurityModule());
            Security = new SecurityStrategyComplex(typeof(Employee), typeof(XafariSecuritySystemRole), new AuthenticationStandard());
        }
    }
}

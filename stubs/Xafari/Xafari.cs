// Stand-in for Xafari (application framework extension: modules, security role, module updater): not served by any registry here.
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security.Strategy;
using DevExpress.ExpressApp.Updating;
using DevExpress.Xpo;

namespace Xafari {
    /// <summary>
    /// These module classes only declare the modules they require; unlike the Xafari modules they
    /// stand for, they add no controllers, editors or business classes of their own.
    /// </summary>
    public sealed class XafariModule : ModuleBase { public XafariModule() { RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.SystemModule.SystemModule)); } }
}
namespace Xafari.DockPanels {
    public sealed class XafariDockPanelsModule : ModuleBase { public XafariDockPanelsModule() { RequiredModuleTypes.Add(typeof(XafariModule)); } }
}
namespace Xafari.Editors {
    public sealed class XafariEditorsModule : ModuleBase { public XafariEditorsModule() { RequiredModuleTypes.Add(typeof(XafariModule)); } }
}
namespace Xafari.Editors.Win {
    public sealed class XafariEditorsWinModule : ModuleBase { public XafariEditorsWinModule() { RequiredModuleTypes.Add(typeof(XafariEditorsModule)); } }
}
namespace Xafari.Win {
    public sealed class XafariWinModule : ModuleBase { public XafariWinModule() { RequiredModuleTypes.Add(typeof(XafariModule)); } }
}
namespace Xafari.BC {
    public sealed class XafariBCModule : ModuleBase { public XafariBCModule() { RequiredModuleTypes.Add(typeof(XafariModule)); } }

    // Runs the project's data seeding once the schema is up to date.
    public abstract class XafariModuleUpdater : ModuleUpdater {
        protected XafariModuleUpdater(IObjectSpace objectSpace, Version currentDBVersion) : base(objectSpace, currentDBVersion) { }
        public override void UpdateDatabaseAfterUpdateSchema() {
            base.UpdateDatabaseAfterUpdateSchema();
            SafeUpdateDatabaseAfterUpdateSchema();
        }
        public virtual void SafeUpdateDatabaseAfterUpdateSchema() { }
    }
}
namespace Xafari.BC.Win {
    public sealed class XafariBCWinModule : ModuleBase { public XafariBCWinModule() { RequiredModuleTypes.Add(typeof(XafariBCModule)); } }
}
namespace Xafari.Security.Xpo {
    public sealed class XafariSecurityXpoModule : ModuleBase {
        public XafariSecurityXpoModule() {
            RequiredModuleTypes.Add(typeof(XafariModule));
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Security.SecurityModule));
            AdditionalExportedTypes.Add(typeof(XafariSecuritySystemRole));
        }
    }
    public class XafariSecuritySystemRole : SecuritySystemRole { public XafariSecuritySystemRole(Session session) : base(session) { } }
}
namespace Xafari.Security.Win {
    public sealed class XafariSecurityWinModule : ModuleBase { public XafariSecurityWinModule() { RequiredModuleTypes.Add(typeof(Xpo.XafariSecurityXpoModule)); } }
}
namespace Xafari.BC {
    // Item.CurrentStatus is typed by this enumeration.
    public enum StatusTypes { }
}

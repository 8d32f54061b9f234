// Stand-in for DevExpress XAF (the platform-independent module classes): not served by any registry here.
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.ViewVariantsModule;

namespace DevExpress.ExpressApp.SystemModule {
    public sealed class SystemModule : ModuleBase {
        /// <summary>
        /// This stub declares only these five controllers, far fewer than XAF's SystemModule
        /// registers.
        /// </summary>
        protected override IEnumerable<Type> GetDeclaredControllerTypes() => new[] { typeof(NewObjectViewController), typeof(ShowNavigationItemController), typeof(ObjectMethodActionsViewController), typeof(ModificationsController), typeof(DeleteObjectsViewController) };
    }
}
namespace DevExpress.ExpressApp.Objects {
    /// <summary>
    /// This module and the other constructor-only modules below add nothing but the SystemModule
    /// dependency, while their XAF counterparts also register their own controllers, editors or
    /// model extensions.
    /// </summary>
    public sealed class BusinessClassLibraryCustomizationModule : ModuleBase { public BusinessClassLibraryCustomizationModule() { RequiredModuleTypes.Add(typeof(SystemModule.SystemModule)); } }
}
namespace DevExpress.ExpressApp.Chart {
    public sealed class ChartModule : ModuleBase { public ChartModule() { RequiredModuleTypes.Add(typeof(SystemModule.SystemModule)); } }
}
namespace DevExpress.ExpressApp.CloneObject {
    public sealed class CloneObjectModule : ModuleBase { public CloneObjectModule() { RequiredModuleTypes.Add(typeof(SystemModule.SystemModule)); } }
}
namespace DevExpress.ExpressApp.ConditionalAppearance {
    public sealed class ConditionalAppearanceModule : ModuleBase {
        public ConditionalAppearanceModule() { RequiredModuleTypes.Add(typeof(SystemModule.SystemModule)); }
        protected override IEnumerable<Type> GetDeclaredControllerTypes() => new[] { typeof(AppearanceController) };
    }
}
namespace DevExpress.ExpressApp.Dashboards {
    public sealed class DashboardsModule : ModuleBase { public DashboardsModule() { RequiredModuleTypes.Add(typeof(SystemModule.SystemModule)); } }
}
namespace DevExpress.ExpressApp.Notifications {
    public sealed class NotificationsModule : ModuleBase { public NotificationsModule() { RequiredModuleTypes.Add(typeof(SystemModule.SystemModule)); } }
}
namespace DevExpress.ExpressApp.PivotChart {
    public class PivotChartModuleBase : ModuleBase { public PivotChartModuleBase() { RequiredModuleTypes.Add(typeof(SystemModule.SystemModule)); } }
}
namespace DevExpress.ExpressApp.PivotGrid {
    public sealed class PivotGridModule : ModuleBase { public PivotGridModule() { RequiredModuleTypes.Add(typeof(SystemModule.SystemModule)); } }
}
namespace DevExpress.ExpressApp.ReportsV2 {
    public sealed class ReportsModuleV2 : ModuleBase { public ReportsModuleV2() { RequiredModuleTypes.Add(typeof(SystemModule.SystemModule)); } }
}
namespace DevExpress.ExpressApp.StateMachine {
    public sealed class StateMachineModule : ModuleBase { public StateMachineModule() { RequiredModuleTypes.Add(typeof(SystemModule.SystemModule)); } }
}
namespace DevExpress.ExpressApp.TreeListEditors {
    public class TreeListEditorsModuleBase : ModuleBase { public TreeListEditorsModuleBase() { RequiredModuleTypes.Add(typeof(SystemModule.SystemModule)); } }
}
namespace DevExpress.ExpressApp.ViewVariantsModule {
    public sealed class ViewVariantsModule : ModuleBase {
        public ViewVariantsModule() { RequiredModuleTypes.Add(typeof(SystemModule.SystemModule)); }
        public override void ExtendModelInterfaces(Model.ModelInterfaceExtenders extenders) => extenders.Add<Model.IModelView, IModelViewVariants>();
        protected override IEnumerable<Type> GetDeclaredControllerTypes() => new[] { typeof(ChangeVariantController) };
    }
}
namespace DevExpress.ExpressApp.Security {
    public sealed class SecurityModule : ModuleBase {
        public SecurityModule() {
            RequiredModuleTypes.Add(typeof(SystemModule.SystemModule));
            AdditionalExportedTypes.Add(typeof(Strategy.SecuritySystemUser));
            AdditionalExportedTypes.Add(typeof(Strategy.SecuritySystemRole));
            AdditionalExportedTypes.Add(typeof(Strategy.SecuritySystemTypePermissionObject));
        }
    }
}

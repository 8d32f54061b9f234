// Stand-in for DevExpress XAF validation modules (DevExpress.ExpressApp.Validation): not served by any registry here.
namespace DevExpress.ExpressApp.Validation {
    public sealed class ValidationModule : ModuleBase { public ValidationModule() { RequiredModuleTypes.Add(typeof(SystemModule.SystemModule)); } }
}

namespace DevExpress.ExpressApp.Validation.Win {
    public sealed class ValidationWindowsFormsModule : ModuleBase { public ValidationWindowsFormsModule() { RequiredModuleTypes.Add(typeof(ValidationModule)); } }
}

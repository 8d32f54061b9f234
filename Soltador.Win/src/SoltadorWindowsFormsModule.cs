using System;
using System.ComponentModel;
using DevExpress.ExpressApp;

namespace Soltador.Win {
    /// <summary>
    /// The Windows Forms part of Soltador: the pivot list editor and the grid controllers.
    /// </summary>
    [ToolboxItemFilter("Xaf.Platform.Win")]
    public sealed class SoltadorWindowsFormsModule : ModuleBase {
        public SoltadorWindowsFormsModule() {
            InitializeComponent();
        }

        /// <summary>
        /// The platform-independent Soltador module and the Windows Forms system module are loaded
        /// before this one.
        /// </summary>
        private void InitializeComponent() {
            this.RequiredModuleTypes.Add(typeof(Soltador.SoltadorModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Win.SystemModule.SystemWindowsFormsModule));
        }
    }
}

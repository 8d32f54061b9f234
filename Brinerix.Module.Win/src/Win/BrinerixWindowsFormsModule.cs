/*
 * Declares the Windows Forms module for the application. The constructor fills its list of
 * required modules, and GetRequiredModuleTypesCore adds one more to the list the base returns.
 * Setup points both the shared model difference store and the per-user one at database-backed
 * ModelDifferenceDbStore instances, both tagged "Win" and differing only in their boolean flag.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Updating;
using DevExpress.Persistent.BaseImpl;
using System.ComponentModel;
using Brinerix.Module;

namespace Brinerix.Module.Win
{
    [ToolboxItemFilter("Xaf.Platform.Win")]
    public sealed class BrinerixWindowsFormsModule : DevExpress.ExpressApp.ModuleBase
    {
        private IContainer components = null;

        /// <summary>
        /// The required module list is filled during construction, so it is complete before Setup
        /// runs.
        /// </summary>
        public BrinerixWindowsFormsModule() { InitializeComponent(); }

        /// <summary>
        /// No database updaters are run for this module.
        /// </summary>
        public override IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB)
        {
            return ModuleUpdater.EmptyModuleUpdaters;
        }

        public override void Setup(XafApplication application)
        {
            base.Setup(application);
            // Manage various aspects of the application UI and behavior at the module level.
            application.CreateCustomModelDifferenceStore += Application_CreateCustomModelDifferenceStore;
            application.CreateCustomUserModelDifferenceStore += Application_CreateCustomUserModelDifferenceStore;
        }

        protected override ModuleTypeList GetRequiredModuleTypesCore()
        {
            var requiredModules = base.GetRequiredModuleTypesCore();
            // This dependency is appended to whatever list the base method returns, apart from the
            // modules added in InitializeComponent.
            requiredModules.Add(typeof(Soltador.Win.SoltadorWindowsFormsModule));
            return requiredModules;
        }

        void Application_CreateCustomModelDifferenceStore(object sender, CreateCustomModelDifferenceStoreEventArgs e)
        {
            // The true flag here selects the shared application-level store; the user store below
            // passes false.
            e.Store = new ModelDifferenceDbStore((XafApplication)sender, typeof(ModelDifference), true, "Win");
            // Handled marks the store as supplied, so the application does not create its default
            // store in its place.
            e.Handled = true;
        }

        void Application_CreateCustomUserModelDifferenceStore(object sender, CreateCustomModelDifferenceStoreEventArgs e)
        {
            e.Store = new ModelDifferenceDbStore((XafApplication)sender, typeof(ModelDifference), false, "Win");
            // Same as the shared store handler, so per-user layout changes are also kept in the
            // database rather than in a local file.
            e.Handled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Modules this one depends on, loaded before it.
        /// </summary>
        private void InitializeComponent()
        {
            RequiredModuleTypes.Add(typeof(BrinerixModule));
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Win.SystemModule.SystemWindowsFormsModule));
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Chart.Win.ChartWindowsFormsModule));
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Dashboards.Win.DashboardsWindowsFormsModule));
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.HtmlPropertyEditor.Win.HtmlPropertyEditorWindowsFormsModule));
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Notifications.Win.NotificationsWindowsFormsModule));
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.PivotChart.Win.PivotChartWindowsFormsModule));
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.PivotGrid.Win.PivotGridWindowsFormsModule));
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ReportsV2.Win.ReportsWindowsFormsModuleV2));
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.TreeListEditors.Win.TreeListEditorsWindowsFormsModule));
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Validation.Win.ValidationWindowsFormsModule));
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.FileAttachments.Win.FileAttachmentsWindowsFormsModule));
            RequiredModuleTypes.Add(typeof(Xafari.Win.XafariWinModule));
            RequiredModuleTypes.Add(typeof(Xafari.Security.Win.XafariSecurityWinModule));
            RequiredModuleTypes.Add(typeof(Xafari.Editors.Win.XafariEditorsWinModule));
            RequiredModuleTypes.Add(typeof(Xafari.BC.Win.XafariBCWinModule));
        }
    }
}

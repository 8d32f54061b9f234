/*
 * Hooks the module into the application: it sets how object keys are initialized, supplies the
 * database updater, registers two custom criteria functions and attaches handlers to every object
 * space the application creates. Through those handlers, an object that implements
 * IFilteredByCompany gets the current user's company when another of its properties changes while
 * Company is still empty, and an ICreatedByChangedBy object gets creator and last-editor stamps on
 * each save. The handlers are detached again when the object space is disposed. Type info is
 * customized for calculated aliases and pivoted measurements, and the model gains show-detail-view
 * settings.
 */
using Brinerix.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Updating;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Model;

namespace Brinerix.Module
{
    public sealed class BrinerixModule : ModuleBase  {
        private System.ComponentModel.IContainer components = null;

        public BrinerixModule() {
            InitializeComponent();
            // Oids are assigned in AfterConstruction, so a new object has its key before it is
            // first saved.
            DevExpress.Persistent.BaseImpl.BaseObject.OidInitializationMode = DevExpress.Persistent.BaseImpl.OidInitializationMode.AfterConstruction;
        }

        /// <summary>
        /// The updater is built from the given object space and the version stored in the database,
        /// and it is the only updater this module returns.
        /// </summary>
        public override IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) {
            ModuleUpdater updater = new DatabaseUpdate.Updater(objectSpace, versionFromDB);
            return new ModuleUpdater[] { updater };
        }

        public override void Setup(XafApplication application) {
            base.Setup(application);
            // Handlers are attached to every object space so ownership and audit stamps are
            // applied wherever objects are edited.
            application.ObjectSpaceCreated += Application_ObjectSpaceCreated;
            // The custom criteria functions must be registered before any criteria that use them
            // are parsed.
            DevExpress.Data.Filtering.CriteriaOperator.RegisterCustomFunction(new Helpers.GetMeasurementProperty());
            DevExpress.Data.Filtering.CriteriaOperator.RegisterCustomFunction(new Helpers.GetItemOnTestProperty());
        }

        private void Application_ObjectSpaceCreated(object sender, ObjectSpaceCreatedEventArgs e)
        {
            e.ObjectSpace.ObjectSaving += new EventHandler<ObjectManipulatingEventArgs>(ObjectSpace_ObjectSaving);
            e.ObjectSpace.Disposed += new EventHandler(ObjectSpace_Disposed);
            e.ObjectSpace.ObjectChanged += new EventHandler<DevExpress.ExpressApp.ObjectChangedEventArgs>(ObjectSpace_ObjectChanged);
        }

        void ObjectSpace_ObjectChanged(object sender, DevExpress.ExpressApp.ObjectChangedEventArgs e)
        {
            // Skipping changes to Company itself keeps the reflective set below from re-entering
            // this handler.
            if(e.Object is IFilteredByCompany && e.PropertyName != "Company")
            {
                // Only an empty Company is filled, so a company set explicitly is never replaced
                // by a later change to another property.
                if(((IFilteredByCompany)e.Object).Company == null)
                {
                    // find a Company property
                    System.Reflection.PropertyInfo piComp = e.Object.GetType().GetProperty("Company");
                    if(piComp != null)
                    {
                        System.Reflection.MethodInfo setMethod = piComp.GetSetMethod();
                        // Types whose Company has no public setter, such as a derived alias, are
                        // left alone.
                        if(setMethod != null)
                        {

                            Security.Employee user = (Security.Employee)SecuritySystem.CurrentUser;
                            // The current user is brought into this object space, so the assigned
                            // company belongs to the same session as the object.
                            Security.Employee objectSpaceUser = ((IObjectSpace)sender).GetObject(user);

                            // When the user is not found in this object space, Company is set to
                            // null, the object stays unassigned, and the next property change
                            // tries again.
                            setMethod.Invoke(e.Object, new object[] { objectSpaceUser != null ? objectSpaceUser.Company : null });

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the handlers so a disposed object space is not kept alive by the module.
        /// </summary>
        private void ObjectSpace_Disposed(object sender, EventArgs e)
        {
            IObjectSpace objectSpace = (IObjectSpace)sender;
            // Delegates compare equal by target and method, so these new delegates remove the ones
            // added when the object space was created.
            objectSpace.ObjectSaving -= new EventHandler<ObjectManipulatingEventArgs>(ObjectSpace_ObjectSaving);
            objectSpace.Disposed -= new EventHandler(ObjectSpace_Disposed);
            objectSpace.ObjectChanged -= new EventHandler<DevExpress.ExpressApp.ObjectChangedEventArgs>(ObjectSpace_ObjectChanged);
        }

        private void ObjectSpace_ObjectSaving(object sender, ObjectManipulatingEventArgs e)
        {
            IObjectSpace os = (IObjectSpace)sender;
            // Objects that do not implement the audit interface are saved without stamps.
            if(e.Object is ICreatedByChangedBy)
            {
                // The user is loaded into the saving object space, so the audit references stay in
                // one session.
                Security.Employee user = os.GetObjectByKey<Security.Employee>(SecuritySystem.CurrentUserId);
                ICreatedByChangedBy item = (ICreatedByChangedBy)e.Object;
                // IsNewObject tells a first save from later ones, so the creation stamps are
                // written once and the change stamps on every save.
                if(os.IsNewObject(e.Object))
                {
                    // Creation stamps are written only on the first save. Every save updates the
                    // change stamps.
                    item.CreatedBy = user;
                    // DateTime.Now is local time, and it is read separately here and for
                    // ChangedOn, so on a first save CreatedOn and ChangedOn can differ by a few
                    // ticks.
                    item.CreatedOn = DateTime.Now;
                }
                item.ChangedBy = user;
                item.ChangedOn = DateTime.Now;
            }
        }

        public override void CustomizeTypesInfo(DevExpress.ExpressApp.DC.ITypesInfo typesInfo) {
            base.CustomizeTypesInfo(typesInfo);
            // Calculated persistent aliases must be set up before the pivoted measurement
            // properties are prepared.
            DevExpress.ExpressApp.Xpo.CalculatedPersistentAliasHelper.CustomizeTypesInfo(typesInfo);
            PivotedMeasurements.PrepareProperties(typesInfo);
        }

        public override void ExtendModelInterfaces(ModelInterfaceExtenders extenders) {
            base.ExtendModelInterfaces(extenders);
            // Adds show-detail-view settings to each list view node in the model and a default for
            // them to the views node.
            extenders.Add<IModelListView, Controllers.IModelShowDetailView>();
            extenders.Add<IModelViews, Controllers.IModelDefaultShowDetailView>();
        }

        protected override DevExpress.ExpressApp.ModuleTypeList GetRequiredModuleTypesCore()
        {
            ModuleTypeList requiredModules = base.GetRequiredModuleTypesCore();
            // Soltador's module is required on top of the framework and library modules listed in
            // InitializeComponent.
            requiredModules.Add(typeof(Soltador.SoltadorModule));
            return requiredModules;
        }

        protected override void Dispose(bool disposing) {
            // The designer container is disposed only on explicit disposal, not when called from a
            // finalizer.
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Exports persistent types from the business class library and lists the framework and
        /// Xafari modules that must load with this one.
        /// </summary>
        private void InitializeComponent() {
            AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.ModelDifference));
            AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.ModelDifferenceAspect));
            this.AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.BaseObject));
            this.AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.AuditDataItemPersistent));
            this.AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.AuditedObjectWeakReference));
            this.AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.Analysis));
            this.AdditionalExportedTypes.Add(typeof(DevExpress.Persistent.BaseImpl.HCategory));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.SystemModule.SystemModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Objects.BusinessClassLibraryCustomizationModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Chart.ChartModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.CloneObject.CloneObjectModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ConditionalAppearance.ConditionalAppearanceModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Dashboards.DashboardsModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Notifications.NotificationsModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.PivotChart.PivotChartModuleBase));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.PivotGrid.PivotGridModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ReportsV2.ReportsModuleV2));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.StateMachine.StateMachineModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.TreeListEditors.TreeListEditorsModuleBase));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Validation.ValidationModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ViewVariantsModule.ViewVariantsModule));
            this.RequiredModuleTypes.Add(typeof(Xafari.XafariModule));
            this.RequiredModuleTypes.Add(typeof(Xafari.DockPanels.XafariDockPanelsModule));
            this.RequiredModuleTypes.Add(typeof(Xafari.BC.XafariBCModule));
            this.RequiredModuleTypes.Add(typeof(Xafari.Editors.XafariEditorsModule));
            this.RequiredModuleTypes.Add(typeof(Xafari.Security.Xpo.XafariSecurityXpoModule));
        }
    }
}

/*
 * Module that ties the pieces together: it requires the System, Security and ConditionalAppearance
 * modules and returns the database updater. It extends every model member with a default-width
 * setting and adds the generator updater that applies it. It also registers itself as a node
 * updater for collection nodes, moving KeyProperty and KeyValueSource values stored on a
 * collection node onto its AllowedKeys node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using Soltador.Model;
using Soltador.Editors;

namespace Soltador {
    public sealed class SoltadorModule :
        ModuleBase,
        IModelNodeUpdater<ISoltadorPivotCollectionNode> {

        public SoltadorModule() {
            InitializeComponent();
        }

        #region IModuleUpdater

        public override IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) {
            // A new updater is built for each call with the object space and the version read from
            // the database.
            ModuleUpdater updater = new DatabaseUpdate.Updater(objectSpace, versionFromDB);
            return new ModuleUpdater[] { updater };
        }
        #endregion

        public override void Setup(XafApplication application) {
            base.Setup(application);
            // Manage various aspects of the application UI and behavior at the module level.
        }

        #region IModelExtender

        public override void ExtendModelInterfaces(ModelInterfaceExtenders extenders) {
            base.ExtendModelInterfaces(extenders);
            // Required by ModelDefaultWidthNodeUpdater, which casts every model member to
            // IModelClassMemberDefaultWidth.
            extenders.Add<IModelMember, IModelClassMemberDefaultWidth>();
        }

        #endregion

        public override void AddGeneratorUpdaters(ModelNodesGeneratorUpdaters updaters) {
            base.AddGeneratorUpdaters(updaters);
            // Runs ModelDefaultWidthNodeUpdater whenever list view columns are generated.
            updaters.Add(new ModelDefaultWidthNodeUpdater());
        }

        public override void AddModelNodeUpdaters(IModelNodeUpdaterRegistrator updaterRegistrator) {
            base.AddModelNodeUpdaters(updaterRegistrator);
            // Registers this module so UpdateNode runs for each collection node when model
            // differences are loaded.
            updaterRegistrator.AddUpdater(this);
        }
        public void UpdateNode(ISoltadorPivotCollectionNode node, IModelApplication application) {
            //Compatibility with XAF 16.1
            foreach(var attr in new string[] { "KeyProperty", "KeyValueSource" }) {
                // Example: a collection node with KeyProperty "Region" ends with
                // AllowedKeys.KeyProperty "Region" and no value on the collection node; names
                // without a stored value are left alone.
                if(node.HasValue(attr)) {
                    node.AllowedKeys.SetValue(attr, node.GetValue<String>(attr));
                    node.ClearValue(attr);
                }
            }
        }
        protected override void Dispose(bool disposing) {
            // Disposes designer components only on explicit disposal and when any exist.
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// ConditionalAppearanceModule supplies the AppearanceController that
        /// SoltadorPivotCollectionViewController subscribes to.
        /// </summary>
        private void InitializeComponent() {
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.SystemModule.SystemModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Security.SecurityModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ConditionalAppearance.ConditionalAppearanceModule));
        }
        #endregion
    }
}

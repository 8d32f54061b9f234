using System;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.XtraEditors;

namespace Brinerix.Module.Controllers {
    /// <summary>
    /// Base class for mask change controllers.
    /// </summary>
    public class ChangeMaskControllerBase : ObjectViewController<DevExpress.ExpressApp.DetailView, IMasksProvider> {
        /// <summary>
        /// The object whose MaskChanged event was subscribed to. It is kept so the handler can be
        /// removed from that object even after CurrentObject has moved on.
        /// </summary>
        private object formerCurrentObject;
        /// <summary>
        /// Prevents reentrance when updating the controller.
        /// </summary>
        private bool noReentrancyFlag;

        protected override void OnActivated() {
            base.OnActivated();
            View.CurrentObjectChanged += new EventHandler(View_CurrentObjectChanged);
            View.ControlsCreated += new EventHandler(View_ControlsCreated);
        }

        /// <summary>
        /// Unsubscribes before subscribing so that recreating the controls never attaches the
        /// handler twice.
        /// </summary>
        void View_ControlsCreated(object sender, EventArgs e) {
            UnsubscribeMaskChanged();
            SubscribeMaskChange();
            UpdateMaskSettings();
        }

        /// <summary>
        /// Subscribes to MaskChanged event.
        /// </summary>
        void SubscribeMaskChange() {
            if (View.CurrentObject != null) {
                formerCurrentObject = View.CurrentObject;
                ((IMasksProvider)formerCurrentObject).MaskChanged += new EventHandler(ChangeMaskControllerBase_MaskChanged);
            }
        }

        /// <summary>
        /// Unsubscribes from MaskChanged event of the former current object.
        /// </summary>
        void UnsubscribeMaskChanged() {
            if (formerCurrentObject != null) {
                ((IMasksProvider)formerCurrentObject).MaskChanged -= new EventHandler(ChangeMaskControllerBase_MaskChanged);
            }
        }

        /// <summary>
        /// Called whenever the CurrentObject changes in view.
        /// </summary>
        void View_CurrentObjectChanged(object sender, EventArgs e) {
            UnsubscribeMaskChanged();
            // With no current object nothing is subscribed and the masks are left as they were.
            if (View.CurrentObject != null) {
                SubscribeMaskChange();
                UpdateMaskSettings();
            }
        }
        /// <summary>
        /// Handles MaskChanged event.
        /// </summary>
        void ChangeMaskControllerBase_MaskChanged(object sender, EventArgs e) {
            UpdateMaskSettings();
        }

        /// <summary>
        /// Updates mask settings for each control in the view.
        /// </summary>
        void UpdateMaskSettings() {
            // Returns at once when called again during LoadModel below.
            if (noReentrancyFlag) return;
            var obj = View.CurrentObject;
            if (obj != null) {
                Dictionary<string, MaskInfo> masks = ((IMasksProvider)obj).Masks;
                // Each key is a control id and each value is the mask for that control.
                foreach( var p in masks ){
                    SetControlMaskSettings(p.Key, p.Value);
                }
                // This operation makes considerable changes to editors on the view.
                // Using a flag to avoid any recursive problems leading to performance degradation. 
                noReentrancyFlag = true;
                try {
                    View.LoadModel(true);
                } finally {
                    noReentrancyFlag = false;
                }
            }
        }

        /// <summary>
        /// Sets the mask settings for the given control.
        /// </summary>
        /// <param name="id">Control id.</param>
        /// <param name="mask">Mask</param>
        /// <param name="view">Detail view.</param>
        protected virtual void SetControlMaskSettings(string id, MaskInfo mask, DevExpress.ExpressApp.DetailView view = null) {

        }

        /// <summary>
        /// Detaches all handlers so the view and the current object no longer call into this
        /// controller.
        /// </summary>
        protected override void OnDeactivated() {
            base.OnDeactivated();
            View.ControlsCreated -= new EventHandler(View_ControlsCreated);
            View.CurrentObjectChanged -= new EventHandler(View_CurrentObjectChanged);
            UnsubscribeMaskChanged();
        }
    }
}

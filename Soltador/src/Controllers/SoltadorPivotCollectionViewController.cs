/*
 * Attaches this editor family's handlers to the frame's appearance controller while a list view is
 * shown by an ISoltadorPivotEditor, and registers the SoltadorPivot model extension for list
 * views. OnActivated subscribes and OnDeactivated unsubscribes the same handlers. The controller
 * instance in the field is shared between the two, so deactivation must follow activation.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Validation;
using Soltador.Editors;
using Soltador.Model;

namespace Soltador.Controllers {
    /// <summary>
    /// Works only for list views shown by an ISoltadorPivotEditor.
    /// </summary>
    public class SoltadorPivotCollectionViewController :
        ViewController<ListView>, IModelExtender {

        /// <summary>
        /// The frame's AppearanceController, kept so OnDeactivated detaches from the same instance
        /// that OnActivated subscribed to.
        /// </summary>
        AppearanceController appearanceController;

        #region IModelExtender implementation

        /// <summary>
        /// Explicit IModelExtender implementation, so XAF reaches it through the interface while
        /// building model interfaces, not through the class.
        /// </summary>
        void IModelExtender.ExtendModelInterfaces(ModelInterfaceExtenders extenders) {
            // Gives every list view a SoltadorPivot settings node.
            extenders.Add<IModelListView, ISoltadorPivotRootNode>();
        }

        #endregion

        protected override void OnActivated() {
            base.OnActivated();
            // Views whose editor is not an ISoltadorPivotEditor get no subscriptions, and the
            // field stays unassigned.
            if(View.Editor is ISoltadorPivotEditor) {
                // Access and customize the target View.
                appearanceController = Frame.GetController<AppearanceController>();
                // GetController can return null when the frame has no AppearanceController;
                // subscribing is skipped then.
                if(appearanceController != null) {

                    appearanceController.CollectAppearanceRules +=
                        AppearanceController_CollectAppearanceRules;
                    appearanceController.CustomApplyAppearance +=
                        AppearanceController_CustomApplyAppearance;
                }
            }
        }

        void AppearanceController_CustomApplyAppearance(object sender, ApplyAppearanceEventArgs e) {
        }

        void AppearanceController_CollectAppearanceRules(object sender, CollectAppearanceRulesEventArgs e) {
        }

        /// <summary>
        /// Detaching here keeps handlers from piling up on the appearance controller when the view
        /// is activated again.
        /// </summary>
        protected override void OnDeactivated() {
            if(appearanceController != null) {
                appearanceController.CollectAppearanceRules -= AppearanceController_CollectAppearanceRules;
                appearanceController.CustomApplyAppearance -= AppearanceController_CustomApplyAppearance;
            }
            base.OnDeactivated();
        }
    }
}

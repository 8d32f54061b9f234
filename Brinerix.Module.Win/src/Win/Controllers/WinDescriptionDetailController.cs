/*
 * Fills a detail view's editor tooltips from the Description of the edited value when that value
 * implements IHasDescription. After the controls are created, the layout container is given a
 * tooltip controller if it lacks one, and its BeforeShow event is hooked. Each editor control
 * directly in the container then shares that controller. BeforeShow replaces the tooltip text with
 * the description and cancels tooltips that end up empty or only a single space.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Layout;
using DevExpress.XtraLayout;
using DevExpress.Utils;

namespace Brinerix.Module.Win.Controllers
{
    public class WinDescriptionDetailController : ViewController<DetailView>
    {
        private WinLayoutManager layoutManager = null;

        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
            layoutManager = (WinLayoutManager)View.LayoutManager;
            if (layoutManager.Container.ToolTipController == null)
            {
                layoutManager.Container.ToolTipController = new ToolTipController();
            }
            layoutManager.Container.ToolTipController.BeforeShow += ToolTipController_BeforeShow;
            // Only direct children of the layout container are visited, and only editor controls
            // are changed.
            foreach (var ctrl in layoutManager.Container.Controls)
            {
                if (ctrl is DevExpress.XtraEditors.BaseEdit)
                {
                    var editCtrl = ((DevExpress.XtraEditors.BaseEdit)ctrl);
                    editCtrl.ToolTipController = layoutManager.Container.ToolTipController;
                    if (string.IsNullOrEmpty(editCtrl.ToolTip))
                    {
                        // A one-space placeholder gives editors without their own tooltip some
                        // tooltip text. BeforeShow later replaces it or hides it.
                        editCtrl.ToolTip = " ";
                    }
                }
            }
        }

        void ToolTipController_BeforeShow(object sender, ToolTipControllerShowEventArgs e)
        {
            var control = e.SelectedObject as DevExpress.XtraEditors.BaseEdit;
            if (control != null)
            {
                if (control.EditValue is IHasDescription)
                {
                    // A null description becomes "", which the check below then suppresses.
                    e.ToolTip = ((IHasDescription)control.EditValue).Description ?? "";
                }

                // Both an empty text and the placeholder space count as having no tooltip.
                if (e.ToolTip == "" || e.ToolTip == " ")
                {
                    e.Show = false;
                }
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            // The handler is removed only when the container and its tooltip controller still
            // exist, and only then is the layout manager cleared.
            if (layoutManager != null && layoutManager.Container != null && layoutManager.Container.ToolTipController != null)
            {
                layoutManager.Container.ToolTipController.BeforeShow -= ToolTipController_BeforeShow;
                layoutManager = null;
            }
        }
    }
}

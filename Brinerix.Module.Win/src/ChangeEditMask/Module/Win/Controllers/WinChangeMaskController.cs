/*
 * Writes a mask into the detail view model's item with the given id, taking the property editor
 * type from the mask's value type and turning the mask's read-only flag into the item's edit
 * setting.
 */
#pragma warning disable 1591
using System.Collections.Generic;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using Brinerix.Module;
using Brinerix.Module.Controllers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;

namespace ChangeEditMask.Module.Win.Controllers
{
    public class WinChangeMaskController : ChangeMaskControllerBase
    {
        protected override void SetControlMaskSettings(string id, MaskInfo mask, DevExpress.ExpressApp.DetailView view = null)
        {
            // Uses the detail view passed in when there is one, and the controller's own view
            // otherwise.
            var detailView = view != null ? view : View;

            var detailViewItem = detailView.Model.Items[id];

            detailViewItem.SetValue("PropertyEditorType", WinMaskProviderHelper.GetEditor(mask));
            detailViewItem.SetValue("EditMask", mask.Mask);
            detailViewItem.SetValue("AllowEdit", !mask.ReadOnly);

            // The predefined values are written only when lookups exist, so items without lookups
            // keep whatever list they already had.
            if (mask.Lookups != null && mask.Lookups.Count > 0)
            {
                // Lookups such as ["A", "B"] become the single string "A;B".
                detailViewItem.SetValue("PredefinedValues", string.Join(";", (IEnumerable<string>)mask.Lookups));
            }
        }
  
    }
}

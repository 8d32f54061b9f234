/*
 * For list views shown in the pivot editor, gives each pivot column whose key is a PropertyType a
 * cell editor built from that property type's mask, data type and lookup values. The pivot's key
 * criteria come from the current-user filter for the row type. Both handlers are attached on
 * activation and removed on deactivation. Column editors are assigned in the controls-created
 * handler, because the grid and its columns exist only after the view's controls are created.
 */
using System;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraEditors.Repository;
using Brinerix.Module.Core;
using DevExpress.XtraGrid.Columns;
using Soltador;
using DevExpress.Xpo;
using Soltador.Win.Editors;

namespace Brinerix.Module.Win.Controllers
{
    public class WinListPivotedPropertyMaskController : ObjectViewController<ListView, IPivotedPropertyMaskProvider>
    {
        protected override void OnActivated()
        {
            View.ControlsCreated += View_ControlsCreated;
            var pivot = View.Editor as SoltadorPivot;
            if (pivot != null)
            {
                pivot.PivotKeyCriteria += Editor_PivotKeyCriteria;
            }
            base.OnActivated();
        }

        void Editor_PivotKeyCriteria(object sender, SoltadorPivot.PivotKeyCriteriaEventArgs e)
        {
            // The criteria depend only on the row type the pivot asks about.
            e.Criteria = CurrentUserFilterHelper.Filter(e.RowType);
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            View.ControlsCreated -= View_ControlsCreated;
            var pivot = View.Editor as SoltadorPivot;
            if (pivot != null)
            {
                pivot.PivotKeyCriteria -= Editor_PivotKeyCriteria;
            }
        }

        void View_ControlsCreated(object sender, EventArgs e)
        {
            if (View.Editor is SoltadorPivot)
            {
                var pivot = (SoltadorPivot)View.Editor;
                var gridView = pivot.GridView;
                foreach (GridColumn col in gridView.Columns)
                {
                    ColumnInfo colInfo;
                    // Columns without mapped property info, or whose key is not a PropertyType,
                    // keep their default editor.
                    if (pivot.GetProperty(col, out colInfo))
                    {
                        if (colInfo.KeyValue is PropertyType)
                        {
                            var propertyType = (PropertyType)colInfo.KeyValue;
                            // The lookup objects are reduced to their Value strings, and the mask
                            // is built as editable, so every pivoted cell is editable.
                            col.ColumnEdit = WinMaskProviderHelper.GetRepositoryItem(
                                new MaskInfo(propertyType.Mask, propertyType.DataType.SystemType, propertyType.Lookups.Select(l => l.Value).ToList(), false));
                        }
                    }
                }
            }
        }
    }
}

/*
 * Shows a hover tooltip on list grid cells whose value implements IHasDescription, using that
 * object's Description as the text. OnActivated creates a ToolTipController and wires its
 * GetActiveObjectInfo event. OnViewControlsCreated then assigns it to the grid, so activation has
 * to come first for the controller to exist. OnDeactivated unhooks and disposes the controller.
 */
using System;
using Brinerix.Module;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Core;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Utils;
using DevExpress.XtraEditors.Container;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace Brinerix.Module.Win.Controllers {
    public class WinDescriptionController : ObjectViewController<ListView, Object> {
        private ToolTipController tooltipController;
        protected override void OnActivated() {
            base.OnActivated();
            tooltipController = new ToolTipController();
            tooltipController.GetActiveObjectInfo += tooltipController_GetActiveObjectInfo;
        }
        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
            var gridListEditor = View.Editor as GridListEditor;
            if(gridListEditor != null) {
                // Only views shown by a GridListEditor get the tooltip; other list editors never
                // route hover queries to this controller.
                gridListEditor.Grid.ToolTipController = tooltipController;
            }
        }
        private void tooltipController_GetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e) {
            if(!(e.SelectedControl is DevExpress.XtraGrid.GridControl)) return;
            // GetViewAt returns the view under the mouse, which may be a non-grid view, so the
            // cast filters those out.
            var gridView = ((DevExpress.XtraGrid.GridControl)e.SelectedControl).GetViewAt(e.ControlMousePosition) as GridView;
            if(gridView == null) return;
            GridHitInfo hitInfo = gridView.CalcHitInfo(e.ControlMousePosition);
            // Gives up unless the mouse is over a data cell whose column type implements
            // IHasDescription.
            if(hitInfo.HitTest != GridHitTest.RowCell || hitInfo.Column == null || !typeof(IHasDescription).IsAssignableFrom(hitInfo.Column.ColumnType)) return;
            var hasDescription = gridView.GetRowCellValue(hitInfo.RowHandle, hitInfo.Column) as IHasDescription;
            // A cell in such a column can still hold null, and then no tooltip is shown.
            if(hasDescription == null) return;
            // The item key identifies the exact cell, for example row 3 of field Status gives
            // "RowCell_3_Status", so the controller can tell one cell's tooltip from another's.
            object toolTipItem = string.Format("{0}_{1}_{2}", hitInfo.HitTest.ToString(), hitInfo.RowHandle.ToString(), hitInfo.Column.FieldName);
            e.Info = new ToolTipControlInfo(toolTipItem, hasDescription.Description);
        }
        protected override void OnDeactivated() {
            base.OnDeactivated();
            if(tooltipController != null) {
                // Unhooking the handler before disposing and dropping the reference stops a grid
                // that still holds the controller from calling back into this instance.
                tooltipController.GetActiveObjectInfo -= tooltipController_GetActiveObjectInfo;
                tooltipController.Dispose();
                tooltipController = null;
            }
        }
    }
}

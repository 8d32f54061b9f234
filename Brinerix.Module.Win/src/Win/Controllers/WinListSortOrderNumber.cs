/*
 * Makes the grid column bound to "OrderNumber" sort by its underlying value instead of its display
 * text. This is set each time the list view's grid controls are created. Views without a
 * GridListEditor, or without that column, are left unchanged.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Brinerix.Module.Win;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraGrid;

namespace Brinerix.Module.Win.Controllers {
    public class WinListSortOrderNumber : ViewController<ListView> {
        private GridView gridView;

        protected override void OnActivated() {
            View.ControlsCreated += View_ControlsCreated;
            base.OnActivated();
        }

        protected override void OnDeactivated() {
            base.OnDeactivated();
            View.ControlsCreated -= View_ControlsCreated;
        }

        void View_ControlsCreated(object sender, EventArgs e) {
            var gridListEditor = View.Editor as GridListEditor;
            if(gridListEditor != null) {
                gridView = gridListEditor.GridView;
                var column = gridView.Columns.ColumnByFieldName("OrderNumber");
                if (column != null)
                {
                    // Value sorting orders 2 before 10, whereas text sorting would put "10" before
                    // "2".
                    column.SortMode = ColumnSortMode.Value;
                }
            }
        }
    }
}

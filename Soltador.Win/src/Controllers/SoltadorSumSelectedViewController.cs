/*
 * Makes grid total summaries show the sum of the selected rows only, for list views whose objects
 * implement ISoltadorDisplaySumSelected. When the view's controls are created and the editor is a
 * GridListEditor, the grid view is kept in a field and three handlers are hooked: custom summary
 * calculation, view selection change and cell value change. The last two only ask the grid to
 * recompute its totals, which runs the custom summary handler again over the current selection.
 * OnViewControlsDestroying removes the same handlers.
 */
using System;
using System.Linq;
using DevExpress.ExpressApp;
using System.ComponentModel;
using DevExpress.ExpressApp.Actions;
using DevExpress.Data;
using Soltador.Controllers;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid;
using DevExpress.Xpo;

namespace Soltador.Win.Controllers {
    /// <summary>
    /// Total summaries show the sum of the selected rows only, for object types that implement
    /// ISoltadorDisplaySumSelected.
    /// </summary>
    public class SoltadorSumSelectedViewController : ViewController<ListView> {
        private GridView gridView;

        public SoltadorSumSelectedViewController() {
            // The controller only activates for list views of this interface type, so other list
            // views keep their normal totals.
            TargetObjectType = typeof(ISoltadorDisplaySumSelected);
        }

        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
            GridListEditor editor = View.Editor as GridListEditor;
            if (editor != null) {
                // The grid view is kept because the handlers below have no editor to hand; with
                // any other editor it stays null and no handler is attached.
                gridView = editor.GridView;
                gridView.CustomSummaryCalculate += GridView_CustomSummaryCalculate;
                View.SelectionChanged           += View_SelectionChanged;
                gridView.CellValueChanged       += GridView_CellValueChanged;
            }
        }

        void GridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            gridView.UpdateTotalSummary();
        }

        void View_SelectionChanged(object sender, EventArgs e)
        {
            gridView.UpdateTotalSummary();
        }

        protected override void OnViewControlsDestroying()
        {
            if (gridView != null)
            {
                gridView.CustomSummaryCalculate -= GridView_CustomSummaryCalculate;
                gridView.CellValueChanged       -= GridView_CellValueChanged;
            }
            // This is outside the null check, and removing a handler that was never added has no
            // effect.
            View.SelectionChanged -= View_SelectionChanged;
            base.OnViewControlsDestroying();
        }

        void GridView_CustomSummaryCalculate(object sender, DevExpress.Data.CustomSummaryEventArgs e) {
            // All the work is done at the Start phase, which then marks the total as ready.
            if (e.SummaryProcess != CustomSummaryProcess.Start)
                return;

            decimal sum = new decimal();
            GridColumnSummaryItem summaryItem = e.Item as GridColumnSummaryItem;
            if (summaryItem == null)
                return;

            GridColumn column = gridView.Columns.ColumnByFieldName(summaryItem.FieldName);

            // An empty summary format borrows the column's format string, wrapping a bare
            // specifier: "n2" becomes "{0:n2}", while an empty column format stays empty.
            if (summaryItem.DisplayFormat == "") {
                // This should be set from the GridColumn instead of requiring application developer to set it
                var displayFormat = column.DisplayFormat.FormatString;
                if (!displayFormat.Contains("{0:") && displayFormat != string.Empty)
                    displayFormat = "{0:" + displayFormat + "}";

                summaryItem.DisplayFormat = displayFormat;
            }

            // Each selected object is cast to XPBaseObject, and an empty selection gives a total
            // of 0. Unbound columns are read through the grid row found for the object, bound ones
            // from the object's member, and a null value converts to 0.
            foreach (XPBaseObject currentObj in View.SelectedObjects) {
                // If the column provides value not as a property it is provided from event so must read it from the IDS
                 if (column.UnboundType != UnboundColumnType.Bound)
                     sum += Convert.ToDecimal(gridView.GetRowCellValue(gridView.FindRow(currentObj), column));
                else
                    sum += Convert.ToDecimal(currentObj.GetMemberValue(summaryItem.FieldName));
            }

            e.TotalValue = sum;
            e.TotalValueReady = true;
        }
    }
}

namespace Soltador.Win.Controllers {
    using System;
    using DevExpress.ExpressApp;
    using DevExpress.ExpressApp.Xpo;
    using System.ComponentModel;
    using DevExpress.ExpressApp.Editors;
    using DevExpress.XtraEditors;
    using DevExpress.Utils.Menu;
    using DevExpress.XtraGrid.Menu;
    using DevExpress.XtraGrid;
    using DevExpress.ExpressApp.Win.Editors;
    using System.Windows.Forms;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.ExpressApp.TreeListEditors.Win;
    using DevExpress.XtraTreeList;
    using DevExpress.XtraTreeList.Menu;
    using DevExpress.ExpressApp.Model;
    using DevExpress.ExpressApp.Model.Core;
    using ListView = DevExpress.ExpressApp.ListView;

    public class FeaturesListViewController : ViewController<ListView> {
        /// <summary>
        /// Holds the active editor from ShownEditor so HiddenEditor can detach the key handler from
        /// that same editor.
        /// </summary>
        private BaseEdit editorCopyBecauseHideDoesNotGetReferenceToIt;

        /// <summary>
        /// Handlers are removed here and null checks are made because the controls may never have
        /// been created.
        /// </summary>
        protected override void OnDeactivated() {
            var gridListEditor = View.Editor as GridListEditor;

            if (gridListEditor != null && gridListEditor.GridView != null)
            {
                gridListEditor.GridView.PopupMenuShowing -= GridView_PopupMenuShowing;
                gridListEditor.GridView.KeyDown        -= GridView_KeyDown;

                gridListEditor.GridView.ShownEditor    -= GridView_ShownEditor;
                gridListEditor.GridView.HiddenEditor   -= GridView_HiddenEditor;
            }
            TreeListEditor treeListEditor = View.Editor as TreeListEditor;
            if (treeListEditor != null && treeListEditor.TreeList != null)
                treeListEditor.TreeList.PopupMenuShowing -= TreeList_PopupMenuShowing;


            base.OnDeactivated();
        }

        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
            var gridListEditor = View.Editor as GridListEditor;
            if (gridListEditor != null) {
                gridListEditor.GridView.PopupMenuShowing += GridView_PopupMenuShowing;
                gridListEditor.GridView.KeyDown += GridView_KeyDown;
                gridListEditor.GridView.ShownEditor += GridView_ShownEditor;
                gridListEditor.GridView.HiddenEditor += GridView_HiddenEditor;
                // Row focus does not move on its own, so copying a cell and row navigation keep to
                // the focused row.
                gridListEditor.GridView.OptionsNavigation.AutoMoveRowFocus = false;
                gridListEditor.GridView.OptionsView.ColumnHeaderAutoHeight = DevExpress.Utils.DefaultBoolean.False;
                gridListEditor.GridView.OptionsBehavior.ImmediateUpdateRowPosition = false; // FormView is messing rows without this
                

            }

            var treeListEditor = View.Editor as TreeListEditor;
            if (treeListEditor != null)
                treeListEditor.TreeList.PopupMenuShowing += TreeList_PopupMenuShowing;
        }

        // View in Memory Grid might have dozens of this handles at any time 
        private void GridView_HiddenEditor(object sender, EventArgs e)
        {
            // Assumes ShownEditor ran first; the field is cleared so a hidden editor is not kept
            // alive.
            editorCopyBecauseHideDoesNotGetReferenceToIt.KeyDown -= ActiveEditor_KeyDown;
            editorCopyBecauseHideDoesNotGetReferenceToIt = null;
        }

        private void GridView_ShownEditor(object sender, EventArgs e)
        {
            GridView view = (GridView)sender;
            editorCopyBecauseHideDoesNotGetReferenceToIt = view.ActiveEditor;
            editorCopyBecauseHideDoesNotGetReferenceToIt.KeyDown += ActiveEditor_KeyDown;
        }

        // Shift+Ctrl+2 which works in Excel, IDS doesnt handle it so handling here
        private void ActiveEditor_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsCopyCellAboveKey(e))
            {
                // Inside an open cell editor the grid does not see keys, so the copy is started
                // from the editor's own KeyDown.
                CopyCellAboveValue(((GridListEditor)View.Editor).GridView);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Accepts F8, Ctrl+Shift+2 or Ctrl with the OemQuestion key.
        /// </summary>
        private bool IsCopyCellAboveKey(KeyEventArgs e)
        {
            return e.KeyCode == Keys.F8 || (e.Shift && e.Control && e.KeyCode == Keys.D2) || (e.Control && e.KeyCode == Keys.OemQuestion); // Ctrl+?
        }

        // Intercept and copy-above values when defined in application keys
        private void GridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsCopyCellAboveKey(e)) {
                CopyCellAboveValue((GridView)sender);
                e.Handled = true;
            }
        }

        // For readonly columns this will set then message will be reported to the user inside the same event, it is not checked here so editing a readonly column's CopyAbove will be sent back to the user and the user may ignore
        private static void CopyCellAboveValue(GridView gridView) {
            // Read-only or non-editable columns are left as they are.
            if (gridView.FocusedColumn.ReadOnly || !gridView.FocusedColumn.OptionsColumn.AllowEdit)
                return;

            // Get value
            object value = null;
            var handle = gridView.FocusedRowHandle;

            // For the new item row this start value is replaced below; otherwise the row above is
            // the handle minus one.
            var aboveRowHandle = handle == GridControl.NewItemRowHandle ? 0 : handle - 1;

            // Keyboard Focus is On New Item Row
            if (handle == GridControl.NewItemRowHandle) {

                // They are adding new item, do not allow this feature
                if (gridView.OptionsView.NewItemRowPosition == NewItemRowPosition.Top)
                    return;

                // With the new item row at the bottom, RowCount takes it in, so index RowCount-2
                // is the last real visible row.
                aboveRowHandle = gridView.GetVisibleRowHandle(gridView.RowCount - 2);
                value = gridView.GetRowCellValue(aboveRowHandle, gridView.FocusedColumn);

                // If the active cell was in new item then commit the new item first
                if (gridView.GetDataSourceRowIndex(handle) < 0)
                    gridView.AddNewRow();
            }
            // Keyboard Focus is normal
            // -1 should not be tested
            else if (gridView.IsValidRowHandle(aboveRowHandle) && gridView.GetVisibleRowHandle(0)!=handle) { 
                value = gridView.GetRowCellValue(aboveRowHandle, gridView.FocusedColumn);
            }
            else 
                return;

            // Sets the value through the focused cell, so the grid's usual validation and change
            // events run.
            gridView.SetFocusedValue(value);
        }

        private void GridView_PopupMenuShowing(object sender, DevExpress.XtraGrid.Views.Grid.PopupMenuShowingEventArgs e) {
            // Only column header menus that are tied to a column get the extra items.
            if (e.MenuType != GridMenuType.Column || ((GridViewColumnMenu)e.Menu).Column == null) 
                return;

            CustomizeMenu(e.Menu, ((GridView)sender).OptionsView.ShowFooter);
        }

        private void TreeList_PopupMenuShowing(object sender, DevExpress.XtraTreeList.PopupMenuShowingEventArgs e) {
            if (e.Menu.MenuType != TreeListMenuType.Column) 
                return;

            TreeListEditor treeListEditor = View.Editor as TreeListEditor;
            if (treeListEditor != null) {
                CustomizeMenu(e.Menu, treeListEditor.TreeList.OptionsView.ShowSummaryFooter);
            }
        }

        private void CustomizeMenu(DXPopupMenu menu, bool isFooterEnabled) {
            // The captions follow the current state, so each item toggles it.
            var item = new DXMenuItem(isFooterEnabled?"Hide Footer":"Show Footer");
            // Starts a new group only when the last existing item does not already start one.
            item.BeginGroup = menu.Items.Count>0 && !menu.Items[menu.Items.Count-1].BeginGroup;
            item.Click += footerMenuItemClick;
            menu.Items.Add(item);

            var showDetailItem = new DXMenuItem(
                this.View.Model.MasterDetailMode == MasterDetailMode.ListViewAndDetailView ? "Hide Detail" : "Show Detail"
                );

            showDetailItem.Click += showDetailMenuItemClick;

            menu.Items.Add(showDetailItem);

            var deleteCustomizationsItem = new DXMenuItem("Reset Customizations");
            deleteCustomizationsItem.Click += ResetListView_Click;
            menu.Items.Add(deleteCustomizationsItem);
        }

        /// <summary>
        /// Undoes model changes for the view and its edit view and rebuilds the view, so the
        /// default layout shows again.
        /// </summary>
        void ResetListView_Click(object sender, EventArgs e) {
            if (this.Frame == null || Frame.View==null)
                return;

            var viewModel = Frame.View.Model;
            IModelView editViewModel = null;
            if (Frame.View is ListView && ((ListView) Frame.View).EditView != null)
                editViewModel = ((ListView) Frame.View).EditView.Model;


            if (Frame.View.IsRoot) // in a view
            {
                var shortcut = Frame.View.CreateShortcut();
                // SetView(null) may be refused, for example while changes are pending, and then
                // nothing is reset.
                var noViewSet = Frame.SetView(null);

                if (noViewSet) {// Constructors cannot be fed again seems like the theory, so Refresh, FillModel, UpdateModel, constructors,  changable vars seems to be not destroyed so set again that
                    ((ModelNode) viewModel).Undo();
                    if (editViewModel != null)
                        ((ModelNode) editViewModel).Undo();

                    // The shortcut from before detaching recreates the same view with the reset
                    // model.
                    Frame.SetView(Application.ProcessShortcut(shortcut));
                }
            }
            else if (Frame is NestedFrame && ((NestedFrame) Frame).ViewItem is ListPropertyEditor &&
                     ((ListPropertyEditor) ((NestedFrame) Frame).ViewItem).ListView != null) // ListPropertyEditor is a view
            {
                var noViewSet = Frame.SetView(null);

                if (noViewSet) { // Constructors cannot be fed again seems like the theory, so Refresh, FillModel, UpdateModel, constructors,  changable vars seems to be not destroyed so set again that
                    ((ModelNode)viewModel).Undo();
                    if (editViewModel != null)
                        ((ModelNode)editViewModel).Undo();

                    ((NestedFrame) Frame).ViewItem.CreateControl();
                }
                
            }
            else if (Frame is NestedFrame && ((NestedFrame) Frame).ViewItem is DetailPropertyEditor &&
                     ((DetailPropertyEditor) ((NestedFrame) Frame).ViewItem).DetailView != null) // DetailPropertyEditor is a view
            {
                var noViewSet = Frame.SetView(null);

                if (noViewSet) { // Constructors cannot be fed again seems like the theory, so Refresh, FillModel, UpdateModel, constructors,  changable vars seems to be not destroyed so set again that
                    ((ModelNode) viewModel).Undo();
                    ((NestedFrame) Frame).ViewItem.CreateControl();
                }
            }
        }

        private void footerMenuItemClick(object sender, EventArgs e) {
            var gridListEditor = View.Editor as GridListEditor;
            if (gridListEditor != null) {
                gridListEditor.GridView.OptionsView.ShowFooter = !gridListEditor.GridView.OptionsView.ShowFooter;
            }
            TreeListEditor treeListEditor = View.Editor as TreeListEditor;
            if (treeListEditor != null) {
                treeListEditor.TreeList.OptionsView.ShowSummaryFooter = !treeListEditor.TreeList.OptionsView.ShowSummaryFooter;
            }
        }

        private void showDetailMenuItemClick(object sender, EventArgs e) {

            // The mode is flipped first; the view is then recreated so the new layout is used.
            View.Model.MasterDetailMode = View.Model.MasterDetailMode == MasterDetailMode.ListViewAndDetailView ? MasterDetailMode.ListViewOnly : MasterDetailMode.ListViewAndDetailView;

            PropertyCollectionSource propertyCollectionSource;
            if (!View.IsRoot && View.CollectionSource is PropertyCollectionSource)
            {
                // Because of UnitOfWork is created again new copy of objects are returned and the maintain of object references and customized ListView gets destroyed

                propertyCollectionSource = ((PropertyCollectionSource)View.CollectionSource);
                // The master object is fetched into the view's object space so the new collection
                // source refers to objects in that space.
                Frame.SetView(Application.CreateListView(View.Id, Application.CreatePropertyCollectionSource(View.ObjectSpace, propertyCollectionSource.MasterObjectType, View.ObjectSpace.GetObject(propertyCollectionSource.MasterObject), propertyCollectionSource.MemberInfo, View.Id, propertyCollectionSource.IsServerMode, propertyCollectionSource.Mode), View.IsRoot), true, Frame);
            }
            else {
                var shortcut = this.Frame.View.CreateShortcut();
                // Detaching before ProcessShortcut makes the new view read the changed model.
                this.Frame.SetView(null);
                Frame.SetView(Application.ProcessShortcut(shortcut), true, Frame);
            }
        }
    }
}

/*
 * Lets each row object supply its own input masks while the list grid is being edited. When the
 * view's controls are created, a CustomRowCellEdit handler is attached to the grid. That handler
 * finds the row's IMasksProvider, looks up a MaskInfo by the column's field name and puts in a
 * RepositoryItem built from it. Built items are cached per MaskInfo and disposed when the view's
 * controls are destroyed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.Core;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using Brinerix.Module;
using Brinerix.Module.Win;

namespace Brinerix.Module.Win.Controllers {
    public class WinListChangeMaskController : ObjectViewController<ListView, IMasksProvider> {
        /// <summary>
        /// Lookups depend on MaskInfo's own equality. A null result is stored too, so a mask that
        /// yields no item is not rebuilt on every cell.
        /// </summary>
        Dictionary<MaskInfo, RepositoryItem> repositoryByMask = new Dictionary<MaskInfo, RepositoryItem>();
        protected override void OnActivated() {
            View.ControlsCreated += View_ControlsCreated;
            base.OnActivated();
        }
        protected override void OnDeactivated() {
            base.OnDeactivated();
            View.ControlsCreated -= View_ControlsCreated;
            var gridListEditor = View.Editor as GridListEditor;
            // GridView is checked because deactivation can come without controls ever having been
            // created.
            if(gridListEditor != null && gridListEditor.GridView != null) {
                gridListEditor.GridView.CustomRowCellEdit -= GridView_CustomRowCellEdit;
            }
        }
        void View_ControlsCreated(object sender, EventArgs e) {
            var gridListEditor = View.Editor as GridListEditor;
            if(gridListEditor != null) {
                gridListEditor.GridView.CustomRowCellEdit += new CustomRowCellEditEventHandler(GridView_CustomRowCellEdit);
            }
        }
        protected override void OnViewControlsDestroying() {
            base.OnViewControlsDestroying();
            // Cached items are disposed here because the cache itself outlives the grid controls
            // that used them; the emptied cache builds new ones for recreated controls.
            foreach(var entry in repositoryByMask) {
                entry.Value?.Dispose();
            }
            repositoryByMask.Clear();
        }
        void GridView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e) {
            GridView gridView = (GridView)sender;
            // Turns the grid row handle into the row's business object through the view's
            // collection source.
            IMasksProvider masksProvider = (IMasksProvider)XtraGridUtils.GetRow(View.CollectionSource, gridView, e.RowHandle);
            if(masksProvider != null) {
                Dictionary<string, MaskInfo> masks = masksProvider.Masks;
                MaskInfo mask;
                // Columns with no mask entry keep their default editor.
                if(masks.TryGetValue(e.Column.FieldName, out mask)) {
                    RepositoryItem repository;
                    if(!repositoryByMask.TryGetValue(mask, out repository)) {
                        // Builds the item once per distinct mask, and every later row with an
                        // equal mask reuses it.
                        repositoryByMask[mask] = repository = WinMaskProviderHelper.GetRepositoryItem(mask);
                    }
                    // A mask that produced no item leaves the column's default editor in place.
                    if(repository != null) {
                        e.RepositoryItem = repository;
                    }
                }
            }
        }
    }
}

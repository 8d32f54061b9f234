// Stand-in for DevExpress XtraGrid (DevExpress.XtraGrid.Views.Grid): not served by any registry here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid {
    public enum NewItemRowPosition { None, Top, Bottom }
    public enum GridMenuType { User, Summary, Column, Group, Row }

    public class GridOptionsView {
        public bool ShowFooter { get; set; }
        public bool ColumnAutoWidth { get; set; } = true;
        public DefaultBoolean ColumnHeaderAutoHeight { get; set; } = DefaultBoolean.Default;
        public NewItemRowPosition NewItemRowPosition { get; set; }
    }
    public class GridOptionsNavigation {
        public bool AutoMoveRowFocus { get; set; } = true;
    }
    public class GridOptionsBehavior {
        public bool Editable { get; set; } = true;
        public bool ImmediateUpdateRowPosition { get; set; } = true;
    }

    public class PopupMenuShowingEventArgs : EventArgs {
        public PopupMenuShowingEventArgs(GridMenuType menuType, DXPopupMenu menu) { MenuType = menuType; Menu = menu; }
        public GridMenuType MenuType { get; }
        public DXPopupMenu Menu { get; set; }
        public bool Allow { get; set; } = true;
    }
    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class CustomRowCellEditEventArgs : EventArgs {
        public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem repositoryItem) { RowHandle = rowHandle; Column = column; RepositoryItem = repositoryItem; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public RepositoryItem RepositoryItem { get; set; }
    }
    public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);

    public class GridView : ColumnView {
        /// <summary>
        /// These fixed 20-pixel header and row heights exist only in this stub; the real XtraGrid
        /// GridView takes hit-test positions from its painted layout, so results there follow
        /// fonts, skins and auto-height settings rather than a plain division by row height.
        /// </summary>
        public const int HeaderHeight = 20, RowHeight = 20;
        readonly List<object> selection = new List<object>();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridOptionsNavigation OptionsNavigation { get; } = new GridOptionsNavigation();
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event CustomRowCellEditEventHandler CustomRowCellEdit;
        public event KeyEventHandler KeyDown;
        public event EventHandler SelectionChanged;

        protected internal override bool HasNewItemRow => OptionsView.NewItemRowPosition != NewItemRowPosition.None && OptionsBehavior.Editable;
        protected internal override bool NewItemRowOnTop => OptionsView.NewItemRowPosition == NewItemRowPosition.Top;
        protected override bool CanEdit(GridColumn column) => OptionsBehavior.Editable && base.CanEdit(column);

        public override RepositoryItem GetRowCellEditor(int rowHandle, GridColumn column) {
            var e = new CustomRowCellEditEventArgs(rowHandle, column, column?.ColumnEdit);
            CustomRowCellEdit?.Invoke(this, e);
            return e.RepositoryItem;
        }

        public int[] GetSelectedRows() => selection.Select(FindRow).Where(IsValidRowHandle).ToArray();
        public void SelectRow(int rowHandle) {
            var row = GetRow(rowHandle);
            if (row == null) return;
            if (!selection.Contains(row)) selection.Add(row);
            FocusedRowHandle = rowHandle;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
        public void UnselectRow(int rowHandle) { if (selection.Remove(GetRow(rowHandle))) SelectionChanged?.Invoke(this, EventArgs.Empty); }
        public void ClearSelection() { selection.Clear(); SelectionChanged?.Invoke(this, EventArgs.Empty); }

        public GridHitInfo CalcHitInfo(Point point) {
            var hit = new GridHitInfo();
            int x = 0;
            foreach (var c in VisibleColumns) { if (point.X >= x && point.X < x + c.Width) { hit.Column = c; break; } x += c.Width; }
            if (point.Y < 0 || point.X < 0) return hit;
            if (point.Y < HeaderHeight) { hit.HitTest = hit.Column != null ? GridHitTest.Column : GridHitTest.None; return hit; }
            int vi = (point.Y - HeaderHeight) / RowHeight;
            if (vi < RowCount) {
                hit.RowHandle = GetVisibleRowHandle(vi);
                hit.HitTest = hit.Column != null ? GridHitTest.RowCell : GridHitTest.None;
            } else if (OptionsView.ShowFooter && vi == RowCount) hit.HitTest = GridHitTest.Footer;
            else hit.HitTest = GridHitTest.EmptyRow;
            if (hit.HitTest != GridHitTest.RowCell && hit.HitTest != GridHitTest.Column && hit.HitTest != GridHitTest.Footer) hit.Column = null;
            return hit;
        }

        public GridViewColumnMenu ShowColumnMenu(GridColumn column) {
            var menu = new GridViewColumnMenu(column);
            if (column != null) {
                // The column menu built here holds only a Sort Ascending item; the real XtraGrid
                // column header menu also offers descending sort, clear sorting, grouping and
                // column chooser commands.
                menu.Items.Add(new DXMenuItem("Sort Ascending", (s, e) => SortBy(column, ColumnSortOrder.Ascending)));
            }
            var args = new PopupMenuShowingEventArgs(GridMenuType.Column, menu);
            PopupMenuShowing?.Invoke(this, args);
            return args.Allow ? (GridViewColumnMenu)args.Menu : null;
        }
        void SortBy(GridColumn column, ColumnSortOrder order) {
            foreach (var c in Columns.Where(c => c != column)) { c.SortIndex = -1; c.SortOrder = ColumnSortOrder.None; }
            column.SortIndex = 0; column.SortOrder = order;
        }

        public bool PressKey(Keys keyData) {
            if (ActiveEditor != null) return ActiveEditor.PressKey(keyData);
            var e = new KeyEventArgs(keyData);
            KeyDown?.Invoke(this, e);
            if (e.Handled) return true;
            if (e.KeyCode != Keys.F2) return false;
            ShowEditor();
            return true;
        }
    }
}

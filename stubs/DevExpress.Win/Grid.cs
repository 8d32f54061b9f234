// Stand-in for DevExpress XtraGrid (DevExpress.XtraGrid control and views): not served by any registry here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Container;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid {
    public class GridControl : EditorContainer {
        public const int InvalidRowHandle = int.MinValue;
        public const int NewItemRowHandle = int.MinValue + 1;
        /// <summary>
        /// The stub draws through a read-only WinForms DataGridView that Redraw fills, not the
        /// DevExpress painting engine. Only the visible columns' captions, widths and cell display
        /// texts appear, with no new item row, footer, summaries or bands.
        /// </summary>
        readonly DataGridView table = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
        BaseView mainView;
        public GridControl() { Controls.Add(table); }
        public BaseView MainView {
            get => mainView;
            set { mainView = value; if (value != null) value.GridControl = this; Redraw(); }
        }
        /// <summary>
        /// The point is ignored and the main view is always returned. XtraGrid finds the view under
        /// the point, which matters once detail views exist.
        /// </summary>
        public BaseView GetViewAt(Point point) => mainView;
        internal void Redraw() {
            var view = mainView as ColumnView;
            if (view == null || !IsHandleCreated) return;
            var cols = view.VisibleColumns;
            table.Rows.Clear();
            table.Columns.Clear();
            if (cols.Count == 0) return;
            foreach (var c in cols) table.Columns[table.Columns.Add(c.FieldName, c.GetCaption())].Width = c.Width;
            for (int i = 0; i < view.DataRowCount; i++)
                table.Rows.Add(cols.Select(c => (object)view.GetRowCellDisplayText(i, c)).ToArray());
        }
        protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); Redraw(); }
    }
}

namespace DevExpress.XtraGrid.Views.Base {
    public class CustomColumnDataEventArgs : EventArgs {
        public CustomColumnDataEventArgs(GridColumn column, int listSourceRowIndex, object row, object value, bool isGetData) {
            Column = column; ListSourceRowIndex = listSourceRowIndex; Row = row; Value = value; IsGetData = isGetData;
        }
        public GridColumn Column { get; }
        public int ListSourceRowIndex { get; }
        public object Row { get; }
        public object Value { get; set; }
        public bool IsGetData { get; }
        public bool IsSetData => !IsGetData;
    }

    public class CellValueChangedEventArgs : EventArgs {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value) { RowHandle = rowHandle; Column = column; Value = value; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object Value { get; }
    }
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public abstract class BaseView : Component {
        object dataSource;
        public GridControl GridControl { get; internal set; }
        public object DataSource {
            get => dataSource;
            set {
                if (dataSource is IBindingList old) old.ListChanged -= OnListChanged;
                dataSource = value;
                if (value is IBindingList bl) bl.ListChanged += OnListChanged;
                RefreshData();
                DataSourceChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler DataSourceChanged;
        void OnListChanged(object sender, ListChangedEventArgs e) => RefreshData();
        public virtual void RefreshData() => GridControl?.Redraw();
    }

    public class ColumnView : BaseView {
        internal readonly List<GridColumn> visibleColumns = new List<GridColumn>();
        readonly List<int> rows = new List<int>();
        int newRowListIndex = -1;
        GridColumn focusedColumn;
        public ColumnView() { Columns = new GridColumnCollection(this); }
        public GridColumnCollection Columns { get; }
        public List<GridColumn> VisibleColumns => visibleColumns.ToList();
        public BaseEdit ActiveEditor { get; private set; }
        int focusedRowHandle;
        public int FocusedRowHandle {
            get => focusedRowHandle;
            set {
                if (focusedRowHandle == value) return;
                if (newRowListIndex >= 0 && value != GridControl.NewItemRowHandle) { newRowListIndex = -1; RefreshData(); }
                focusedRowHandle = value; FocusedRowChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler FocusedRowChanged;
        public GridColumn FocusedColumn { get => focusedColumn ?? visibleColumns.FirstOrDefault(); set => focusedColumn = value; }
        public event EventHandler<CustomColumnDataEventArgs> CustomUnboundColumnData;
        public event CellValueChangedEventHandler CellValueChanged;
        public event EventHandler ShownEditor;
        public event EventHandler HiddenEditor;
        public event EventHandler ColumnPositionChanged;
        public event EventHandler<CustomSummaryEventArgs> CustomSummaryCalculate;

        protected internal virtual GridColumn CreateColumn() => new GridColumn();
        protected internal virtual bool HasNewItemRow => false;
        protected internal virtual bool NewItemRowOnTop => false;
        internal void OnColumnsChanged() => GridControl?.Redraw();
        internal void SetVisibleIndex(GridColumn column, int index) {
            int old = visibleColumns.IndexOf(column);
            visibleColumns.Remove(column);
            if (index >= 0) visibleColumns.Insert(Math.Min(index, visibleColumns.Count), column);
            if (old != visibleColumns.IndexOf(column)) { ColumnPositionChanged?.Invoke(column, EventArgs.Empty); GridControl?.Redraw(); }
        }

        IList List => DataSource is IListSource ls ? ls.GetList() : DataSource as IList;
        public override void RefreshData() {
            rows.Clear();
            var list = List;
            if (list != null) {
                for (int i = 0; i < list.Count; i++) if (i != newRowListIndex) rows.Add(i);
                var sorted = Columns.Where(c => c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex).ToList();
                if (sorted.Count > 0) {
                    var keys = rows.ToDictionary(r => r, r => sorted.Select(c => SortKey(r, c)).ToArray());
                    rows.Sort((a, b) => {
                        for (int k = 0; k < sorted.Count; k++) {
                            int cmp = Comparer.Default.Compare(keys[a][k], keys[b][k]);
                            if (cmp != 0) return sorted[k].SortOrder == ColumnSortOrder.Descending ? -cmp : cmp;
                        }
                        return a.CompareTo(b);
                    });
                }
            }
            base.RefreshData();
        }
        object SortKey(int listIndex, GridColumn c) {
            var v = GetListCellValue(listIndex, c);
            bool simple = v == null || v is string || v is decimal || v is DateTime || v.GetType().IsPrimitive || v.GetType().IsEnum;
            // Custom sort mode raises no CustomColumnSort event here, unlike XtraGrid. It is
            // neither DisplayText nor Default, so it sorts by value.
            bool byText = c.SortMode == ColumnSortMode.DisplayText || (c.SortMode == ColumnSortMode.Default && !simple);
            return byText ? FormatCell(c, v) : v is IComparable ? v : v?.ToString();
        }

        public int DataRowCount => rows.Count;
        public int RowCount => rows.Count + (HasNewItemRow ? 1 : 0);
        public bool IsValidRowHandle(int rowHandle) => (rowHandle >= 0 && rowHandle < rows.Count) || (rowHandle == GridControl.NewItemRowHandle && HasNewItemRow);
        public int GetVisibleIndex(int rowHandle) {
            int top = HasNewItemRow && NewItemRowOnTop ? 1 : 0;
            if (rowHandle == GridControl.NewItemRowHandle) return HasNewItemRow ? (top == 1 ? 0 : rows.Count) : -1;
            return rowHandle >= 0 && rowHandle < rows.Count ? rowHandle + top : -1;
        }
        public int GetVisibleRowHandle(int visibleIndex) {
            int top = HasNewItemRow && NewItemRowOnTop ? 1 : 0;
            if (HasNewItemRow && visibleIndex == (top == 1 ? 0 : rows.Count)) return GridControl.NewItemRowHandle;
            int h = visibleIndex - top;
            return h >= 0 && h < rows.Count ? h : GridControl.InvalidRowHandle;
        }
        public int GetRowHandle(int listSourceRowIndex) {
            if (listSourceRowIndex >= 0 && listSourceRowIndex == newRowListIndex) return GridControl.NewItemRowHandle;
            int h = rows.IndexOf(listSourceRowIndex);
            return h < 0 ? GridControl.InvalidRowHandle : h;
        }
        public int GetDataSourceRowIndex(int rowHandle) =>
            rowHandle == GridControl.NewItemRowHandle ? (newRowListIndex >= 0 ? newRowListIndex : -1) : rowHandle >= 0 && rowHandle < rows.Count ? rows[rowHandle] : -1;
        public object GetRow(int rowHandle) { int i = GetDataSourceRowIndex(rowHandle); return i < 0 ? null : List[i]; }
        public object GetFocusedRow() => GetRow(FocusedRowHandle);
        public int FindRow(object row) {
            var list = List;
            return list == null || row == null ? GridControl.InvalidRowHandle : GetRowHandle(list.IndexOf(row));
        }
        internal Func<object> NewRowSource;
        public void AddNewRow() {
            var list = List;
            if (list == null || (NewRowSource == null && !(list is IBindingList bl && bl.AllowNew))) throw new InvalidOperationException("The data source does not allow new rows.");
            var obj = NewRowSource != null ? NewRowSource() : ((IBindingList)list).AddNew();
            if (!list.Contains(obj)) list.Add(obj);
            newRowListIndex = list.IndexOf(obj);
            RefreshData();
            FocusedRowHandle = GridControl.NewItemRowHandle;
        }

        object GetListCellValue(int listIndex, GridColumn column) {
            var row = List[listIndex];
            if (column.UnboundType != UnboundColumnType.Bound) {
                var e = new CustomColumnDataEventArgs(column, listIndex, row, null, true);
                CustomUnboundColumnData?.Invoke(this, e);
                return e.Value;
            }
            return GetMemberValue(row, column.FieldName);
        }
        static object GetMemberValue(object row, string path) {
            if (row is DevExpress.Xpo.PersistentBase pb) return pb.GetMemberValue(path);
            foreach (var part in path.Split('.')) {
                if (row == null) return null;
                var p = TypeDescriptor.GetProperties(row).Find(part, false);
                if (p == null) return null;
                row = p.GetValue(row);
            }
            return row;
        }
        public object GetRowCellValue(int rowHandle, GridColumn column) {
            int i = GetDataSourceRowIndex(rowHandle);
            return i < 0 || column == null ? null : GetListCellValue(i, column);
        }
        public object GetRowCellValue(int rowHandle, string fieldName) => GetRowCellValue(rowHandle, Columns.ColumnByFieldName(fieldName));
        public string GetRowCellDisplayText(int rowHandle, GridColumn column) => FormatCell(column, GetRowCellValue(rowHandle, column));
        string FormatCell(GridColumn column, object value) =>
            column.ColumnEdit != null ? column.ColumnEdit.GetDisplayText(value) : column.DisplayFormat.GetDisplayText(value);
        public void SetRowCellValue(int rowHandle, GridColumn column, object value) {
            if (rowHandle == GridControl.NewItemRowHandle && newRowListIndex < 0) AddNewRow();
            int i = GetDataSourceRowIndex(rowHandle);
            if (i < 0 || column == null) return;
            var row = List[i];
            if (column.UnboundType != UnboundColumnType.Bound)
                CustomUnboundColumnData?.Invoke(this, new CustomColumnDataEventArgs(column, i, row, value, false));
            else {
                int dot = column.FieldName.LastIndexOf('.');
                var owner = dot < 0 ? row : GetMemberValue(row, column.FieldName.Substring(0, dot));
                var name = column.FieldName.Substring(dot + 1);
                var p = owner == null ? null : TypeDescriptor.GetProperties(owner).Find(name, false);
                if (p != null) { if (p.IsReadOnly) return; p.SetValue(owner, value); }
                else if (owner is DevExpress.Xpo.PersistentBase pb) pb.SetMemberValue(name, value);
                else return;
            }
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column, value));
            GridControl?.Redraw();
        }
        public void SetFocusedValue(object value) => SetRowCellValue(FocusedRowHandle, FocusedColumn, value);

        public virtual RepositoryItem GetRowCellEditor(int rowHandle, GridColumn column) => column?.ColumnEdit;
        protected virtual bool CanEdit(GridColumn column) => column != null && column.OptionsColumn.AllowEdit && !column.ReadOnly;
        /// <summary>
        /// Unlike XtraGrid's in-place editor, this editor is created and filled but never added to
        /// the grid or shown. A value put into ActiveEditor.EditValue reaches the row only through
        /// CloseEditor.
        /// </summary>
        public void ShowEditor() {
            if (ActiveEditor != null || !CanEdit(FocusedColumn) || !IsValidRowHandle(FocusedRowHandle)) return;
            var item = GetRowCellEditor(FocusedRowHandle, FocusedColumn) ?? new RepositoryItemTextEdit();
            ActiveEditor = item.CreateEditor();
            ActiveEditor.EditValue = GetRowCellValue(FocusedRowHandle, FocusedColumn);
            ShownEditor?.Invoke(this, EventArgs.Empty);
        }
        public void HideEditor() {
            if (ActiveEditor == null) return;
            HiddenEditor?.Invoke(this, EventArgs.Empty);
            ActiveEditor = null;
        }
        public void CloseEditor() {
            if (ActiveEditor == null) return;
            var value = EditValueConverter.To(ActiveEditor.EditValue, FocusedColumn.ColumnType);
            if (!Equals(value, GetRowCellValue(FocusedRowHandle, FocusedColumn))) SetFocusedValue(value);
            HideEditor();
        }

        public void UpdateTotalSummary() {
            foreach (var column in Columns)
                foreach (var item in column.Summary) item.SummaryValue = CalcSummary(column, item);
            GridControl?.Redraw();
        }
        /// <summary>
        /// XtraGrid computes Sum, Count, Min, Max and Average itself. This stub ignores SummaryType
        /// and returns only what a CustomSummaryCalculate handler leaves in TotalValue, so without
        /// a handler no summary value is computed.
        /// </summary>
        object CalcSummary(GridColumn column, GridColumnSummaryItem item) {
            var valueColumn = Columns.ColumnByFieldName(item.FieldName) ?? column;
            var values = Enumerable.Range(0, rows.Count).Select(h => GetRowCellValue(h, valueColumn)).ToList();
            var e = new CustomSummaryEventArgs(GridControl.InvalidRowHandle, null, item, CustomSummaryProcess.Start);
            CustomSummaryCalculate?.Invoke(this, e);
            if (!e.TotalValueReady) {
                for (int h = 0; h < values.Count; h++) { e.SummaryProcess = CustomSummaryProcess.Calculate; e.RowHandle = h; e.FieldValue = values[h]; CustomSummaryCalculate?.Invoke(this, e); }
                e.SummaryProcess = CustomSummaryProcess.Finalize; e.RowHandle = GridControl.InvalidRowHandle; e.FieldValue = null;
                CustomSummaryCalculate?.Invoke(this, e);
            }
            return e.TotalValue;
        }
    }
}

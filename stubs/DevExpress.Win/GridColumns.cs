// Stand-in for DevExpress XtraGrid (DevExpress.XtraGrid columns, bands, summaries, menus, hit info): not served by any registry here.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid {
    public enum ColumnSortMode { Default, Value, DisplayText, Custom }

    public class GridColumnSummaryItem {
        string fieldName;
        public GridColumnSummaryItem(SummaryItemType summaryType, string fieldName, string displayFormat) { SummaryType = summaryType; this.fieldName = fieldName; DisplayFormat = displayFormat ?? ""; }
        public GridColumn Column { get; internal set; }
        public string FieldName => fieldName ?? Column?.FieldName;
        public SummaryItemType SummaryType { get; set; }
        public string DisplayFormat { get; set; } = "";
        public object SummaryValue { get; internal set; }
        public string SummaryText => SummaryValue == null ? "" : string.IsNullOrEmpty(DisplayFormat) ? SummaryValue.ToString() : string.Format(DisplayFormat, SummaryValue);
    }

    public class GridColumnSummaryItemCollection : List<GridColumnSummaryItem> {
        readonly GridColumn column;
        internal GridColumnSummaryItemCollection(GridColumn column) { this.column = column; }
        public GridColumnSummaryItem Add(SummaryItemType summaryType) => Add(summaryType, null, "");
        public GridColumnSummaryItem Add(SummaryItemType summaryType, string fieldName, string displayFormat) {
            var item = new GridColumnSummaryItem(summaryType, fieldName, displayFormat) { Column = column };
            base.Add(item);
            return item;
        }
    }
}

namespace DevExpress.XtraGrid.Columns {
    public class OptionsColumn {
        public bool AllowEdit { get; set; } = true;
        public bool ReadOnly { get; set; }
        public bool ShowInCustomizationForm { get; set; } = true;
        public DefaultBoolean AllowSort { get; set; } = DefaultBoolean.Default;
    }

    public class GridColumn {
        string fieldName = "";
        int pendingVisibleIndex = -1;
        internal Type columnType;
        public GridColumn() { Summary = new GridColumnSummaryItemCollection(this); }
        public ColumnView View { get; internal set; }
        public string Name { get; set; } = "";
        public string FieldName { get => fieldName; set => fieldName = value ?? ""; }
        public string Caption { get; set; }
        public string GetCaption() => string.IsNullOrEmpty(Caption) ? FieldName : Caption;
        public int Width { get; set; } = 75;
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public bool ReadOnly { get => OptionsColumn.ReadOnly; set => OptionsColumn.ReadOnly = value; }
        public UnboundColumnType UnboundType { get; set; }
        ColumnSortMode sortMode;
        ColumnSortOrder sortOrder;
        public ColumnSortMode SortMode { get => sortMode; set { sortMode = value; if (sortOrder != ColumnSortOrder.None) View?.RefreshData(); } }
        public ColumnSortOrder SortOrder { get => sortOrder; set { if (sortOrder == value) return; sortOrder = value; View?.RefreshData(); } }
        public int SortIndex { get; set; } = -1;
        public GridColumnSummaryItemCollection Summary { get; }
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public RepositoryItem ColumnEdit { get; set; }
        /// <summary>
        /// For a bound column, this stub takes the type from columnType and falls back to object.
        /// XtraGrid reads the type from the data source's property instead.
        /// </summary>
        public Type ColumnType {
            get {
                switch (UnboundType) {
                    case UnboundColumnType.Integer: return typeof(int);
                    case UnboundColumnType.Decimal: return typeof(decimal);
                    case UnboundColumnType.DateTime: return typeof(DateTime);
                    case UnboundColumnType.String: return typeof(string);
                    case UnboundColumnType.Boolean: return typeof(bool);
                    case UnboundColumnType.Object: return typeof(object);
                }
                return columnType ?? typeof(object);
            }
        }
        public int VisibleIndex {
            get => View == null ? pendingVisibleIndex : View.visibleColumns.IndexOf(this);
            set { if (View == null) pendingVisibleIndex = value; else View.SetVisibleIndex(this, value); }
        }
        public bool Visible {
            get => VisibleIndex >= 0;
            set { if (value != Visible) VisibleIndex = value ? int.MaxValue : -1; }
        }
        internal int TakePendingVisibleIndex() { var i = pendingVisibleIndex; pendingVisibleIndex = -1; return i; }
    }

    public class GridColumnCollection : IEnumerable<GridColumn> {
        readonly List<GridColumn> list = new List<GridColumn>();
        readonly ColumnView view;
        internal GridColumnCollection(ColumnView view) { this.view = view; }
        public GridColumn ColumnByFieldName(string fieldName) => list.FirstOrDefault(c => c.FieldName == fieldName);
        public GridColumn AddVisible(string fieldName) { var c = view.CreateColumn(); c.FieldName = fieldName; Add(c); c.Visible = true; return c; }
        public void Add(GridColumn column) {
            if (list.Contains(column)) return;
            list.Add(column);
            column.View = view;
            var vi = column.TakePendingVisibleIndex();
            if (vi >= 0) view.SetVisibleIndex(column, vi);
            view.OnColumnsChanged();
        }
        public void Remove(GridColumn column) {
            if (!list.Remove(column)) return;
            column.Visible = false;
            column.View = null;
            view.OnColumnsChanged();
        }
        public IEnumerator<GridColumn> GetEnumerator() => list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => list.GetEnumerator();
    }
}

namespace DevExpress.XtraGrid.Views.BandedGrid {
    public class BandedGridColumn : GridColumn {
        public GridBand OwnerBand { get; set; }
    }

    public class GridBand {
        public string Caption { get; set; }
    }

    public class GridBandCollection : List<GridBand> {
        public GridBand AddBand(string caption) { var b = new GridBand { Caption = caption }; Add(b); return b; }
    }

    /// <summary>
    /// Bands are only kept in a list. The stub's GridControl.Redraw draws one flat header row, so
    /// band captions and OwnerBand change nothing on screen, unlike XtraGrid's banded headers.
    /// </summary>
    public class BandedGridView : GridView {
        public GridBandCollection Bands { get; } = new GridBandCollection();
        protected internal override GridColumn CreateColumn() => new BandedGridColumn();
    }
}

namespace DevExpress.XtraGrid.Menu {
    public class GridViewColumnMenu : DXPopupMenu {
        public GridViewColumnMenu(GridColumn column) { Column = column; }
        public GridColumn Column { get; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo {
    public enum GridHitTest { None, Column, ColumnEdge, RowCell, RowIndicator, EmptyRow, Footer, RowFooter }

    public class GridHitInfo {
        public GridHitTest HitTest { get; internal set; }
        public int RowHandle { get; internal set; } = GridControl.InvalidRowHandle;
        public GridColumn Column { get; internal set; }
    }
}

// Stand-in for DevExpress Data (DevExpress.Data): not served by any registry here.
using System;

namespace DevExpress.Data
{
    /// <summary>
    /// Summary and column enums with summary event arguments; SummaryItemType holds only Custom,
    /// unlike DevExpress, which also has Sum, Count and others.
    /// </summary>
    public enum SummaryItemType { Custom }
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
    public enum ColumnSortOrder { None, Ascending, Descending }
    public enum CustomSummaryProcess { Start, Calculate, Finalize }

    public class CustomSummaryEventArgs : EventArgs
    {
        public CustomSummaryEventArgs(int rowHandle, object fieldValue, object item, CustomSummaryProcess process)
        { RowHandle = rowHandle; FieldValue = fieldValue; Item = item; SummaryProcess = process; }
        public int RowHandle { get; set; }
        public object FieldValue { get; set; }
        public object Item { get; set; }
        public CustomSummaryProcess SummaryProcess { get; set; }
        public object TotalValue { get; set; }
        public bool TotalValueReady { get; set; }
    }
}

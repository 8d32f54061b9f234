/*
 * Pairs an object with a grid column, and both are set only at construction.
 */
using DevExpress.XtraGrid.Columns;

namespace Soltador.Win.Editors {
    internal struct ParentKey {
        public ParentKey(object o, GridColumn gridColumn) : this() {
            Object = o;
            GridColumn = gridColumn;
        }

        public object Object { get; private set; }
        public GridColumn GridColumn { get; private set; }
    }
}

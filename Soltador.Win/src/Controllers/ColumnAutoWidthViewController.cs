namespace Soltador.Win.Controllers {
    using DevExpress.ExpressApp;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.ExpressApp.Win.Editors;

    /// <summary>
    /// Disables the grid's column auto width calculation, which makes the Grid very slow when there are many rows
    /// </summary>
    public class ColumnAutoWidthViewController : ViewController<ListView> {
        /// <summary>
        /// Auto width is turned off only after the controls exist, because GridView is not
        /// available before that.
        /// </summary>
        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
            var gridListEditor = View.Editor as GridListEditor;
            if (gridListEditor != null) {
                gridListEditor.GridView.OptionsView.ColumnAutoWidth = false;
            }
        }
    }
}

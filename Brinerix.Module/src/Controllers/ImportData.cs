/*
 * Adds a Tools action for Item objects that runs the dbo.NavisionImport stored procedure through
 * the XPO session and then refreshes the current view; the lifecycle overrides only call their
 * base methods.
 */
using System;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Xpo;
using Brinerix.Module.Items;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors;

namespace Brinerix.Module.Controllers {
    public partial class ImportData : ViewController {
        public ImportData() {
            InitializeComponent();
        }
        protected override void OnActivated() {
            base.OnActivated();
        }
        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
        }
        protected override void OnDeactivated() {
            base.OnDeactivated();
        }

        /// <summary>
        /// Runs the ERP import stored procedure. A list view gets its own object space for the
        /// call, disposed afterwards, while a detail view uses the view's own.
        /// </summary>
        private void ImportDataFromERP_Execute(object sender, SimpleActionExecuteEventArgs e) {
            // The cast to XPObjectSpace assumes the space is XPO-backed.
            IObjectSpace os = View is DevExpress.ExpressApp.ListView ? Application.CreateObjectSpace() : View.ObjectSpace;
            XPObjectSpace xpos = (XPObjectSpace)os;
            try
            {
                xpos.Session.ExecuteSproc("dbo.NavisionImport");
            }
            catch (Exception ex)
            {
                // Errors from the procedure are shown in a message box and not rethrown; the
                // finally block still runs after this return.
                XtraMessageBox.Show(ex.Message, Application.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                // Refresh reloads the view's objects so rows written by the procedure appear,
                // whichever space ran it; only a space created here is disposed, never the view's
                // own.
                View.ObjectSpace.Refresh();
                if (os != View.ObjectSpace) os.Dispose();
            }
        }

    }
}

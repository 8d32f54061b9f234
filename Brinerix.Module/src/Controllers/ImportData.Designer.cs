namespace Brinerix.Module.Controllers {
    partial class ImportData {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.ImportDataFromERP = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.ImportDataFromERP.Caption = "Import from ERP";
            this.ImportDataFromERP.Category = "Tools";
            this.ImportDataFromERP.ConfirmationMessage = "Import data from ERP?";
            this.ImportDataFromERP.Id = "ImportDataFromERPController";
            this.ImportDataFromERP.ImageName = "ModelEditor_GoToObject";
            this.ImportDataFromERP.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.CaptionAndImage;
            this.ImportDataFromERP.TargetObjectType = typeof(Brinerix.Module.Items.Item);
            this.ImportDataFromERP.ToolTip = "Import/update data from ERP";
            this.ImportDataFromERP.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.ImportDataFromERP_Execute);
            this.Actions.Add(this.ImportDataFromERP);
        }

        private DevExpress.ExpressApp.Actions.SimpleAction ImportDataFromERP;
    }
}

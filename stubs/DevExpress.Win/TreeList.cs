// Stand-in for DevExpress XtraTreeList (DevExpress.XtraTreeList) and the XAF tree list editors for WinForms: not served by any registry here.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Utils.Menu;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Menu;

namespace DevExpress.XtraTreeList.Columns {
    public class TreeListColumn {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; } = true;
    }
}

namespace DevExpress.XtraTreeList.Menu {
    public enum TreeListMenuType { User, Column, Summary, Node }
    public class TreeListMenu : DXPopupMenu {
        public TreeListMenu(TreeList treeList, TreeListMenuType menuType) { TreeList = treeList; MenuType = menuType; }
        public TreeList TreeList { get; }
        public TreeListMenuType MenuType { get; }
    }
    public class TreeListColumnMenu : TreeListMenu {
        public TreeListColumnMenu(TreeList treeList, TreeListColumn column) : base(treeList, TreeListMenuType.Column) { Column = column; }
        public TreeListColumn Column { get; }
    }
}

namespace DevExpress.XtraTreeList {
    public class TreeListOptionsView {
        public bool ShowSummaryFooter { get; set; }
    }
    public class PopupMenuShowingEventArgs : EventArgs {
        public PopupMenuShowingEventArgs(TreeListMenu menu) { Menu = menu; }
        public TreeListMenu Menu { get; set; }
        public bool Allow { get; set; } = true;
    }
    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class TreeList : UserControl {
        public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();
        public List<TreeListColumn> Columns { get; } = new List<TreeListColumn>();
        public object DataSource { get; set; }
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public TreeListMenu ShowColumnMenu(TreeListColumn column) {
            var e = new PopupMenuShowingEventArgs(new TreeListColumnMenu(this, column));
            PopupMenuShowing?.Invoke(this, e);
            return e.Allow ? e.Menu : null;
        }
    }
}

namespace DevExpress.ExpressApp.TreeListEditors.Win {
    using DevExpress.XtraTreeList;

    public sealed class TreeListEditorsWindowsFormsModule : ModuleBase {
        public TreeListEditorsWindowsFormsModule() {
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.TreeListEditors.TreeListEditorsModuleBase));
            RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Win.SystemModule.SystemWindowsFormsModule));
        }
    }

    public class TreeListEditor : ListEditor {
        public TreeListEditor(IModelListView model) : base(model) { }
        public TreeList TreeList { get; private set; }
        protected override object CreateControlsCore() {
            TreeList = new TreeList();
            if (Model != null)
                foreach (var c in Model.Columns) TreeList.Columns.Add(new TreeListColumn { FieldName = c.PropertyName, Caption = c.Caption, Visible = !(c.Index < 0) });
            return TreeList;
        }
        protected override void AssignDataSourceToControl(object dataSource) { if (TreeList != null) TreeList.DataSource = dataSource; }
        public override void BreakLinksToControls() { TreeList = null; base.BreakLinksToControls(); }
    }
}

// Stand-in for DevExpress XtraTreeList (DevExpress.XtraTreeList) and the XAF tree list editors for WinForms: not served by any registry here.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Utils.Menu;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Menu;

namespace DevExpress.XtraTreeList.Columns {
    public class TreeListColumn {
        public string FieldName { get; set; }
        public string Caption { get; set; }
    }
}

namespace DevExpress.XtraTreeList.Menu {
    public enum TreeListMenuType { User, Column, Summary, Node }
    public class TreeListMenu : DXPopupMenu {
        public TreeListMenu(TreeListMenuType menuType) { MenuType = menuType; }
        public TreeListMenuType MenuType { get; }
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
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public TreeListMenu ShowColumnMenu(TreeListColumn column) {
            // Handlers always receive an empty menu in this stub, whereas the real TreeList fills
            // its column menu with sorting and column commands before raising PopupMenuShowing.
            var e = new PopupMenuShowingEventArgs(new TreeListMenu(TreeListMenuType.Column));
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
                foreach (var c in Model.Columns) TreeList.Columns.Add(new TreeListColumn { FieldName = c.PropertyName, Caption = c.Caption });
            return TreeList;
        }
        /// <summary>
        /// The data source is ignored here, so the tree list never gets any nodes; the real XAF
        /// TreeListEditor binds the collection to its TreeList.
        /// </summary>
        protected override void AssignDataSourceToControl(object dataSource) { }
        public override void BreakLinksToControls() { TreeList = null; base.BreakLinksToControls(); }
    }
}

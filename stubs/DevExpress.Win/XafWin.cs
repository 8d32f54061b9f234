// Stand-in for DevExpress XAF for WinForms (DevExpress.ExpressApp.Win and its *.Win modules): not served by any registry here.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;

namespace DevExpress.ExpressApp.Win {
    public class WinApplication : XafApplication {
        public Form MainForm { get; private set; }
        public override void Start() {
            Setup();
            var window = CreateWindow(TemplateContext.ApplicationWindow, null, true);
            // The stub's main window is a plain 1024 by 768 form that holds only the current
            // view's control, filling it; the real WinApplication shows its main form template
            // with navigation and action containers around the view.
            MainForm = new Form { Text = ApplicationName, Width = 1024, Height = 768 };
            window.ViewChanged += (s, e) => ShowView(window.View);
            var start = Model.NavigationItems.StartupNavigationItem;
            var nav = window.GetController<ShowNavigationItemController>().ShowNavigationItemAction;
            var item = start == null ? null : nav.Items.FindItemByID(start.Id);
            if (item != null) nav.DoExecute(item);
            MainForm.FormClosed += (s, e) => window.Close();
            System.Windows.Forms.Application.Run(MainForm);
            Exit();
        }
        void ShowView(View view) {
            MainForm.Controls.Clear();
            if (view == null) return;
            if (!view.IsControlCreated) view.CreateControls();
            if (view.Control is Control c) { c.Dock = DockStyle.Fill; MainForm.Controls.Add(c); }
        }
        protected override DevExpress.ExpressApp.Layout.LayoutManager CreateLayoutManager(bool simple) => new DevExpress.ExpressApp.Win.Layout.WinLayoutManager();
        public override ListEditor CreateListEditor(IModelListView modelListView, CollectionSourceBase collectionSource) =>
            base.CreateListEditor(modelListView, collectionSource) ?? new DevExpress.ExpressApp.Win.Editors.GridListEditor(modelListView);
        public override PropertyEditor CreatePropertyEditor(Type objectType, IModelMemberViewItem item) {
            var editor = base.CreatePropertyEditor(objectType, item);
            if (editor != null) return editor;
            var memberType = item.ModelMember?.Type ?? (objectType == null ? null : TypesInfo.FindTypeInfo(objectType).FindMember(item.PropertyName)?.MemberType);
            var editorType = DevExpress.ExpressApp.Win.Editors.RepositoryEditorsFactory.GetDefaultEditorType(memberType);
            return editorType == null ? null : (PropertyEditor)Activator.CreateInstance(editorType, objectType, item);
        }
        public virtual void HandleException(Exception e) =>
            XtraMessageBox.Show(e.Message, ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}

namespace DevExpress.ExpressApp.Win.SystemModule {
    public sealed class SystemWindowsFormsModule : ModuleBase {
        public SystemWindowsFormsModule() { RequiredModuleTypes.Add(typeof(global::DevExpress.ExpressApp.SystemModule.SystemModule)); }
    }
}

namespace DevExpress.ExpressApp.Win.Core {
    using DevExpress.XtraGrid.Views.Grid;
    public static class XtraGridUtils {
        public static object GetRow(CollectionSourceBase collectionSource, GridView view, int rowHandle) => view?.GetRow(rowHandle);
    }
}

namespace DevExpress.ExpressApp.Win.Layout {
    using DevExpress.ExpressApp.Layout;
    public class WinLayoutManager : LayoutManager {
        public LayoutControl Container { get; private set; }
        /// <summary>
        /// The layout model passed in is ignored, and controls are simply stacked top to bottom by
        /// height with no captions or groups; the real WinLayoutManager builds LayoutControl items,
        /// groups and tabs from that layout model.
        /// </summary>
        public override object LayoutControls(IModelNode layoutInfo, IList<ViewItem> viewItems) {
            Container = new LayoutControl();
            int top = 0;
            foreach (var item in viewItems) {
                if (!(item.Control is Control c)) continue;
                c.Top = top; top += c.Height;
                Container.Controls.Add(c);
            }
            return Container;
        }
        public override void Dispose() { Container?.Dispose(); Container = null; base.Dispose(); }
    }
}

namespace DevExpress.ExpressApp.Chart.Win {
    public sealed class ChartWindowsFormsModule : ModuleBase {
        public ChartWindowsFormsModule() { RequiredModuleTypes.Add(typeof(ChartModule)); RequiredModuleTypes.Add(typeof(global::DevExpress.ExpressApp.Win.SystemModule.SystemWindowsFormsModule)); }
    }
}
namespace DevExpress.ExpressApp.Dashboards.Win {
    public sealed class DashboardsWindowsFormsModule : ModuleBase {
        public DashboardsWindowsFormsModule() { RequiredModuleTypes.Add(typeof(DashboardsModule)); RequiredModuleTypes.Add(typeof(global::DevExpress.ExpressApp.Win.SystemModule.SystemWindowsFormsModule)); }
    }
}
namespace DevExpress.ExpressApp.HtmlPropertyEditor.Win {
    public sealed class HtmlPropertyEditorWindowsFormsModule : ModuleBase {
        public HtmlPropertyEditorWindowsFormsModule() { RequiredModuleTypes.Add(typeof(global::DevExpress.ExpressApp.Win.SystemModule.SystemWindowsFormsModule)); }
    }
}
namespace DevExpress.ExpressApp.Notifications.Win {
    public sealed class NotificationsWindowsFormsModule : ModuleBase {
        public NotificationsWindowsFormsModule() { RequiredModuleTypes.Add(typeof(NotificationsModule)); RequiredModuleTypes.Add(typeof(global::DevExpress.ExpressApp.Win.SystemModule.SystemWindowsFormsModule)); }
    }
}
namespace DevExpress.ExpressApp.PivotChart.Win {
    public sealed class PivotChartWindowsFormsModule : ModuleBase {
        public PivotChartWindowsFormsModule() { RequiredModuleTypes.Add(typeof(PivotChartModuleBase)); RequiredModuleTypes.Add(typeof(global::DevExpress.ExpressApp.Win.SystemModule.SystemWindowsFormsModule)); }
    }
}
namespace DevExpress.ExpressApp.PivotGrid.Win {
    public sealed class PivotGridWindowsFormsModule : ModuleBase {
        public PivotGridWindowsFormsModule() { RequiredModuleTypes.Add(typeof(PivotGridModule)); RequiredModuleTypes.Add(typeof(global::DevExpress.ExpressApp.Win.SystemModule.SystemWindowsFormsModule)); }
    }
}
namespace DevExpress.ExpressApp.ReportsV2.Win {
    public sealed class ReportsWindowsFormsModuleV2 : ModuleBase {
        public ReportsWindowsFormsModuleV2() { RequiredModuleTypes.Add(typeof(ReportsModuleV2)); RequiredModuleTypes.Add(typeof(global::DevExpress.ExpressApp.Win.SystemModule.SystemWindowsFormsModule)); }
    }
}
namespace DevExpress.ExpressApp.FileAttachments.Win {
    public sealed class FileAttachmentsWindowsFormsModule : ModuleBase {
        public FileAttachmentsWindowsFormsModule() { RequiredModuleTypes.Add(typeof(global::DevExpress.ExpressApp.Win.SystemModule.SystemWindowsFormsModule)); }
    }
}

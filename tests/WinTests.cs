/*
 * Tests the Windows editors, grid keys, column menus, footers and tooltips on measurement, item
 * test and item type views. NewType and NewMeasurement build measurement types with a data type,
 * mask, expression and lookup values, and measurements of them. Views are reached either through
 * Open and Navigate, which run the navigation action as a user would, or through Show, which puts
 * a view in a standalone window. Both call CreateControls, because no form is shown. Grid and
 * Column reach the GridView behind a GridListEditor. Cell turns a row and column into a pixel
 * point for the tooltip checks.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Brinerix.HierarchyNumbers;
using Brinerix.Module.Core;
using Brinerix.Module.Editors;
using Brinerix.Module.Items;
using Brinerix.Module;
using Brinerix.Module.Measurements;
using Brinerix.Module.Security;
using Brinerix.Win;
using DevExpress.Data;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.TreeListEditors.Win;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Win.Layout;
using DevExpress.Xpo;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Soltador.Controllers;
using Xunit;
using ListView = DevExpress.ExpressApp.ListView;
using View = DevExpress.ExpressApp.View;

namespace Brinerix.Tests {
    // A business class of the test's own that asks Soltador for sums of the selected rows.
    public class SumRow : XPObject, ISoltadorDisplaySumSelected {
        decimal amount;
        public SumRow(Session session) : base(session) { }
        public decimal Amount { get => amount; set => SetPropertyValue(nameof(Amount), ref amount, value); }
    }

    public class WinTests {
        /// <summary>
        /// Every call creates its own DataType. The name also serves as Identifier, and each lookup
        /// string becomes a PropertyTypeLookup in the type's Lookups.
        /// </summary>
        static MeasurementType NewType(IObjectSpace os, string name, Type type, string mask = null, string expression = null, params string[] lookups) {
            var dataType = os.CreateObject<DataType>();
            dataType.TypeName = type.Name;
            dataType.NETType = type.FullName;
            var mt = os.CreateObject<MeasurementType>();
            mt.Name = name;
            mt.Identifier = name;
            mt.DataType = dataType;
            mt.Mask = mask;
            mt.Expression = expression;
            // A type with an empty name gets an empty description; the tooltip test relies on this
            // to have a type whose hover shows no hint.
            mt.Description = name == "" ? "" : name + " described";
            foreach (var l in lookups) { var lookup = os.CreateObject<PropertyTypeLookup>(); lookup.Value = l; mt.Lookups.Add(lookup); }
            return mt;
        }

        /// <summary>
        /// A null order leaves OrderNumber unset.
        /// </summary>
        static Measurement NewMeasurement(IObjectSpace os, MeasurementType type, string order = null) {
            var m = os.CreateObject<Measurement>();
            m.MeasurementType = type;
            m.OrderNumber = order;
            return m;
        }

        // Opens a navigation item in a main window, as the user does, and creates its controls.
        static Window Open(XafApplication application, string itemId) {
            // The window is created as the main application window. DoExecute runs the navigation
            // item as a click would, and CreateControls builds the editors without showing a form.
            var window = application.CreateWindow(TemplateContext.ApplicationWindow, null, true);
            var navigation = window.GetController<ShowNavigationItemController>().ShowNavigationItemAction;
            navigation.DoExecute(navigation.Items.FindItemByID(itemId));
            window.View.CreateControls();
            return window;
        }
        static ListView Navigate(XafApplication application, string itemId) => (ListView)Open(application, itemId).View;

        static T Show<T>(XafApplication application, T view) where T : View {
            // A non-main view window hosts the view so that its controllers and editors can be
            // created.
            application.CreateWindow(TemplateContext.View, null, false).SetView(view);
            view.CreateControls();
            return view;
        }

        static GridView Grid(ListView view) => ((GridListEditor)view.Editor).GridView;
        static GridColumn Column(ListView view, string field) => Grid(view).Columns.ColumnByFieldName(field);
        /// <summary>
        /// The point lies 2 pixels inside the cell. x adds up the widths of the visible columns
        /// left of the target, and y is the header height plus one row height per visible row
        /// above. With columns of width 75 and 100 before the target, x is 177; for visible row 1,
        /// y is HeaderHeight + RowHeight + 2. Rows are assumed to have the same height.
        /// </summary>
        static Point Cell(GridView grid, int rowHandle, GridColumn column) =>
            new Point(grid.VisibleColumns.TakeWhile(c => c != column).Sum(c => c.Width) + 2, GridView.HeaderHeight + grid.GetVisibleIndex(rowHandle) * GridView.RowHeight + 2);

        // Logs on as anna, an employee of a company of her own.
        static BrinerixWindowsFormsApplication LogonAsEmployee() {
            // The new company has no name; the employee is committed before the logon so that
            // LogonAs can find it.
            var application = TestApplication.Create();
            var os = application.CreateObjectSpace();
            var anna = os.CreateObject<Employee>();
            anna.UserName = "anna";
            anna.Company = os.CreateObject<Company>();
            os.CommitChanges();
            TestApplication.LogonAs(application, "anna");
            return application;
        }

        [Fact]
        public void J1_StartShowsTheItemTestListInAWindowTitledBrinerix() {
            // Starts the real application and checks the main form from the first Idle event: it
            // must be visible, show the item test list, and contain a table with the committed
            // description.
            var application = LogonAsEmployee();
            var os = application.CreateObjectSpace();
            os.CreateObject<ItemTest>().Description = "first test";
            os.CommitChanges();
            Form form = null;
            DataGridView table = null;
            Exception failure = null;
            EventHandler idle = null;
            // The handler removes itself so it runs once; failures are kept and rethrown after
            // Start returns, when the form has closed.
            idle = (s, e) => {
                Application.Idle -= idle;
                try {
                    form = application.MainForm;
                    Assert.True(form.Visible);
                    Assert.Equal("ItemTest_ListView", application.MainWindow.View.Id);
                    table = form.Controls.OfType<GridControl>().Single().Controls.OfType<DataGridView>().Single();
                    Assert.Contains(table.Rows.Cast<DataGridViewRow>(), r => r.Cells.Cast<DataGridViewCell>().Any(c => Equals(c.Value, "first test")));
                }
                catch (Exception ex) { failure = ex; }
                form.Close();
            };
            Application.Idle += idle;
            application.Start();
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
            // After the main form closes, its title is checked and the main window no longer holds
            // a view.
            Assert.Equal("Brinerix", form.Text);
            Assert.Null(application.MainWindow.View);
        }

        [Fact]
        public void J12_DetailEditorsFollowTheMaskOfTheMeasurementType() {
            // Follows one measurement while its type changes. A decimal type with mask "n3" gives
            // editable decimal editors; a type with lookups turns Value into a lookup placed in
            // the layout. A type with an expression makes Value read-only but leaves MaxValue
            // editable.
            var application = TestApplication.Create();
            var os = application.CreateObjectSpace();
            var length = NewType(os, "Length", typeof(decimal), "n3");
            var color = NewType(os, "Color", typeof(string), null, null, "red", "blue");
            var twice = NewType(os, "Twice", typeof(decimal), null, "[Length] * 2");
            var m = NewMeasurement(os, length);
            var view = Show(application, application.CreateDetailView(os, m));

            var value = Assert.IsType<DecimalPropertyEditor>(view.FindItem("Value"));
            Assert.Equal("n3", ((TextEdit)value.Control).Properties.Mask.EditMask);
            Assert.False(value.Control.ReadOnly);
            Assert.IsType<DecimalPropertyEditor>(view.FindItem("MinValue"));

            // Changing the type replaces the Value editor, so the item is found again after each
            // change instead of reusing value.
            m.MeasurementType = color;
            var lookup = Assert.IsType<LookUpEdit>(((PropertyEditor)view.FindItem("Value")).Control);
            Assert.Equal(new[] { "red", "blue" }, ((IEnumerable)lookup.Properties.DataSource).Cast<string>());
            Assert.Contains(lookup, ((WinLayoutManager)view.LayoutManager).Container.Controls.Cast<Control>());

            m.MeasurementType = twice;
            Assert.True(((BaseEdit)((PropertyEditor)view.FindItem("Value")).Control).ReadOnly);
            Assert.False(((BaseEdit)((PropertyEditor)view.FindItem("MaxValue")).Control).ReadOnly);
        }

        [Fact]
        public void J12_GridCellsAndDetailEditorsMapEachDataType() {
            var application = TestApplication.Create();
            var os = application.CreateObjectSpace();
            // An item property type first: the measurement types must not share its key.
            var finish = os.CreateObject<ItemPropertyType>();
            finish.Name = "Finish";
            var matt = os.CreateObject<PropertyTypeLookup>();
            matt.Value = "matt";
            finish.Lookups.Add(matt);
            // One measurement per data type. The string, date and double types get masks, and the
            // decimal and int types are left unmasked to check the defaults.
            var types = new[] {
                NewType(os, "Color", typeof(string), null, null, "red"), NewType(os, "When", typeof(DateTime), "d"), NewType(os, "Ok", typeof(bool)),
                NewType(os, "Code", typeof(string), "[A-Z]+"), NewType(os, "Weight", typeof(decimal)), NewType(os, "Count", typeof(int)),
                NewType(os, "Ratio", typeof(double), "0.00")
            };
            foreach (var t in types) NewMeasurement(os, t);
            os.CommitChanges();
            var view = Navigate(application, "Measurement_ListView");
            var grid = Grid(view);
            // Cell editors are chosen per row, so the helper finds the row of the measurement of
            // the named type and asks for that row's Value editor.
            RepositoryItem Editor(string type) =>
                grid.GetRowCellEditor(grid.FindRow(view.CollectionSource.List.Cast<Measurement>().Single(x => x.MeasurementType.Name == type)), Column(view, "Value"));

            var date = Assert.IsType<RepositoryItemDateEdit>(Editor("When"));
            Assert.Equal((MaskType.DateTime, "d"), (date.Mask.MaskType, date.Mask.EditMask));
            Assert.IsType<RepositoryItemCheckEdit>(Editor("Ok"));
            var code = Assert.IsType<RepositoryItemStringEdit>(Editor("Code"));
            Assert.Equal((MaskType.RegEx, "[A-Z]+"), (code.Mask.MaskType, code.Mask.EditMask));
            Assert.Equal(new[] { "red" }, ((IEnumerable)Assert.IsType<RepositoryItemLookUpEdit>(Editor("Color")).DataSource).Cast<string>());
            // Unmasked decimal and int get the default masks "N2" and "D". The double with a mask
            // falls back to a string editor with a numeric mask.
            Assert.Equal("N2", Assert.IsType<RepositoryItemDecimalEdit>(Editor("Weight")).Mask.EditMask);
            Assert.Equal("D", Assert.IsType<RepositoryItemIntegerEdit>(Editor("Count")).Mask.EditMask);
            var ratio = Assert.IsType<RepositoryItemStringEdit>(Editor("Ratio"));
            Assert.Equal((MaskType.Numeric, "0.00"), (ratio.Mask.MaskType, ratio.Mask.EditMask));
            // Rebuilt controls get new cell editors, not the disposed ones.
            view.LoadModel(true);
            // LoadModel(true) rebuilds the controls, so the grid has to be fetched again before
            // comparing editors.
            grid = Grid(view);
            Assert.NotSame(ratio, Editor("Ratio"));

            // A type the detail mapping does not list gets a nested detail editor.
            var dos = application.CreateObjectSpace();
            // Ratio's double value gets a nested detail editor whose frame holds a view, while the
            // DateTime type of When maps to a date editor.
            var detail = Show(application, application.CreateDetailView(dos, dos.GetObject(view.CollectionSource.List.Cast<Measurement>().Single(x => x.MeasurementType.Name == "Ratio"))));
            var nested = Assert.IsType<DetailPropertyEditor>(detail.FindItem("Value"));
            Assert.NotNull(nested.Frame.View);
            Assert.IsType<DatePropertyEditor>(Show(application, application.CreateDetailView(dos, dos.GetObject(view.CollectionSource.List.Cast<Measurement>().Single(x => x.MeasurementType.Name == "When")))).FindItem("Value"));
        }

        [Fact]
        public void J14_CopyCellAboveKeysInTheGridAndInAnOpenEditor() {
            var application = TestApplication.Create();
            var os = application.CreateObjectSpace();
            // Three rows with Cycle "c1" to "c3", and the new-item row at the bottom, so the copy
            // keys can be checked against the row above.
            var type = NewType(os, "Length", typeof(decimal));
            for (int i = 1; i <= 3; i++) NewMeasurement(os, type, i.ToString()).Cycle = "c" + i;
            os.CommitChanges();
            ((IModelListView)application.Model.Views["Measurement_ListView"]).NewItemRowPosition = DevExpress.Persistent.Base.NewItemRowPosition.Bottom;
            var view = Navigate(application, "Measurement_ListView");
            var grid = Grid(view);
            grid.FocusedColumn = Column(view, "Cycle");
            string Cycle(int handle) => (string)grid.GetRowCellValue(handle, grid.FocusedColumn);

            // Each copy key returns true when handled and takes the value from the row above. F8
            // on row 2 copies "c2" from row 1. Ctrl+Shift+2 in an open editor on row 1 copies "c1"
            // from row 0. Ctrl+/ on row 2 then copies the new "c1" of row 1. F8 on row 0 has no
            // row above and leaves "c1".
            grid.FocusedRowHandle = 2;
            Assert.True(grid.PressKey(Keys.F8));
            Assert.Equal("c2", Cycle(2));
            grid.FocusedRowHandle = 1;
            grid.ShowEditor();
            Assert.True(grid.PressKey(Keys.Control | Keys.Shift | Keys.D2));
            Assert.Equal("c1", Cycle(1));
            grid.HideEditor();
            grid.FocusedRowHandle = 2;
            Assert.True(grid.PressKey(Keys.Control | Keys.OemQuestion));
            Assert.Equal("c1", Cycle(2));
            grid.FocusedRowHandle = 0;
            grid.PressKey(Keys.F8);
            Assert.Equal("c1", Cycle(0));

            // The new-item row at the bottom takes the last row's value and becomes a row.
            grid.SetRowCellValue(2, grid.FocusedColumn, "last");
            // The bottom new-item row copies "last" from row 2, and the new object is already in
            // the collection, which now counts 4.
            grid.FocusedRowHandle = GridControl.NewItemRowHandle;
            grid.PressKey(Keys.F8);
            Assert.Equal("last", Cycle(GridControl.NewItemRowHandle));
            Assert.Equal(4, view.CollectionSource.List.Count);

            // Read-only columns are left alone; leaving the new-item row commits it as a row.
            grid.FocusedRowHandle = 1;
            // Focusing row 1 leaves the new-item row, which then counts as a fourth data row.
            Assert.Equal(4, grid.DataRowCount);
            grid.SetRowCellValue(1, grid.FocusedColumn, "mine");
            // With editing off for the column, F8 leaves "mine" unchanged.
            grid.FocusedColumn.OptionsColumn.AllowEdit = false;
            grid.PressKey(Keys.F8);
            Assert.Equal("mine", Cycle(1));
        }

        [Fact]
        public void J14_NewItemRowAtTheTopCopiesNothing() {
            // With the new-item row at the top there is no row above it. F8 copies nothing, and no
            // object is added to the single measurement.
            var application = TestApplication.Create();
            var os = application.CreateObjectSpace();
            NewMeasurement(os, NewType(os, "Length", typeof(decimal))).Cycle = "c1";
            os.CommitChanges();
            ((IModelListView)application.Model.Views["Measurement_ListView"]).NewItemRowPosition = DevExpress.Persistent.Base.NewItemRowPosition.Top;
            var view = Navigate(application, "Measurement_ListView");
            var grid = Grid(view);
            grid.FocusedColumn = Column(view, "Cycle");
            grid.FocusedRowHandle = GridControl.NewItemRowHandle;
            grid.PressKey(Keys.F8);
            Assert.Null(grid.GetRowCellValue(GridControl.NewItemRowHandle, grid.FocusedColumn));
            Assert.Single(view.CollectionSource.List);
        }

        [Fact]
        public void J14_ColumnMenuTogglesFooterAndDetailAndResetsCustomizations() {
            var application = TestApplication.Create();
            var os = application.CreateObjectSpace();
            var type = NewType(os, "Length", typeof(decimal));
            // Orders "1.10", "2" and "1.9" sort hierarchically as 1.9, 1.10, 2; plain text order
            // would have put "1.10" before "1.9".
            foreach (var order in new[] { "1.10", "2", "1.9" }) NewMeasurement(os, type, order);
            os.CommitChanges();
            var window = Open(application, "Measurement_ListView");
            var view = (ListView)window.View;
            // Column auto width is expected to be off in this list.
            Assert.False(Grid(view).OptionsView.ColumnAutoWidth);
            Grid(view).ShowColumnMenu(Column(view, "OrderNumber")).Items["Sort Ascending"].PerformClick();
            Assert.Equal(new[] { "1.9", "1.10", "2" }, Enumerable.Range(0, 3).Select(h => Grid(view).GetRowCellValue(h, "OrderNumber").ToString()));

            var menu = Grid(view).ShowColumnMenu(Column(view, "Cycle"));
            // "Show Footer" turns the footer on, after which the menu offers "Hide Footer".
            menu.Items["Show Footer"].PerformClick();
            Assert.True(Grid(view).OptionsView.ShowFooter);
            Assert.NotNull(Grid(view).ShowColumnMenu(Column(view, "Cycle")).Items["Hide Footer"]);

            // "Show Detail" replaces the window's view with a new list view in list-and-detail
            // mode. The new view needs CreateControls before its grid exists.
            Grid(view).ShowColumnMenu(Column(view, "Cycle")).Items["Show Detail"].PerformClick();
            var rebuilt = (ListView)window.View;
            Assert.NotSame(view, rebuilt);
            Assert.Equal(MasterDetailMode.ListViewAndDetailView, rebuilt.Model.MasterDetailMode);
            rebuilt.CreateControls();
            Assert.NotNull(Grid(rebuilt).ShowColumnMenu(Column(rebuilt, "Cycle")).Items["Hide Detail"]);

            // A custom width of 333 is set in the model. "Reset Customizations" replaces the view
            // again with one whose width differs from 333 and whose mode is back to list only.
            rebuilt.Model.Columns["Cycle"].Width = 333;
            Grid(rebuilt).ShowColumnMenu(Column(rebuilt, "Cycle")).Items["Reset Customizations"].PerformClick();
            var reset = (ListView)window.View;
            Assert.NotEqual(333, reset.Model.Columns["Cycle"].Width);
            Assert.Equal(MasterDetailMode.ListViewOnly, reset.Model.MasterDetailMode);
        }

        [Fact]
        public void J14_TreeListColumnMenuTogglesTheSummaryFooter() {
            // The editor type is changed in the model before navigating, so the item type list
            // opens as a tree list. Its column menu must hold exactly the three items in this
            // order, and "Show Footer" turns on the summary footer.
            var application = TestApplication.Create();
            ((IModelListView)application.Model.Views["ItemType_ListView"]).EditorType = typeof(TreeListEditor);
            var view = Navigate(application, "ItemType_ListView");
            var tree = ((TreeListEditor)view.Editor).TreeList;
            var menu = tree.ShowColumnMenu(tree.Columns[0]);
            Assert.Equal(new[] { "Show Footer", "Show Detail", "Reset Customizations" }, menu.Items.Select(i => i.Caption));
            menu.Items["Show Footer"].PerformClick();
            Assert.True(tree.OptionsView.ShowSummaryFooter);
        }

        /// <summary>
        /// Hands the list view a fixed in-memory list of SumRow objects instead of querying the
        /// store; ObjectTypeInfo tells the view which type the rows are.
        /// </summary>
        class RowsSource : CollectionSourceBase {
            readonly IList rows;
            public RowsSource(IObjectSpace os, IList rows) : base(os) { this.rows = rows; }
            public override ITypeInfo ObjectTypeInfo => XafTypesInfo.Instance.FindTypeInfo(typeof(SumRow));
            protected override IList CreateList() => rows;
        }

        [Fact]
        public void J14_FooterSumCountsTheSelectedRowsOnly() {
            // Amounts 1.5, 2.25 and 10 feed custom summaries on a bound column and on an unbound
            // column holding Amount * 2. With the first two rows selected, the sums are 1.5 + 2.25
            // = 3.75 and 3 + 4.5 = 7.5. The expected texts use the same formats through ToString,
            // so they match any culture. Unselecting the first row leaves 2.25; the unselected 10
            // is never added.
            var application = TestApplication.Create();
            var os = application.CreateObjectSpace();
            var session = ((DevExpress.ExpressApp.Xpo.XPObjectSpace)os).Session;
            var rows = new[] { 1.5m, 2.25m, 10m }.Select(a => new SumRow(session) { Amount = a }).ToList();
            var view = Show(application, application.CreateListView("SumRow_ListView", new RowsSource(os, rows), true));
            var grid = Grid(view);
            var amount = grid.Columns.AddVisible("Amount");
            amount.DisplayFormat.FormatString = "N2";
            var bound = amount.Summary.Add(SummaryItemType.Custom);
            var twice = grid.Columns.AddVisible("Twice");
            twice.UnboundType = UnboundColumnType.Decimal;
            var unbound = twice.Summary.Add(SummaryItemType.Custom, "Twice", "{0:0.0}");
            // The unbound column has no field, so its cell values come from this handler.
            grid.CustomUnboundColumnData += (s, e) => e.Value = ((SumRow)e.Row).Amount * 2;

            grid.SelectRow(grid.FindRow(rows[0]));
            grid.SelectRow(grid.FindRow(rows[1]));
            Assert.Equal(3.75m.ToString("N2"), bound.SummaryText);
            Assert.Equal(7.5m.ToString("0.0"), unbound.SummaryText);
            grid.UnselectRow(grid.FindRow(rows[0]));
            Assert.Equal(2.25m.ToString("N2"), bound.SummaryText);
        }

        [Fact]
        public void J15_HoveringADescribedValueShowsItsDescription() {
            // Hovering the type cell of order "1" shows "Length described", and the tooltip's
            // active object is keyed by row handle and field. The empty description of order "2",
            // a point in the header (y = 2), and a cell of another column show no hint. In the
            // detail view the type editor shows its type's description, and Cycle shows none.
            var application = TestApplication.Create();
            var os = application.CreateObjectSpace();
            NewMeasurement(os, NewType(os, "Length", typeof(decimal)), "1");
            NewMeasurement(os, NewType(os, "", typeof(decimal)), "2");
            os.CommitChanges();
            var view = Navigate(application, "Measurement_ListView");
            var grid = Grid(view);
            var control = ((GridListEditor)view.Editor).Grid;
            var column = Column(view, "MeasurementType");
            int Row(string order) => grid.FindRow(view.CollectionSource.List.Cast<Measurement>().Single(m => m.OrderNumber.ToString() == order));

            Assert.Equal("Length described", control.ToolTipController.ShowHint(control, Cell(grid, Row("1"), column)));
            Assert.Equal("RowCell_" + Row("1") + "_MeasurementType", control.ToolTipController.ActiveObject);
            Assert.Null(control.ToolTipController.ShowHint(control, Cell(grid, Row("2"), column)));
            Assert.Null(control.ToolTipController.ShowHint(control, new Point(Cell(grid, 0, column).X, 2)));
            Assert.Null(control.ToolTipController.ShowHint(control, Cell(grid, Row("1"), Column(view, "Cycle"))));

            var dos = application.CreateObjectSpace();
            var detail = Show(application, application.CreateDetailView(dos, dos.GetObject(view.CollectionSource.List[0])));
            var container = ((WinLayoutManager)detail.LayoutManager).Container;
            var editor = (BaseEdit)((PropertyEditor)detail.FindItem("MeasurementType")).Control;
            Assert.Equal(((Measurement)detail.CurrentObject).MeasurementType.Description, container.ToolTipController.ShowHint(editor, Point.Empty));
            Assert.Null(container.ToolTipController.ShowHint((BaseEdit)((PropertyEditor)detail.FindItem("Cycle")).Control, Point.Empty));
        }

        [Fact]
        public void J7_ItemLookupOffersOnlyItemsOfTheChosenItemType() {
            // The item test's item type is pipes, so the item lookup must offer pipe alone and not
            // valve.
            var application = LogonAsEmployee();
            var os = application.CreateObjectSpace();
            ItemType pipes = os.CreateObject<ItemType>(), valves = os.CreateObject<ItemType>();
            Item pipe = os.CreateObject<Item>(), valve = os.CreateObject<Item>();
            pipe.Type = pipes;
            valve.Type = valves;
            var test = os.CreateObject<ItemTest>();
            test.ItemType = pipes;
            var detail = Show(application, application.CreateDetailView(os, test));
            var lookup = Assert.IsType<LookUpEdit>(((PropertyEditor)detail.FindItem("Item")).Control);
            Assert.Equal(new[] { pipe }, ((IEnumerable)lookup.Properties.DataSource).Cast<Item>());
        }

        [Fact]
        public void J21_HierarchyNumberEditTakesDigitsInDetailAndDottedTextInTheGrid() {
            // In the detail view the order number editor takes digits only, and typing "7" sets
            // OrderNumber right away. In the grid the mask also allows dots. Typing "1.10" yields
            // a HierarchyNumber edit value, and after closing the editor it reads back as "1.10",
            // keeping the trailing zero instead of becoming "1.1".
            var application = TestApplication.Create();
            var os = application.CreateObjectSpace();
            var m = NewMeasurement(os, NewType(os, "Length", typeof(decimal)), "1");
            var detail = Show(application, application.CreateDetailView(os, m));
            var edit = Assert.IsType<HierarchyNumberEdit>(detail.FindItem("OrderNumber"));
            var control = (StringEdit)edit.Control;
            Assert.Equal((MaskType.RegEx, "[0-9]*"), (control.Properties.Mask.MaskType, control.Properties.Mask.EditMask));
            control.Text = "7";
            Assert.Equal("7", m.OrderNumber.ToString());
            os.CommitChanges();

            var view = Navigate(application, "Measurement_ListView");
            var grid = Grid(view);
            var item = Assert.IsType<RepositoryItemStringEdit>(Column(view, "OrderNumber").ColumnEdit);
            Assert.Equal("[0-9.]*", item.Mask.EditMask);
            grid.FocusedRowHandle = 0;
            grid.FocusedColumn = Column(view, "OrderNumber");
            grid.ShowEditor();
            grid.ActiveEditor.Text = "1.10";
            Assert.IsType<HierarchyNumber>(grid.ActiveEditor.EditValue);
            grid.CloseEditor();
            Assert.Equal("1.10", ((Measurement)grid.GetRow(0)).OrderNumber.ToString());
        }
    }
}

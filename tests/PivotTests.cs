/*
 * Tests the pivot list editor on the item test list. Two collections of each item test are spread
 * into columns per key: one value column per item property type and one check column per test
 * type. Each test builds a two-company store with Anna, which logs on an employee of company A. It
 * may then change the pivot nodes of the application model, and runs its checks inside the live
 * main window through InMainWindow. Model changes are always made before InMainWindow starts the
 * application. Any assertion that fails inside the window is rethrown once the form has closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Brinerix.Module;
using Brinerix.Module.Core;
using Brinerix.Module.Items;
using Brinerix.Module.Measurements;
using Brinerix.Module.Security;
using Brinerix.Win;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Templates;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Soltador.Model;
using Soltador.Win.Editors;
using Xunit;

namespace Brinerix.Tests {
    public class PivotTests {
        // EXAMPLE\anna works for company A, which has the item property types Length (decimal,
        // mask "n1") and Color (string) and the test types Hardness and Tensile; company B has
        // Weight and Impact. Anna's item test has Length 12.5 and a Hardness test.
        static BrinerixWindowsFormsApplication Anna() {
            // Setup uses two object spaces. Everything except the item test is committed before
            // the logon. The item test and its Length value and Hardness test are created in a
            // fresh space after LogonAs, so they are made under the employee's logon.
            var application = TestApplication.Create();
            var os = application.CreateObjectSpace();
            var a = os.CreateObject<Company>();
            a.Name = "A";
            var b = os.CreateObject<Company>();
            b.Name = "B";
            var anna = os.CreateObject<Employee>();
            anna.UserName = @"EXAMPLE\anna";
            anna.SetPassword("");
            anna.Company = a;
            var dec = NewDataType(os, typeof(decimal));
            var text = NewDataType(os, typeof(string));
            NewPropertyType(os, a, "Length", dec, "n1");
            NewPropertyType(os, a, "Color", text, null);
            NewPropertyType(os, b, "Weight", dec, null);
            foreach (var t in new[] { "Hardness", "Tensile", "Impact" }) {
                var testType = os.CreateObject<TestType>();
                testType.Name = testType.CommonName = t;
                // Impact goes to company B, so company A owns exactly Hardness and Tensile, the
                // two test keys the tests expect to see as columns.
                testType.Company = t == "Impact" ? b : a;
            }
            os.CommitChanges();
            TestApplication.LogonAs(application, @"EXAMPLE\anna");
            // The earlier object space was opened under the previous logon, so a new one is opened
            // for the employee's data.
            os = application.CreateObjectSpace();
            var itemTest = os.CreateObject<ItemTest>();
            itemTest.Description = "first";
            var length = os.CreateObject<ItemOnTestProperty>();
            // Objects of the earlier object space can't be assigned in this one, so Find fetches
            // the committed property type again here by its Name.
            length.Property = Find<ItemPropertyType>(os, "Length");
            length.ItemTest = itemTest;
            length.Value = 12.5m;
            var test = os.CreateObject<Test>();
            test.TestType = Find<TestType>(os, "Hardness");
            test.ItemTest = itemTest;
            os.CommitChanges();
            return application;
        }

        /// <summary>
        /// Records a .NET type by short and full name; for decimal that is "Decimal" and
        /// "System.Decimal".
        /// </summary>
        static DataType NewDataType(IObjectSpace os, Type type) {
            var dataType = os.CreateObject<DataType>();
            dataType.TypeName = type.Name;
            dataType.NETType = type.FullName;
            return dataType;
        }

        /// <summary>
        /// A null mask, as for Color, leaves the property type without an edit mask; Name and
        /// CommonName get the same text.
        /// </summary>
        static ItemPropertyType NewPropertyType(IObjectSpace os, Company company, string name, DataType dataType, string mask) {
            var propertyType = os.CreateObject<ItemPropertyType>();
            propertyType.Company = company;
            propertyType.Name = propertyType.CommonName = name;
            propertyType.DataType = dataType;
            propertyType.Mask = mask;
            return propertyType;
        }

        /// <summary>
        /// Looks the object up through a parameterised "Name = ?" criterion; FindObject yields null
        /// when nothing matches.
        /// </summary>
        static T Find<T>(IObjectSpace os, string name) => os.FindObject<T>(CriteriaOperator.Parse("Name = ?", name));

        // Starts the application and acts in its main window once the message loop runs.
        static void InMainWindow(BrinerixWindowsFormsApplication application, Action<ListView> act) {
            // Start runs the message loop and returns only after the main form closes. So the work
            // runs from the first Idle event, when the main window and its view exist, and any
            // exception is kept in failure instead of escaping into the loop.
            Exception failure = null;
            EventHandler idle = null;
            idle = (s, e) => {
                // Idle fires again and again while the loop runs; unsubscribing first makes the
                // action run exactly once.
                System.Windows.Forms.Application.Idle -= idle;
                try { act((ListView)application.MainWindow.View); }
                catch (Exception ex) { failure = ex; }
                // The form is closed even after a failure; otherwise Start would not return and
                // the test would hang.
                application.MainForm.Close();
            };
            System.Windows.Forms.Application.Idle += idle;
            application.Start();
            // ExceptionDispatchInfo rethrows the captured assertion with its original stack trace,
            // so the test fails at the real place.
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>
        /// Single throws when no column or more than one column has the caption, so every lookup
        /// also asserts that captions are unique.
        /// </summary>
        static GridColumn Column(GridView grid, string caption) => grid.Columns.Single(c => c.Caption == caption);
        /// <summary>
        /// Only visible columns, in their on-screen order; hidden key columns don't appear here.
        /// </summary>
        static List<string> Captions(GridView grid) => grid.VisibleColumns.Select(c => c.Caption).ToList();

        // Focuses the cell, opens its editor with F2 as a user does, enters the value and closes it.
        static void EnterInCell(GridView grid, int row, GridColumn column, object value) {
            // Focus has to be on the cell before F2, because F2 opens the editor of the focused
            // cell. If the column can't be edited, ActiveEditor stays null and the assertion
            // fails. CloseEditor posts the typed value to the row.
            grid.FocusedRowHandle = row;
            grid.FocusedColumn = column;
            grid.PressKey(System.Windows.Forms.Keys.F2);
            Assert.NotNull(grid.ActiveEditor);
            grid.ActiveEditor.EditValue = value;
            grid.CloseEditor();
        }

        /// <summary>
        /// Returns the model's pivot node for the collection in the given view, adding it when it
        /// is missing. Calling this twice for the same view and collection yields the same node.
        /// </summary>
        static ISoltadorPivotCollectionNode Pivot(XafApplication application, string viewId, string collection) {
            var pivot = ((ISoltadorPivotRootNode)application.Model.Views[viewId]).SoltadorPivot;
            return pivot[collection] ?? pivot.AddNode<ISoltadorPivotCollectionNode>(collection);
        }

        [Fact]
        public void J13_ItemTestListShowsKeyColumnsOfTheCompanyReadsTypesAndTicks() {
            // Expects the last four visible columns to be company A's keys: the property types
            // Length and Color, then the test types Tensile and Hardness. Company B's Weight and
            // Impact must not appear at all.
            var application = Anna();
            InMainWindow(application, view => {
                var pivot = Assert.IsType<SoltadorPivot>(view.Editor);
                var grid = pivot.GridView;
                var itemTest = (ItemTest)view.CollectionSource.List.Cast<object>().Single();
                int row = grid.FindRow(itemTest);
                Assert.Equal(new[] { "Value Length", "Value Color", "Hardness", "Tensile" },
                    Captions(grid).Skip(Captions(grid).Count - 4));
                Assert.DoesNotContain(grid.Columns, c => c.Caption == "Value Weight" || c.Caption == "Impact");

                var lengthColumn = Column(grid, "Value Length");
                // The property type's "n1" mask is expected on the column's text editor, and the
                // 12.5 entered in Anna is read back into the cell.
                Assert.Equal("n1", ((RepositoryItemTextEdit)lengthColumn.ColumnEdit).Mask.EditMask);
                Assert.Equal(12.5m, grid.GetRowCellValue(row, lengthColumn));
                // Color has no value object yet, so its cell is empty.
                Assert.Null(grid.GetRowCellValue(row, Column(grid, "Value Color")));

                // Entering a value in a missing cell must create the value object: afterwards the
                // item test holds one Color property with "red".
                EnterInCell(grid, row, Column(grid, "Value Color"), "red");
                var color = itemTest.ItemProperties.Single(p => p.Property.Name == "Color");
                Assert.Equal("red", color.Value);
                Assert.Equal("red", grid.GetRowCellValue(row, Column(grid, "Value Color")));

                // Ticking Tensile adds a test of that type and unticking Hardness removes the
                // existing one, so the item test is left with exactly one test, Tensile.
                EnterInCell(grid, row, Column(grid, "Tensile"), true);
                EnterInCell(grid, row, Column(grid, "Hardness"), false);
                Assert.Equal(new[] { "Tensile" }, itemTest.Tests.Select(t => t.TestType.Name));
                Assert.Equal(true, grid.GetRowCellValue(row, Column(grid, "Tensile")));
                Assert.Equal(false, grid.GetRowCellValue(row, Column(grid, "Hardness")));

                // "Hide group Length" hides the key and records it in the VisibleKeys node of the
                // view model. The check item "Length" in another column's menu, here Tensile's,
                // shows it again and sets the node back to visible.
                var menu = grid.ShowColumnMenu(lengthColumn);
                menu.Items.Single(i => i.Caption == "Hide group Length").PerformClick();
                Assert.False(lengthColumn.Visible);
                var visibleKey = ((ISoltadorPivotRootNode)view.Model).SoltadorPivot["ItemProperties"].VisibleKeys["Length"];
                Assert.False(visibleKey.Visible);
                var keyItem = (DXMenuCheckItem)grid.ShowColumnMenu(Column(grid, "Tensile")).Items.Single(i => i.Caption == "Length");
                Assert.False(keyItem.Checked);
                keyItem.PerformClick();
                Assert.True(lengthColumn.Visible);
                Assert.True(visibleKey.Visible);
            });
        }

        [Fact]
        public void KeyValuesListSourceOrdersKeysAfterExplicitOnesAndARootViewFallsBackToAllKeys() {
            // Gives the item test an item whose item type lists only Length, so the nested list's
            // Type.Properties source yields just that key.
            var application = Anna();
            var os = application.CreateObjectSpace();
            var type = os.CreateObject<ItemType>();
            type.Properties.Add(Find<ItemPropertyType>(os, "Length"));
            var item = os.CreateObject<Item>();
            item.Code = "I1";
            item.Type = type;
            // A null criterion finds the single item test made in Anna.
            os.FindObject<ItemTest>(null).Item = item;
            os.CommitChanges();
            // The item tests of an item: Color first (its own key node), then the item type's keys.
            var nested = Pivot(application, "Item_Tests_ListView", "ItemProperties");
            // Keys of ItemProperties elements come from their Property member and are compared
            // through its Name, which is what the key values "Color" and the names in
            // Type.Properties are matched against.
            nested.AllowedKeys.KeyProperty = "Property";
            nested.AllowedKeys.KeyValueSource = "Name";
            nested.AllowedKeys.AddNode<ISoltadorPivotCollectionKeyNode>("first").KeyValue = "Color";
            nested.AllowedKeys.AddNode<ISoltadorPivotCollectionKeyNode>("list").KeyValuesListSource = "Type.Properties";
            // The Value property node makes one "Value <key>" column per key.
            nested.Properties.AddNode<ISoltadorPivotCollectionPropertyNode>("Value");
            // A root list has no master object for the list source: every key of the company is used.
            Pivot(application, "ItemTest_ListView", "ItemProperties").AllowedKeys
                .AddNode<ISoltadorPivotCollectionKeyNode>("list").KeyValuesListSource = "Type.Properties";
            // Explicit key values alone choose the keys and their order.
            var testKeys = Pivot(application, "ItemTest_ListView", "Tests").AllowedKeys;
            // Index 1 for Tensile and 2 for Hardness puts Tensile first, the reverse of the order
            // shown by the J13 test.
            foreach (var (key, index) in new[] { ("Tensile", 1), ("Hardness", 2) }) {
                var keyNode = testKeys.AddNode<ISoltadorPivotCollectionKeyNode>(key);
                keyNode.KeyValue = key;
                keyNode.Index = index;
            }
            InMainWindow(application, view => {
                var root = ((SoltadorPivot)view.Editor).GridView;
                // The root list ignores the list source and keeps the default key order: Length,
                // then Color.
                Assert.Equal(new[] { "Value Length", "Value Color" }, Captions(root).Where(c => c.StartsWith("Value ")));
                Assert.Equal(new[] { "Tensile", "Hardness" }, Captions(root).Skip(Captions(root).Count - 2));

                // The item's detail view gets its own object space and a view window, so its
                // nested Tests list builds a pivot with the item as master object.
                var detailSpace = application.CreateObjectSpace();
                var detail = application.CreateDetailView(detailSpace, detailSpace.FindObject<Item>(null));
                application.CreateWindow(TemplateContext.View, null, false).SetView(detail);
                detail.CreateControls();
                var tests = ((ListPropertyEditor)detail.FindItem("Tests")).ListView;
                var grid = ((SoltadorPivot)tests.Editor).GridView;
                // With a master object, Color comes first from its explicit node, then Length from
                // the item type's Properties. The cell of row 0 still shows the 12.5 entered in
                // Anna.
                Assert.Equal(new[] { "Value Color", "Value Length" }, Captions(grid).Where(c => c.StartsWith("Value ")));
                Assert.Equal(12.5m, grid.GetRowCellValue(0, Column(grid, "Value Length")));
            });
        }

        [Fact]
        public void KeysHideAndShowTogetherAtTheirPlaceTicksNeverDuplicateAndCaptionsFollowTheFormat() {
            var application = Anna();
            var properties = Pivot(application, "ItemTest_ListView", "ItemProperties");
            // With "{0} {1}" the key comes first and the property caption second: key Length and
            // property "Value" give "Length Value".
            properties.CaptionFormat = "{0} {1}";
            // A second property node gives each key a second column: Length gets "Length Value"
            // and "Length No.".
            properties.Properties.AddNode<ISoltadorPivotCollectionPropertyNode>("OrderNumber").Caption = "No.";
            var tests = Pivot(application, "ItemTest_ListView", "Tests");
            tests.CaptionFormat = "[{0}] {1}";
            // Adding a VisibleKeys node for Tensile starts that key hidden, as the assertion after
            // the start shows; its Visible becomes true once the key is shown from the menu.
            var tensileKey = tests.VisibleKeys.AddNode<ISoltadorPivotCollectionKeyVisibleNode>("Tensile");
            tensileKey.KeyValue = "Tensile";
            InMainWindow(application, view => {
                var grid = ((SoltadorPivot)view.Editor).GridView;
                var itemTest = (ItemTest)grid.GetRow(0);
                // Columns are grouped per key: both of Length's columns, then both of Color's,
                // then the Hardness check column.
                Assert.Equal(new[] { "Length Value", "Length No.", "Color Value", "Color No.", "[Hardness]" }, Captions(grid).Skip(Captions(grid).Count - 5));
                Assert.False(Column(grid, "[Tensile]").Visible);

                // Hiding a key hides all its columns; after a move they come back where they were.
                grid.ShowColumnMenu(Column(grid, "Length No.")).Items.Single(i => i.Caption == "Hide group Length").PerformClick();
                Assert.Equal(new[] { "Color Value", "Color No.", "[Hardness]" }, Captions(grid).Skip(Captions(grid).Count - 3));
                // Moves Hardness to the front while Length is hidden, to check that showing Length
                // again doesn't disturb the move.
                Column(grid, "[Hardness]").VisibleIndex = 0;
                var menu = grid.ShowColumnMenu(Column(grid, "[Hardness]"));
                // The menu holds one check item per key. The expected values contain two unchecked
                // items for the hidden keys, Length and Tensile, and two checked ones for Color
                // and Hardness.
                Assert.Equal(new[] { false, true, true, false }, menu.Items.OfType<DXMenuCheckItem>().Select(i => i.Checked));
                menu.Items.Single(i => i.Caption == "Length").PerformClick();
                // Hardness stays where it was moved, and Length's columns return to their old
                // place, ahead of Color's.
                Assert.Equal("[Hardness]", Captions(grid)[0]);
                Assert.Equal(new[] { "Length Value", "Length No.", "Color Value", "Color No." }, Captions(grid).Skip(Captions(grid).Count - 4));
                menu.Items.Single(i => i.Caption == "Tensile").PerformClick();
                // Showing Tensile puts its column last and sets its VisibleKeys node to visible.
                Assert.Equal("[Tensile]", Captions(grid).Last());
                Assert.True(tensileKey.Visible);

                // Setting the same tick twice must not add a second Tensile test, and ticking
                // Hardness, which already has a test, must not duplicate it. Two unticks then
                // remove the one Tensile test without error.
                grid.SetRowCellValue(0, Column(grid, "[Tensile]"), true);
                grid.SetRowCellValue(0, Column(grid, "[Tensile]"), true);
                grid.SetRowCellValue(0, Column(grid, "[Hardness]"), true);
                Assert.Equal(new[] { "Hardness", "Tensile" }, itemTest.Tests.Select(t => t.TestType.Name).OrderBy(n => n));
                grid.SetRowCellValue(0, Column(grid, "[Tensile]"), false);
                grid.SetRowCellValue(0, Column(grid, "[Tensile]"), false);
                Assert.Equal(new[] { "Hardness" }, itemTest.Tests.Select(t => t.TestType.Name));

                // A new data source drops the remembered cells: a test added elsewhere shows up.
                var other = application.CreateObjectSpace();
                var test = other.CreateObject<Test>();
                test.TestType = Find<TestType>(other, "Tensile");
                test.ItemTest = other.GetObject(itemTest);
                other.CommitChanges();
                // Rollback and Refresh give the grid a new data source; the cell is then read for
                // the item test re-fetched into the view's object space.
                view.ObjectSpace.Rollback();
                view.Refresh();
                Assert.Equal(true, grid.GetRowCellValue(grid.FindRow(view.ObjectSpace.GetObject(itemTest)), Column(grid, "[Tensile]")));
            });
        }
    }
}

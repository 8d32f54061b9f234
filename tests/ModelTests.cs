/*
 * Drives the application's UI layer the way a logged-on employee would, through windows, list and
 * detail views, and the Save, Delete and custom actions. It also reads the application model built
 * from stored differences. A refused action comes back as a ValidationException when the action
 * runs, and the tests compare its message. Model tests create applications over a store named by a
 * new Guid. Differences written by one application are then read by the next one created over the
 * same store.
 */
using System;
using System.Linq;
using Brinerix.Module;
using Brinerix.Module.Core;
using Brinerix.Module.Items;
using Brinerix.Module.Measurements;
using Brinerix.Module.Parties;
using Brinerix.Module.Security;
using Brinerix.Module.Controllers;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.ViewVariantsModule;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using Soltador.Model;
using Xafari.Security.Xpo;
using Xunit;

namespace Brinerix.Tests {
    public class ModelTests {
        // Logged on as "userA", an employee of company "A" in role Users.
        static XafApplication CreateAsEmployee() {
            var app = TestApplication.Create();
            using (var os = app.CreateObjectSpace()) {
                var c = os.CreateObject<Company>(); c.Name = "A";
                var e = os.CreateObject<Employee>(); e.UserName = "userA"; e.Company = c;
                // The Users role is looked up and not created, so it must already exist in the
                // test application's data.
                e.Roles.Add(os.FindObject<XafariSecuritySystemRole>(CriteriaOperator.Parse("Name = 'Users'")));
                os.CommitChanges();
            }
            TestApplication.LogonAs(app, "userA");
            return app;
        }

        /// <summary>
        /// Creates the object in the given space and runs the optional setter on it before
        /// returning it.
        /// </summary>
        static T Add<T>(IObjectSpace os, Action<T> set = null) { var o = os.CreateObject<T>(); set?.Invoke(o); return o; }

        // A root list view of the type in a window of its own, as the Save and Delete actions see it.
        static Window ListWindow(XafApplication app, Type type) {
            var window = app.CreateWindow(TemplateContext.View, null, false);
            // Controls are created so that the list editor exists. The delete test uses that
            // editor's grid to select rows.
            window.SetView(app.CreateListView(app.CreateObjectSpace(), type, true));
            window.View.CreateControls();
            return window;
        }

        /// <summary>
        /// Runs the first action with the given id and returns the validation message that refused
        /// it.
        /// </summary>
        static string Refused(Window window, string actionId) =>
            Assert.Throws<ValidationException>(() => window.Actions.First(a => a.Id == actionId).DoExecute()).Message;

        static void Saves(Window window) => window.Actions.First(a => a.Id == "Save").DoExecute();

        [Fact]
        public void J20_SaveIsRefusedWithTheRulesMessage() {
            var app = CreateAsEmployee();
            var window = ListWindow(app, typeof(ItemType));
            // The new item type has no Name.
            Add<ItemType>(window.View.ObjectSpace, t => t.CommonName = "c");
            Assert.Contains("\"Name\"", Refused(window, "Save"));
            // A refused save leaves the object space's changes pending.
            Assert.True(window.View.ObjectSpace.IsModified);
        }

        [Fact]
        public void SaveRulesUniqueParentEmailValueTypeAndWarnings() {
            var app = CreateAsEmployee();
            var window = ListWindow(app, typeof(ItemType));
            var os = window.View.ObjectSpace;
            var a = Add<ItemType>(os, t => { t.Name = "a"; t.CommonName = "a"; });
            Saves(window);
            // A second type with the same name is refused with the uniqueness message.
            var b = Add<ItemType>(os, t => { t.Name = "a"; t.CommonName = "b"; });
            Assert.Equal("Type already exists.", Refused(window, "Save"));
            // b and a are each other's parent, so the save is refused.
            b.Name = "b"; b.Parent = a; a.Parent = b;
            Assert.Contains("Cannot select yourself as parent.", Refused(window, "Save"));
            // Breaking the loop lets both objects save.
            a.Parent = null;
            Saves(window);

            var text = Add<DataType>(os, d => { d.TypeName = "Int"; d.NETType = "System.Int32"; });
            // Each name gets a Guid so that only the identifier can repeat.
            MeasurementType Type(string identifier) => Add<MeasurementType>(os, t => { t.Name = "m" + identifier + Guid.NewGuid(); t.CommonName = "m"; t.DataType = text; t.Identifier = identifier; });
            // Two types with a null identifier save together; only a repeated "X" is refused.
            Type(null); Type(null); Type("X");
            Saves(window);
            var duplicate = Type("X");
            Assert.Contains("unique", Refused(window, "Save"));
            duplicate.Identifier = "Y";
            // "abc" cannot be read as the Int32 data type, so the measurement value is refused.
            var measurement = Add<Measurement>(os, m => { m.MeasurementType = duplicate; m.Value = "abc"; });
            Assert.Equal("Value is not of correct type.", Refused(window, "Save"));
            measurement.Value = "42";
            // A measurement with no value saves.
            Add<Measurement>(os, m => m.MeasurementType = duplicate);
            Saves(window);

            var employee = os.GetObject((Employee)SecuritySystem.CurrentUser);
            // "nobody" does not match the email pattern.
            employee.FirstName = "A"; employee.FamilyName = "B"; employee.Email = "nobody";
            Assert.Contains("pattern", Refused(window, "Save"));
            employee.Email = "a@b.com";
            // An ItemTest with nothing filled in adds no rule that stops the save.
            Add<ItemTest>(os);
            Saves(window);
        }

        [Fact]
        public void DeleteRefusesReferencedObjects() {
            var app = CreateAsEmployee();
            var window = ListWindow(app, typeof(Item));
            var os = window.View.ObjectSpace;
            var type = Add<ItemType>(os, t => { t.Name = "t"; t.CommonName = "t"; t.Category = Add<ItemCategory>(os, c => { c.Name = "c"; c.CommonName = "c"; }); });
            var used = Add<Item>(os, i => { i.Code = "used"; i.Type = type; });
            Add<Item>(os, i => { i.Code = "free"; i.Type = type; });
            Add<ItemTest>(os, t => t.Item = used);
            Saves(window);
            // Refreshing reloads the grid with the saved rows so that FindRow can locate them.
            window.View.Refresh();
            var list = (ListView)window.View;
            var grid = ((DevExpress.ExpressApp.Win.Editors.GridListEditor)list.Editor).GridView;
            grid.SelectRow(grid.FindRow(used));
            // An item that has an item test cannot be deleted.
            Assert.Equal("This Item is tested. Delete tests", Refused(window, "Delete"));
            // The item with no tests is deleted, which leaves one item.
            grid.ClearSelection(); grid.SelectRow(grid.FindRow(os.FindObject<Item>(CriteriaOperator.Parse("Code = 'free'"))));
            window.Actions.First(a => a.Id == "Delete").DoExecute();
            Assert.Single(os.GetObjects<Item>());

            // The remaining item reaches the category through its type.
            var categories = ListWindow(app, typeof(ItemCategory));
            ((ListView)categories.View).CurrentObject = categories.View.ObjectSpace.FindObject<ItemCategory>(null);
            // The item that remains keeps the category in use through its type, so deleting the
            // category is refused.
            Assert.Equal("This Item Category is linked to Items.", Refused(categories, "Delete"));
        }
        [Fact]
        public void J16_NestedMeasurementsSwitchVariantAndAddCyclicOnes() {
            var app = CreateAsEmployee();
            Test test;
            using (var os = app.CreateObjectSpace()) {
                var type = Add<TestType>(os, t => { t.Name = "t"; t.CommonName = "t"; });
                test = Add<Test>(os, t => { t.ItemTest = Add<ItemTest>(os); t.TestType = type; });
                Add<Measurement>(os, m => m.Test = test);
                var next = Add<Test>(os, t => { t.ItemTest = Add<ItemTest>(os); t.TestType = type; });
                Add<Measurement>(os, m => m.Test = next);
                os.CommitChanges();
            }
            var window = app.CreateWindow(TemplateContext.View, null, false);
            var detailOs = app.CreateObjectSpace();
            var detail = app.CreateDetailView(detailOs, detailOs.GetObject(test));
            window.SetView(detail);
            detail.CreateControls();
            var measurements = detail.GetItems<ListPropertyEditor>().Single(e => e.PropertyName == "Measurements");
            // The nested frame belongs to the Measurements property editor inside the test's
            // detail view.
            var nested = measurements.Frame;
            var add = nested.Actions.First(a => a.Id == "AddNewCyclicMeasurement");
            var variants = nested.GetController<ChangeVariantController>().ChangeVariantAction;
            Assert.Equal("Test_Measurements_ListView", nested.View.Id);
            // The cyclic add action stays inactive while the plain measurements list is shown.
            Assert.False(add.Active);
            // The detail view moves to the next test; its measurements are the ones watched.
            detail.CurrentObject = detailOs.GetObjects<Test>().Single(t => t.Oid != test.Oid);
            var current = (Test)detail.CurrentObject;
            // Once a measurement on the current test has cycles, running New switches the nested
            // view to the cycle variant.
            current.Measurements[0].HasMeasurementCycles = true;
            nested.GetController<DevExpress.ExpressApp.SystemModule.NewObjectViewController>().NewObjectAction.DoExecute();
            Assert.Equal("Test_Measurements_Cycle_ListView", nested.View.Id);
            // The property editor's ListView is the switched view and not a stale one.
            Assert.Same(nested.View, measurements.ListView);
            Assert.True(add.Active);
            // Switching variants by hand is disabled while the cycle view is shown.
            Assert.False(variants.Active);
            current.Measurements[1].HasMeasurementCycles = true;
            var before = DateTime.Now;
            // Two measurements have cycles, so one run adds two measurements, taking the count
            // from 2 to 4. Each is dated between the recorded time and now.
            add.DoExecute();
            Assert.Equal(4, current.Measurements.Count);
            Assert.All(current.Measurements.Skip(2), m => Assert.InRange(m.Date, before, DateTime.Now));
            // With automatic dates off in the company configuration, the next two measurements
            // keep the default DateTime.
            current.Measurements[0].Company.Config.AutoInsertMeasurementDate = false;
            add.DoExecute();
            Assert.Equal(new[] { default(DateTime), default(DateTime) }, current.Measurements.Skip(4).Select(m => m.Date));

            var testType = current.TestType;
            testType.HasMeasurementCycles = true;
            // The starting cycle text is read from the module's resources, so the assertion does
            // not depend on its wording.
            var text = new System.Resources.ResourceManager("Brinerix.Module.Properties.Resources", typeof(BrinerixModule).Assembly).GetString("TestTypeStartingCycle");
            Assert.Equal(text, testType.StartingCycle);
            testType.HasMeasurementCycles = false;
            Assert.Null(testType.StartingCycle);
            // A separate object space commits the order number, and a new one checks that it was
            // stored.
            using (var os = app.CreateObjectSpace()) { os.GetObject(test).TestType.OrderNumber = 3; os.CommitChanges(); }
            using (var os = app.CreateObjectSpace()) Assert.Equal(3, os.GetObject(test).TestType.OrderNumber);
        }

        [Fact]
        public void J22_UserDifferencesAreStoredAndReadBackOldKeysMoveAndShowDetailViewDefaults() {
            string store = Guid.NewGuid().ToString();
            var app = TestApplication.Create(store: store);
            ((IModelListView)app.Model.Views["Item_ListView"]).Caption = "Mine";
            app.Exit();
            using (var os = app.CreateObjectSpace()) {
                // Exactly one difference exists, and it belongs to the current user in the Win
                // context.
                var user = os.GetObjects<ModelDifference>().Single();
                Assert.Equal(SecuritySystem.CurrentUserId.ToString(), user.UserId);
                Assert.Equal("Win", user.ContextId);
                // A shared difference is stored holding KeyValueSource on the pivot's collection
                // node.
                var shared = Add<ModelDifference>(os, d => d.ContextId = "Win");
                Add<ModelDifferenceAspect>(os, a => {
                    a.Name = ""; a.Owner = shared;
                    a.Xml = "<Application><Views><ListView Id=\"ItemTest_ListView\"><SoltadorPivot>" +
                        "<SoltadorPivotCollectionNode CollectionName=\"Tests\" KeyValueSource=\"Name\" /></SoltadorPivot></ListView></Views></Application>";
                });
                os.CommitChanges();
            }
            // A new application over the same store merges both differences into its model.
            var model = TestApplication.Create(store: store).Model;
            Assert.Equal("Mine", model.Views["Item_ListView"].Caption);
            var tests = ((ISoltadorPivotRootNode)model.Views["ItemTest_ListView"]).SoltadorPivot["Tests"];
            // The value stored on the collection node now reads from AllowedKeys, and the key
            // property defaults to TestType.
            Assert.False(tests.HasValue("KeyValueSource"));
            Assert.Equal("Name", tests.AllowedKeys.KeyValueSource);
            Assert.Equal("TestType", tests.AllowedKeys.KeyProperty);

            var list = (IModelShowDetailView)model.Views["Item_ListView"];
            Assert.True(list.ShowDetailView);
            ((IModelDefaultShowDetailView)model.Views).DefaultShowDetailViewFromListView = false;
            Assert.False(list.ShowDetailView);
        }

        [Fact]
        public void J14_ColumnWidthsComeFromTheMemberSettingOrItsType() {
            string store = Guid.NewGuid().ToString();
            using (var os = TestApplication.Create(store: store).CreateObjectSpace()) {
                var shared = Add<ModelDifference>(os, d => d.ContextId = "Win");
                Add<ModelDifferenceAspect>(os, a => {
                    a.Name = ""; a.Owner = shared;
                    // The member-level width of 120 is defined together with a new list view of
                    // the same class.
                    a.Xml = "<Application><BOModel><Class Id=\"Brinerix.Module.Geography.Country\"><OwnMembers><Member Id=\"Code\" DefaultListViewWidth=\"120\" />" +
                        "</OwnMembers></Class></BOModel><Views><ListView Id=\"Country_Wide_ListView\" ClassName=\"Brinerix.Module.Geography.Country\" /></Views></Application>";
                });
                os.CommitChanges();
            }
            var views = TestApplication.Create(store: store).Model.Views;
            int Width(string view, string column) => ((IModelListView)views[view]).Columns[column].Width;
            // The new view takes the member's width, while the stock views keep the widths they
            // already had.
            Assert.Equal(120, Width("Country_Wide_ListView", "Code"));
            Assert.Equal(60, Width("Country_ListView", "Code"));
            Assert.Equal(80, Width("Country_ListView", "Name"));
            Assert.Equal(80, Width("Measurement_ListView", "Date"));
        }

        [Fact]
        public void SoltadorPivotNodesAnswerFromDomainLogic() {
            var view = (ISoltadorPivotRootNode)TestApplication.Create().Model.Views["ItemTest_ListView"];
            var collection = view.SoltadorPivot["ItemProperties"];
            Assert.Contains("Tests", collection.Collections);
            // Collections are listed in name order.
            Assert.Equal(collection.Collections.OrderBy(c => c), collection.Collections);
            var keys = collection.AllowedKeys;
            Assert.Contains("Property", keys.KeyCandidates);
            Assert.Contains("Name", keys.KeyValueSourceCandidates);
            // ItemTypes is not offered as a key value source.
            Assert.DoesNotContain("ItemTypes", keys.KeyValueSourceCandidates);
            Assert.Equal(typeof(ItemPropertyType).FullName, keys.KeyType);
            // An unknown key property gives no key type.
            keys.KeyProperty = "Nope";
            Assert.Null(keys.KeyType);
        }
    }
}

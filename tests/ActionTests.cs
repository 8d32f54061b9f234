/*
 * Drives a Windows Forms XAF application as a user would: it uses the main window's navigation
 * items, list and detail views, grid selections and actions, then checks the results in fresh
 * object spaces. Create seeds two companies with one employee each and logs on. Navigate and
 * ShowDetail build views and their controls, which Select needs because it works on the grid
 * editor, and Action finds an action in a frame by id. The facts cover per-company test numbering,
 * copying item-type properties, test actions limited to non-templates, template cloning, the ERP
 * import, removal of targetless permissions, date stamping and company-based list filtering.
 */
using System;
using System.IO;
using System.Linq;
using Brinerix.Module;
using Brinerix.Module.Items;
using Brinerix.Module.Measurements;
using Brinerix.Module.Security;
using Brinerix.Module.Tolerances;
using Brinerix.Win;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security.Strategy;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using Xafari.Security.Xpo;
using Xunit;

namespace Brinerix.Tests {
    public class ActionTests {
        // Companies A (prefix "T") and B (prefix "B"), each with an employee "userA"/"userB" in role Users.
        static BrinerixWindowsFormsApplication Create(string logon = "userA") {
            // Each call builds its own application, so the facts share no views or object spaces.
            var app = TestApplication.Create();
            using (var os = app.CreateObjectSpace()) {
                // The Users role is looked up, not created, so it must already exist before this
                // seeding runs.
                var users = os.FindObject<XafariSecuritySystemRole>(CriteriaOperator.Parse("Name = 'Users'"));
                foreach (var name in new[] { "A", "B" }) {
                    var c = os.CreateObject<Company>();
                    // Company A numbers tests with prefix T and company B with prefix B, both
                    // showing the prefix in the formatted number.
                    c.Name = name; c.Config.TestNumberPrefix = name == "A" ? "T" : "B"; c.Config.UsePrefixInFormat = true;
                    var e = os.CreateObject<Employee>();
                    e.UserName = "user" + name; e.Company = c; e.Roles.Add(users);
                }
                os.CommitChanges();
            }
            // Passing null leaves the application with no logged-on user. The domain-style name
            // used by other facts logs on as an administrator, who in J3 sees every company's
            // data.
            if (logon != null) TestApplication.LogonAs(app, logon);
            return app;
        }

        /// <summary>
        /// Creates the object in the given object space and runs the optional setter on it; nothing
        /// is committed, so the caller decides when to save.
        /// </summary>
        static T Add<T>(IObjectSpace os, Action<T> set = null) { var o = os.CreateObject<T>(); set?.Invoke(o); return o; }
        /// <summary>
        /// Finds a company by its Name; FindObject gives null when no such company exists.
        /// </summary>
        static Company CompanyOf(IObjectSpace os, string name) => os.FindObject<Company>(CriteriaOperator.Parse("Name = ?", name));

        /// <summary>
        /// Each call creates a new main window with its own controllers; J3 opens one per
        /// navigation, so each list starts from a fresh window.
        /// </summary>
        static Window MainWindow(XafApplication app) => app.CreateWindow(TemplateContext.ApplicationWindow, null, true);

        // Executes a navigation item of the main window, as the user clicks it, and shows the view.
        static ListView Navigate(Window window, string itemId) {
            var nav = window.GetController<ShowNavigationItemController>().ShowNavigationItemAction;
            nav.DoExecute(nav.Items.FindItemByID(itemId));
            // Controls are created so the list has a GridListEditor whose grid Select can use; the
            // cast fails if the item opens a detail view.
            window.View.CreateControls();
            return (ListView)window.View;
        }

        static DetailView ShowDetail(XafApplication app, object obj, out Window window) {
            // The detail view gets its own object space, so its edits stay separate from the
            // list's and are seen elsewhere only after a commit or a Refresh.
            var os = app.CreateObjectSpace();
            var view = app.CreateDetailView(os, os.GetObject(obj));
            // A non-main window in the View template context, whose controllers supply the actions
            // the facts look up by id.
            window = app.CreateWindow(TemplateContext.View, null, false);
            window.SetView(view);
            view.CreateControls();
            return view;
        }

        static void Select(ListView view, params object[] objects) {
            var grid = ((GridListEditor)view.Editor).GridView;
            // Clearing first makes the selection exactly the given objects. Each object is brought
            // into the view's object space before FindRow, since the grid holds that space's
            // instances.
            grid.ClearSelection();
            foreach (var o in objects) grid.SelectRow(grid.FindRow(view.ObjectSpace.GetObject(o)));
        }

        /// <summary>
        /// First throws if the frame has no action with this id, so a misspelled id fails the fact.
        /// </summary>
        static ActionBase Action(Frame frame, string id) => frame.Actions.First(a => a.Id == id);
        /// <summary>
        /// A user can run an action only when it is both active and enabled.
        /// </summary>
        static bool Available(ActionBase a) => a.Active && a.Enabled;

        [Fact]
        public void J5_NumbersNewTestsPerCompanyPrefixFromRootViewsOnly() {
            var app = Create();
            var window = MainWindow(app);
            // New tests are created in the list's object space, so the main window's Save commits
            // them from a root view.
            var os = Navigate(window, "ItemTest_ListView").ObjectSpace;
            var save = Action(window, "Save");
            ItemTest New(Action<ItemTest> set = null) => Add(os, set);
            // A plain test, a template and one with a preset number. All three fall in the
            // logged-on user's company A by default, as the T prefix below shows.
            var first = New(); var template = New(t => t.IsTemplate = true); var numbered = New(t => t.TestNumber = "X7");
            save.DoExecute();
            // The plain test takes T1, the first number of company A's counter with its prefix;
            // the template gets no number and the preset number is kept.
            Assert.Equal("T1", first.TestNumber); Assert.Null(template.TestNumber); Assert.Equal("X7", numbered.TestNumber);
            var other = CompanyOf(os, "B");
            var b = New(t => t.Company = other); var second = New();
            // Formatting is switched off for B before the save, so b gets 1 from B's own counter
            // with no prefix, while A's counter goes on to T2.
            other.Config.UsePrefixInFormat = false;
            save.DoExecute();
            Assert.Equal("1", b.TestNumber); Assert.Equal("T2", second.TestNumber);
            // A company without a Config fails the save; the numbers issued in it are rolled back.
            New();
            New(t => t.Company = Add<Company>(os, c => { c.Name = "C"; c.Config = null; }));
            Assert.ThrowsAny<Exception>(() => save.DoExecute());
            using (var check = app.CreateObjectSpace())
                Assert.Equal(2, check.FindObject<Brinerix.Module.Core.Counter>(CriteriaOperator.Parse("Type = 'T'")).LastGeneratedNumber);
            using (var plain = app.CreateObjectSpace()) {
                // An object space that no view shows: a test committed there gets no number, since
                // only root views number new tests.
                var unnumbered = Add<ItemTest>(plain);
                plain.CommitChanges();
                Assert.Null(unnumbered.TestNumber);
            }
        }

        [Fact]
        public void J6_CopiesNewTypePropertiesToItemsInListAndDetail() {
            var app = Create();
            using (var os = app.CreateObjectSpace()) {
                // The type has property p1 when the item is first committed; p2 is added in a
                // second commit, after the item exists.
                var type = Add<ItemType>(os, t => { t.Name = "t"; });
                type.Properties.Add(Add<ItemPropertyType>(os, p => p.Name = "p1"));
                Add<Item>(os, i => { i.Code = "i"; i.Type = type; });
                os.CommitChanges();
                type.Properties.Add(Add<ItemPropertyType>(os, p => p.Name = "p2"));
                os.CommitChanges();
            }
            var window = MainWindow(app);
            var list = Navigate(window, "ItemType_ListView");
            var copy = Action(window, "CopyPropertyFromItemTypeToItems");
            Select(list, list.CollectionSource.List[0]);
            // Run twice on the selected type; the count below shows that the second run creates no
            // duplicate rows.
            copy.DoExecute(); copy.DoExecute();
            // Counts in a fresh object space, so only committed ItemProperty rows are seen; the
            // action therefore commits its own changes.
            int Count() { using (var os = app.CreateObjectSpace()) return os.GetObjects<ItemProperty>().Count; }
            // Two rows, for the one item and the type's two properties p1 and p2, even after two
            // runs.
            Assert.Equal(2, Count());
            ((ItemType)list.CollectionSource.List[0]).Name = "changed";
            // Editing the selected type leaves the list modified, and the action is then disabled.
            Assert.False(copy.Enabled);
            var detail = ShowDetail(app, list.CollectionSource.List[0], out var detailWindow);
            // p3 is added and committed through another object space, so the detail view sees it
            // only after the Refresh below.
            using (var os = app.CreateObjectSpace()) { os.GetObjects<ItemType>()[0].Properties.Add(Add<ItemPropertyType>(os, p => p.Name = "p3")); os.CommitChanges(); }
            detail.ObjectSpace.Refresh();
            Action(detailWindow, "CopyPropertyFromItemTypeToItems").DoExecute();
            // Run from the detail window, the action adds one row for p3, so the count goes from 2
            // to 3.
            Assert.Equal(3, Count());
        }

        [Fact]
        public void J7_J8_J9_TestActionsRunOnNonTemplatesOnly() {
            var app = Create();
            using (var os = app.CreateObjectSpace()) {
                var type = Add<ItemType>(os, t => t.Name = "t");
                var text = Add<Brinerix.Module.Core.DataType>(os, d => { d.TypeName = "Text"; d.NETType = "System.String"; });
                type.Properties.Add(Add<ItemPropertyType>(os, p => { p.Name = "p1"; p.DataType = text; }));
                var item = Add<Item>(os, i => { i.Code = "i"; i.Type = type; });
                var dec = Add<Brinerix.Module.Core.DataType>(os, d => { d.TypeName = "Dec"; d.NETType = "System.Decimal"; });
                // Local helper for decimal measurement types whose Name and Identifier are both
                // the given id.
                MeasurementType Type(string id, string expression) => Add<MeasurementType>(os, t => { t.Name = t.Identifier = id; t.DataType = dec; t.Expression = expression; });
                var standard = Add<Standard>(os);
                var measured = Add<Test>(os, t => t.ItemTest = Add<ItemTest>(os, i => { i.Description = "test"; i.Item = item; i.Standard = standard; }));
                // Measurement A holds 5; measurement B has no value and is computed from its
                // type's expression.
                Add<Measurement>(os, m => { m.Test = measured; m.MeasurementType = Type("A", null); m.Value = 5; });
                var thrice = Type("B", "[A] * 2");
                Add<Measurement>(os, m => { m.Test = measured; m.MeasurementType = thrice; });
                Add<ItemTest>(os, t => { t.Description = "template"; t.IsTemplate = true; });
                os.CommitChanges();
                type.Properties.Add(Add<ItemPropertyType>(os, p => { p.Name = "p2"; p.DataType = text; }));
                // Type is cleared and set again after p2 was added. The test's ItemProperties
                // still hold only p1 until the import action runs, as Assert.Single below shows.
                item.Type = null; item.Type = type;
                // The expression and the tolerance change after the test was last calculated.
                thrice.Expression = "[A] * 3";
                // B's tolerance under the test's standard gets a maximum of 12, which the test's
                // measurement does not yet carry.
                Add<Tolerance>(os, t => { t.Standard = standard; t.MeasurementType = thrice; t.MaxValue = 12; });
                os.CommitChanges();
            }
            // These three must be usable only when every selected test is a non-template.
            var ids = new[] { "ImportMissingItemProperties", "RecalculateItemTest", "ResetTolerances" };
            var window = MainWindow(app);
            // A list opened with no navigation item selected shows tests and templates; a mixed selection runs nothing.
            var all = app.CreateListView(app.CreateObjectSpace(), typeof(ItemTest), true);
            var mixed = app.CreateWindow(TemplateContext.View, null, false);
            mixed.SetView(all);
            all.CreateControls();
            // Selects every row, so the test and the template are selected together.
            Select(all, all.CollectionSource.List.Cast<object>().ToArray());
            // CloneTemplate is also unavailable for a selection that includes a template.
            Assert.All(ids.Append("CloneTemplate"), id => Assert.False(Available(Action(mixed, id))));
            var templates = Navigate(window, "ItemTestTemplate");
            Select(templates, templates.CollectionSource.List[0]);
            // Only the template is selected here, so none of the three can run.
            Assert.All(ids, id => Assert.False(Available(Action(window, id))));
            var tests = Navigate(window, "ItemTest_ListView");
            var test = (ItemTest)tests.CollectionSource.List[0];
            Select(tests, test);
            // In the tests list the only row is the non-template test, and all three actions
            // become available.
            Assert.All(ids, id => Assert.True(Available(Action(window, id))));
            var b = test.Tests.Single().Measurements.Single(m => m.MeasurementType.Identifier == "B");
            Action(window, "RecalculateItemTest").DoExecute();
            // Recalculation uses the current expression: A = 5 times 3 gives 15, not the 10 of the
            // old [A] * 2.
            Assert.Equal(15m, b.Value);
            // Recalculating does not touch tolerances; B's maximum stays empty until
            // ResetTolerances runs.
            Assert.Null(b.MaxValue);
            Action(window, "ResetTolerances").DoExecute();
            Assert.Equal(12m, b.MaxValue);
            // With B at 15 and its new maximum at 12, the test's status is Failed after the reset.
            Assert.Equal(TestStatus.Failed, test.Status);
            // Before the import the test holds one item property, p1.
            Assert.Single(test.ItemProperties);
            Action(window, "ImportMissingItemProperties").DoExecute();
            // The import adds the missing p2 and keeps p1.
            Assert.Equal(new[] { "p1", "p2" }, test.ItemProperties.Select(p => p.Property.Name).OrderBy(n => n));
            // Each action committed its changes, so the list's object space is left unmodified.
            Assert.False(tests.ObjectSpace.IsModified);
        }

        [Fact]
        public void J10_NavigationFiltersTemplatesAndCloneTemplateCopiesThem() {
            var app = Create();
            using (var os = app.CreateObjectSpace()) {
                // Seeds one template with a reason, a standard, an item-on-test property, an
                // attachment, a test with a test property, a measurement and a tolerance, so that
                // each kind of copied data can be checked.
                var reason = Add<ReasonForTestingType>(os, r => r.Name = "r");
                var template = Add<ItemTest>(os, t => { t.Description = "tpl"; t.IsTemplate = true; });
                Add<ItemTestReasonForTesting>(os, r => { r.ReasonForTesting = reason; r.ItemTest = template; });
                var text = Add<Brinerix.Module.Core.DataType>(os, d => { d.TypeName = "Text"; d.NETType = "System.String"; });
                template.Standard = Add<Standard>(os);
                Add<ItemOnTestProperty>(os, p => { p.ItemTest = template; p.Property = Add<ItemPropertyType>(os, x => { x.Name = "ip"; x.DataType = text; }); p.Value = "v"; });
                var file = Add<FileSystemData.BusinessObjects.FileSystemStoreObject>(os, f => f.LoadFromStream("a.txt", new MemoryStream(new byte[] { 1 })));
                Add<ItemTestAttachment>(os, a => { a.ItemTest = template; a.Attachment = file; });
                var test = Add<Test>(os, t => { t.ItemTest = template; t.TestType = Add<TestType>(os, x => x.Name = "tt"); });
                // The template's test property holds its own value own, while its type's default
                // is default; the assertions below show that the copy takes the default.
                Add<TestProperty>(os, p => { p.Test = test; p.Property = Add<TestPropertyType>(os, x => { x.Name = "tp"; x.DataType = text; x.DefaultValue = "default"; }); p.Value = "own"; });
                var type = Add<MeasurementType>(os, x => { x.Name = "m"; x.DataType = text; });
                Add<Measurement>(os, m => { m.Test = test; m.MeasurementType = type; });
                // The tolerance for the standard and measurement type m sets the range a to z that
                // copied measurements take.
                Add<Tolerance>(os, x => { x.Standard = template.Standard; x.MeasurementType = type; x.MinValue = "a"; x.MaxValue = "z"; });
                // A template in company B, which user A must not see, followed by a non-template
                // test that has an item.
                Add<ItemTest>(os, t => { t.Description = "other"; t.IsTemplate = true; t.Company = CompanyOf(os, "B"); });
                Add<ItemTest>(os, t => { t.Description = "one"; t.Item = Add<Item>(os, i => i.Code = "i"); });
                os.CommitChanges();
            }
            var window = MainWindow(app);
            var templates = Navigate(window, "ItemTestTemplate");
            // The templates view lists only company A's template: B's template and the
            // non-template test are both left out.
            Assert.Equal(new[] { "tpl" }, templates.CollectionSource.List.Cast<ItemTest>().Select(t => t.Description));
            var list = Navigate(window, "ItemTest_ListView");
            Action(window, "New").DoExecute();
            // New adds an unsaved test with no description to the list; naming it two lets the
            // next assertion tell it apart.
            list.CollectionSource.List.Cast<ItemTest>().Single(t => t.Description == null).Description = "two";
            // The tests list shows only non-templates: the saved one and the new two.
            Assert.Equal(new[] { "one", "two" }, list.CollectionSource.List.Cast<ItemTest>().Select(t => t.Description).OrderBy(d => d));
            var clone = (SingleChoiceAction)Action(window, "CloneTemplate");
            // The clone action offers as choices only the templates the user may see.
            Assert.Equal(new[] { "tpl" }, clone.Items.Select(i => i.Caption));
            Select(list, list.CollectionSource.List.Cast<object>().ToArray());
            // Clones the template into both selected tests, one of which is still unsaved.
            clone.DoExecute(clone.Items[0]);
            // From a list view the clone commits everything, the new test two included, so nothing
            // is left pending.
            Assert.False(list.ObjectSpace.IsModified);
            using (var os = app.CreateObjectSpace()) {
                // The template's reason plus one copy for each of the two tests gives 3.
                Assert.Equal(3, os.GetObjects<ItemTestReasonForTesting>().Count);
                // Copied measurements point back to their template measurement, so the only
                // measurement with no MeasurementTemplate is the template's own.
                var source = os.FindObject<Measurement>(CriteriaOperator.Parse("MeasurementTemplate is null"));
                foreach (var copy in os.GetObjects<ItemTest>(CriteriaOperator.Parse("IsTemplate = false"))) {
                    var test = copy.Tests.Single();
                    Assert.Equal("tt", test.TestType.Name);
                    // The copied test property takes its type's default value, not the template's
                    // own value.
                    Assert.Equal("default", test.TestProperties.Single().Value);
                    var m = test.Measurements.Single();
                    Assert.Same(source, m.MeasurementTemplate);
                    // Copied measurements take their range, a to z, from the tolerance of the
                    // template's standard.
                    Assert.Equal(new object[] { "a", "z" }, new[] { m.MinValue, m.MaxValue });
                    Assert.Equal("a.txt", copy.Attachments.Single().Attachment.FileName);
                    // Item properties are copied only to the test of the same (here no) item.
                    Assert.Equal(copy.Item == null ? new object[] { "v" } : new object[0], copy.ItemProperties.Select(p => p.Value));
                }
            }
            // A detail view, in its own object space, for the first test, which already has the
            // copied reason.
            var detail = ShowDetail(app, list.CollectionSource.List[0], out var detailWindow);
            ((ItemTest)detail.CurrentObject).ReasonsForTesting.Single().Delete();
            ((SingleChoiceAction)Action(detailWindow, "CloneTemplate")).DoExecute(clone.Items[0]);
            // In a detail view the clone leaves its changes unsaved, unlike in the list.
            Assert.True(detail.ObjectSpace.IsModified);
            // Only one reason is live afterwards: the template's reason is present once, not
            // twice.
            Assert.Single(((ItemTest)detail.CurrentObject).ReasonsForTesting, r => !r.IsDeleted);
        }

        [Fact]
        public void J18_ImportFromErpOnItemViewsReadsTheConfiguredFile() {
            // Logs on with the administrator name also used in J3.
            var app = Create(@"EXAMPLE\admin");
            using (var os = app.CreateObjectSpace()) {
                Add<ItemType>(os, t => { t.Name = "t"; t.ERPCode = "X"; });
                Add<Item>(os, i => { i.ERPCode = "E1"; i.Code = "old"; });
                os.CommitChanges();
            }
            var window = MainWindow(app);
            Navigate(window, "ItemType_ListView");
            // The import action is inactive on item type views; it is offered on Item views.
            Assert.False(Action(window, "ImportDataFromERPController").Active);
            var list = Navigate(window, "Item_ListView");
            var import = Action(window, "ImportDataFromERPController");
            string file = System.Configuration.ConfigurationManager.AppSettings["NavisionImportFile"];
            File.Delete(file);
            // An unsaved new Item in the list's object space, added before the failing import.
            Add<Item>(list.ObjectSpace);
            var error = Console.Error; var written = new StringWriter();
            Console.SetError(written);
            // Console.Error is redirected to catch the failure report, and it is restored even if
            // the action throws.
            try { import.DoExecute(); } finally { Console.SetError(error); }
            Assert.StartsWith("Brinerix: ", written.ToString());
            // With the file deleted, the report starts with Brinerix: and names the missing file,
            // whose path the engine puts in its error message.
            Assert.Contains(file, written.ToString());
            // After the failure the list's object space has no pending changes, the new Item
            // included.
            Assert.False(list.ObjectSpace.IsModified);
            // E1 matches the seeded item and updates its code from old to C1, E2 inserts a new
            // item C2, and both lines name item type X.
            File.WriteAllText(file, "E1;C1;First;X\nE2;C2;Second;X\n");
            // The file is removed again whether or not the import succeeds.
            try { import.DoExecute(); } finally { File.Delete(file); }
            // The list now holds both items and nothing else, so the unsaved empty Item from
            // before is gone.
            Assert.Equal(new[] { "C1", "C2" }, list.CollectionSource.List.Cast<Item>().Select(i => i.Code).OrderBy(c => c));
            Assert.All(list.CollectionSource.List.Cast<Item>(), i => Assert.Equal("X", i.Type.ERPCode));
        }

        [Fact]
        public void J19_RemovesTargetlessPermissionsAndNewUserListsDerivedTypes() {
            var app = Create(@"EXAMPLE\admin");
            // Loads the Users role in a throwaway object space; ShowDetail then brings it into the
            // detail view's own space.
            var role = (SecuritySystemRole)app.CreateObjectSpace().FindObject<XafariSecuritySystemRole>(CriteriaOperator.Parse("Name = 'Users'"));
            var detail = ShowDetail(app, role, out var window);
            var os = detail.ObjectSpace;
            var current = (SecuritySystemRole)detail.CurrentObject;
            current.TypePermissions.Add(Add<SecuritySystemTypePermissionObject>(os));
            // Two type permissions with no target type, committed so that the action finds them in
            // the store.
            current.TypePermissions.Add(Add<SecuritySystemTypePermissionObject>(os));
            os.CommitChanges();
            // The action reports how many it removed by throwing a UserFriendlyException that
            // carries the count.
            var error = Assert.Throws<UserFriendlyException>(() => Action(window, "RemoveInvalidSecurityObjects").DoExecute());
            Assert.Equal("Deleted 2 invalid references.", error.Message);
            // Five type permissions remain in the store: only the two without a target were
            // deleted.
            using (var check = app.CreateObjectSpace()) Assert.Equal(5, check.GetObjects<SecuritySystemTypePermissionObject>().Count);
            window.SetView(app.CreateListView(app.CreateObjectSpace(), typeof(PermissionPolicyUser), true));
            var newAction = window.GetController<NewObjectViewController>();
            // On the user list, New offers derived types but not the base type itself: Employee is
            // offered and PermissionPolicyUser is not.
            Assert.Equal(NewObjectActionItemListMode.ExcludeBaseType, newAction.NewObjectActionItemListMode);
            Assert.Contains(newAction.NewObjectAction.Items, i => (Type)i.Data == typeof(Employee));
            Assert.DoesNotContain(newAction.NewObjectAction.Items, i => (Type)i.Data == typeof(PermissionPolicyUser));
            window.SetView(app.CreateListView(app.CreateObjectSpace(), typeof(Employee), true));
            // On the Employee list, the same window's controller still offers Employee, the view's
            // own type.
            Assert.Contains(newAction.NewObjectAction.Items, i => (Type)i.Data == typeof(Employee));
        }

        [Fact]
        public void SetDateTimeStampsTheSelectedMeasurement() {
            var app = Create(@"EXAMPLE\admin");
            var window = MainWindow(app);
            // A measurement dated in the past, so the stamped date can be told apart from the old
            // one.
            using (var os = app.CreateObjectSpace()) { Add<Measurement>(os, x => x.Date = new DateTime(2000, 1, 1)); os.CommitChanges(); }
            var measurements = Navigate(window, "Measurement_ListView");
            var m = (Measurement)measurements.CollectionSource.List[0];
            Select(measurements, m);
            var before = DateTime.Now;
            Action(window, "Measurement.SetDateTime").DoExecute();
            // The action sets the selected measurement's Date to the current time, which falls
            // between the times read before and after it runs.
            Assert.InRange(m.Date, before, DateTime.Now);
        }

        [Fact]
        public void J3_ListsShowOnlyTheUsersCompanyAndAllToAnAdministrator() {
            var app = Create();
            using (var os = app.CreateObjectSpace()) {
                Add<ItemType>(os, t => { t.Name = "a"; t.Company = CompanyOf(os, "A"); });
                Add<ItemType>(os, t => { t.Name = "b"; t.Company = CompanyOf(os, "B"); });
                // Company A's address is linked to party A; company B's address has no parties.
                Add<Brinerix.Module.Parties.Address>(os, a => { a.Company = CompanyOf(os, "A"); a.Parties.Add(CompanyOf(os, "A")); });
                Add<Brinerix.Module.Parties.Address>(os, a => a.Company = CompanyOf(os, "B"));
                os.CommitChanges();
            }
            var list = Navigate(MainWindow(app), "ItemType_ListView");
            // User A of company A sees only item type a.
            Assert.Equal(new[] { "a" }, list.CollectionSource.List.Cast<ItemType>().Select(t => t.Name));
            var configs = Navigate(MainWindow(app), "Config_ListView");
            Assert.Equal(new[] { "A" }, configs.CollectionSource.List.Cast<Config>().Select(c => c.Company.Name));
            // Only company A's address is listed, so Single finds it.
            var address = Navigate(MainWindow(app), "Address_ListView").CollectionSource.List.Cast<Brinerix.Module.Parties.Address>().Single();
            Assert.Equal(new[] { "A" }, ((Brinerix.Module.Parties.Address)ShowDetail(app, address, out _).CurrentObject).Parties.Select(p => p.Name));
            // Logs on again as the administrator on the same application.
            TestApplication.LogonAs(app, @"EXAMPLE\admin");
            list = Navigate(MainWindow(app), "ItemType_ListView");
            // The administrator sees the item types of both companies.
            Assert.Equal(new[] { "a", "b" }, list.CollectionSource.List.Cast<ItemType>().Select(t => t.Name).OrderBy(n => n));
        }
    }
}

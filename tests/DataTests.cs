/*
 * Exercises the domain objects through DevExpress XAF object spaces. Each test logs on a new
 * application as an employee of company A and builds items, standards, tolerances and
 * measurements. It then asserts how values, limits, statuses, folders and audit stamps follow from
 * those objects. The static helpers only create and link objects in the given space and commit
 * nothing, so most assertions check values worked out on assignment. Tests that reload data create
 * a second object space from the same application to read back what was committed.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Brinerix.HierarchyNumbers;
using Brinerix.Module;
using Brinerix.Module.Core;
using Brinerix.Module.Documents;
using Brinerix.Module.Items;
using Brinerix.Module.Measurements;
using Brinerix.Module.Security;
using Brinerix.Module.Tolerances;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using FileSystemData.BusinessObjects;
using Xunit;

namespace Brinerix.Tests {
    public class DataTests {
        // The application logged on as EXAMPLE\anna, an employee of company A (test number prefix "T").
        static IObjectSpace Anna(out XafApplication application, string rootFolder = null) {
            // Setup runs in its own object space and is committed before logging on. The logon
            // needs the employee to exist as a stored row, and the space returned afterwards is a
            // new one that loads the company and employee from storage.
            application = TestApplication.Create();
            var os = application.CreateObjectSpace();
            var company = os.CreateObject<Company>();
            company.Name = "A";
            company.Config.TestNumberPrefix = "T";
            company.Config.UsePrefixInFormat = true;
            company.Config.RootFolder = rootFolder;
            var anna = os.CreateObject<Employee>();
            anna.UserName = @"EXAMPLE\anna";
            anna.SetPassword("");
            anna.FirstName = "Anna";
            anna.FamilyName = "Berg";
            anna.Company = company;
            os.CommitChanges();
            TestApplication.LogonAs(application, @"EXAMPLE\anna");
            return application.CreateObjectSpace();
        }

        /// <summary>
        /// Looks the company up by name, so it finds something only after the logon helper above
        /// has committed company A.
        /// </summary>
        static Company CompanyA(IObjectSpace os) => os.FindObject<Company>(CriteriaOperator.Parse("Name = 'A'"));

        /// <summary>
        /// TypeName gets the short .NET name and NETType the full name. Data types made here carry
        /// a default mask only when one is passed.
        /// </summary>
        static DataType NewDataType(IObjectSpace os, Type type, string mask = null) {
            var dt = os.CreateObject<DataType>();
            dt.TypeName = type.Name;
            dt.NETType = type.FullName;
            dt.DefaultMask = mask;
            return dt;
        }

        /// <summary>
        /// The identifier is set equal to the name, so expressions in other types can refer to this
        /// type as [L], [A] and so on.
        /// </summary>
        static MeasurementType NewType(IObjectSpace os, string name, DataType dataType, string expression = null) {
            var mt = os.CreateObject<MeasurementType>();
            mt.Name = name;
            mt.DataType = dataType;
            mt.Identifier = name;
            mt.Expression = expression;
            return mt;
        }

        /// <summary>
        /// The template and the test are set in the initializer before MeasurementType is assigned.
        /// When the type is set, the measurement already knows its test and its template.
        /// </summary>
        static Measurement NewMeasurement(Test test, MeasurementType type, Measurement template = null) {
            var m = new Measurement(test.Session) { MeasurementTemplate = template, Test = test };
            m.MeasurementType = type;
            return m;
        }

        /// <summary>
        /// Either the item or the standard may be null. Setting test.ItemTest also puts the test
        /// into the item test's Tests collection, which the tolerance test later reads as Tests[0].
        /// </summary>
        static ItemTest NewItemTest(IObjectSpace os, Item item, Standard standard, out Test test) {
            var itemTest = os.CreateObject<ItemTest>();
            itemTest.Item = item;
            test = os.CreateObject<Test>();
            test.ItemTest = itemTest;
            itemTest.Standard = standard;
            return itemTest;
        }

        /// <summary>
        /// A null item gives a tolerance for the standard and type alone, which the precedence test
        /// uses as the default. The limits are stored as passed, here as plain ints.
        /// </summary>
        static Tolerance NewTolerance(IObjectSpace os, Standard standard, MeasurementType type, Item item, object min, object max) {
            var t = os.CreateObject<Tolerance>();
            t.Standard = standard;
            t.Item = item;
            t.MeasurementType = type;
            t.MinValue = min;
            t.MaxValue = max;
            return t;
        }

        [Fact]
        public void J3_NewObjectsTakeTheUsersCompanyOnFirstEdit() {
            var os = Anna(out _);
            var a = CompanyA(os);
            // An ItemTest gets the user's company as soon as it is created. The ItemType below
            // gets it only when one of its properties is first set.
            Assert.Same(a, os.CreateObject<ItemTest>().Company);
            var itemType = os.CreateObject<ItemType>();
            Assert.Null(itemType.Company);
            itemType.Name = "Pipes";
            Assert.Same(a, itemType.Company);
            var foreign = os.CreateObject<Company>();
            var kept = os.CreateObject<Document>();
            // A company set explicitly before the first edit is kept and not replaced by the
            // user's.
            kept.Company = foreign;
            kept.Code = "D1";
            Assert.Same(foreign, kept.Company);
            var item = os.CreateObject<Item>();
            item.Code = "I1";
            // Editing an Item's code leaves its company null, so the first-edit rule holds only
            // for some types.
            Assert.Null(item.Company);
        }

        [Fact]
        public void J4_SavingStampsCreatedOnceAndChangedEachTime() {
            var os = Anna(out _);
            // GetObject brings the current user into this object space, so Assert.Same compares
            // against the same instance the stamps point to.
            var anna = (Employee)os.GetObject(SecuritySystem.CurrentUser);
            var item = os.CreateObject<Item>();
            item.Code = "I1";
            os.CommitChanges();
            Assert.Same(anna, item.CreatedBy);
            Assert.Same(anna, item.ChangedBy);
            DateTime created = item.CreatedOn, changed = item.ChangedOn;
            Assert.NotEqual(default(DateTime), created);
            // The short pause makes the second ChangedOn strictly later even with a coarse system
            // clock.
            Thread.Sleep(30);
            item.Code = "I2";
            os.CommitChanges();
            Assert.Equal(created, item.CreatedOn);
            Assert.True(item.ChangedOn > changed);
        }

        [Fact]
        public void J7_ItemAndStandardFillTheTestsItemPropertiesAndClearingDeletesThem() {
            var os = Anna(out _);
            var weight = os.CreateObject<ItemPropertyType>();
            weight.Name = "Weight";
            weight.DataType = NewDataType(os, typeof(decimal));
            weight.DefaultValue = 5m;
            var coated = os.CreateObject<ItemPropertyType>();
            coated.Name = "Coated";
            coated.DataType = NewDataType(os, typeof(bool));
            var colour = os.CreateObject<ItemPropertyType>();
            colour.Name = "Colour";
            colour.DataType = NewDataType(os, typeof(string));
            colour.DefaultValue = "red";
            var itemType = os.CreateObject<ItemType>();
            // The properties are added to the type before it is assigned. Setting Item.Type copies
            // the type's property list, which gives the three rows and the default 5 checked
            // below.
            itemType.Properties.AddRange(new[] { weight, coated, colour });
            var item = os.CreateObject<Item>();
            item.Type = itemType;
            Assert.Equal(3, item.Properties.Count);
            Assert.Equal(5m, item.Properties.Single(p => p.Property == weight).Value);
            item.Properties.Single(p => p.Property == weight).Value = 7m;
            // The item's Colour value is cleared. The item test row below still shows "red", so a
            // null item value falls back to the property type's default.
            item.Properties.Single(p => p.Property == colour).Value = null;

            var itemTest = os.CreateObject<ItemTest>();
            itemTest.Item = item;
            Assert.Equal(7m, itemTest.ItemProperties.Single(p => p.Property == weight).Value);
            // Coated has no default value, so a bool property comes through as false and not null.
            Assert.Equal(false, itemTest.ItemProperties.Single(p => p.Property == coated).Value);
            Assert.Equal("red", itemTest.ItemProperties.Single(p => p.Property == colour).Value);
            itemTest.ItemProperties.Single(p => p.Property == colour).Delete();
            // After one row is deleted, setting a standard rebuilds the item properties back to
            // all three rows.
            itemTest.Standard = os.CreateObject<Standard>();
            Assert.Equal(3, itemTest.ItemProperties.Count);
            // Clearing the item removes every item property row from the test.
            itemTest.Item = null;
            Assert.Empty(itemTest.ItemProperties);
        }

        [Fact]
        public void J8_TypedValuesGetLimitsAndStatuses() {
            var os = Anna(out _);
            var dec = NewDataType(os, typeof(decimal));
            var length = NewType(os, "L", dec);
            var item = os.CreateObject<Item>();
            var standard = os.CreateObject<Standard>();
            // The tolerance limits are passed as the ints 1 and 2.
            NewTolerance(os, standard, length, item, 1, 2);
            var itemTest = NewItemTest(os, item, standard, out var test);
            var m = NewMeasurement(test, length);
            // The limits come back as the decimal 1 and not the int 1 because L has a decimal data
            // type.
            Assert.Equal(1m, m.MinValue);
            Assert.Equal(2m, m.MaxValue);
            Assert.Equal(TestStatus.Pending, m.Status);
            // The text "1.5" is parsed into the decimal 1.5, which lies inside the range 1 to 2,
            // so the measurement passes. With only one measurement, the item test takes that
            // status.
            m.Value = "1.5";
            Assert.Equal(1.5m, m.Value);
            Assert.Equal(TestStatus.Passed, m.Status);
            Assert.Equal(TestStatus.Passed, itemTest.Status);
            // The value 3 is above the maximum of 2, so both the measurement and its item test
            // fail.
            m.Value = 3;
            Assert.Equal(TestStatus.Failed, m.Status);
            Assert.Equal(TestStatus.Failed, itemTest.Status);
            // Another type's limits come in that type's data type.
            var count = NewType(os, "N", NewDataType(os, typeof(int)));
            NewTolerance(os, standard, count, item, 3, 4);
            m.MeasurementType = count;
            Assert.Equal(new object[] { 3, 4 }, new[] { m.MinValue, m.MaxValue });
        }

        [Fact]
        public void ToleranceComesFromTheItemsThenTheDefaultThenTheTemplate() {
            var os = Anna(out _);
            var length = NewType(os, "L", NewDataType(os, typeof(decimal)));
            Item item = os.CreateObject<Item>(), other = os.CreateObject<Item>();
            var standard = os.CreateObject<Standard>();
            // The template sits on a separate item test that has no item and no standard. Its
            // limits of 100 and 200 are all that m has while no tolerance exists.
            var template = NewMeasurement(NewItemTest(os, null, null, out _).Tests[0], length);
            template.MinValue = 100;
            template.MaxValue = 200;
            NewItemTest(os, item, standard, out var test);
            var m = NewMeasurement(test, length, template);
            Assert.Equal(new object[] { 100m, 200m }, new[] { m.MinValue, m.MaxValue });
            // The tolerances are added after m exists, so SetTolerance must be called to read
            // them. The one with a null item is the standard's default.
            NewTolerance(os, standard, length, null, 10, 20);
            NewTolerance(os, standard, length, item, 1, 2);
            m.SetTolerance();
            // The item-specific tolerance of 1 to 2 wins over the default of 10 to 20.
            Assert.Equal(new object[] { 1m, 2m }, new[] { m.MinValue, m.MaxValue });
            // Changing the item refreshes the limits without a call to SetTolerance. "other" has
            // no tolerance of its own, so the default of 10 to 20 applies.
            test.ItemTest.Item = other;
            Assert.Equal(new object[] { 10m, 20m }, new[] { m.MinValue, m.MaxValue });
            // With no standard, SetTolerance leaves both limits null.
            test.ItemTest.Standard = null;
            m.SetTolerance();
            Assert.Equal(new object[] { null, null }, new[] { m.MinValue, m.MaxValue });
        }

        [Fact]
        public void LimitsAreInclusiveOpenWhenMissingAndStringsCompareAsStrings() {
            var os = Anna(out _);
            var length = NewType(os, "L", NewDataType(os, typeof(decimal)));
            var grade = NewType(os, "G", NewDataType(os, typeof(string)));
            var itemTest = NewItemTest(os, null, null, out var test);
            var m = NewMeasurement(test, length);
            m.MinValue = 5; m.MaxValue = 10;
            // Both limits are inclusive: 5 and 10 pass, while 10.1 and 4.9 fail.
            foreach (var (value, status) in new[] { (5m, TestStatus.Passed), (10m, TestStatus.Passed), (10.1m, TestStatus.Failed), (4.9m, TestStatus.Failed) }) {
                m.Value = value;
                Assert.Equal(status, m.Status);
            }
            // A null minimum means there is no lower bound, so -100 passes. A null maximum below
            // likewise lets 1000 pass.
            m.MinValue = null;
            m.Value = -100;
            Assert.Equal(TestStatus.Passed, m.Status);
            m.MaxValue = null;
            m.Value = 1000;
            Assert.Equal(TestStatus.Passed, m.Status);
            var s = NewMeasurement(test, grade);
            // String limits compare as text. "9" sorts after "20", so it fails. "100" sorts
            // between "10" and "20", so it passes even though the number 100 is far above 20.
            s.MinValue = "10"; s.MaxValue = "20";
            s.Value = "9";
            Assert.Equal(TestStatus.Failed, s.Status);
            s.Value = "100";
            Assert.Equal(TestStatus.Passed, s.Status);
        }

        [Fact]
        public void TestStatusIsPendingBeforeFailedBeforePassed() {
            var os = Anna(out _);
            var dec = NewDataType(os, typeof(decimal));
            var itemTest = NewItemTest(os, null, null, out var test);
            var a = NewMeasurement(test, NewType(os, "A", dec));
            var b = NewMeasurement(test, NewType(os, "B", dec));
            var c = NewType(os, "C", dec);
            // C never gets a value, but its default status of Passed keeps it from holding the
            // item test at Pending.
            c.DefaultStatus = TestStatus.Passed;
            NewMeasurement(test, c);
            a.MaxValue = 1; b.MaxValue = 1;
            // a = 5 is above its maximum of 1 and fails. b has no value yet, and its Pending
            // status outranks a's Failed in the item test.
            a.Value = 5;
            Assert.Equal(TestStatus.Pending, b.Status);
            Assert.Equal(TestStatus.Pending, itemTest.Status);
            // b = 0 passes, so a's failure now decides the item test.
            b.Value = 0;
            Assert.Equal(TestStatus.Failed, itemTest.Status);
            // a = 1 meets the inclusive maximum, so all three measurements pass.
            a.Value = 1;
            Assert.Equal(TestStatus.Passed, itemTest.Status);
        }

        [Fact]
        public void J9_CalculatedMeasurementsFollowTheirInputsInDependencyOrder() {
            var os = Anna(out _);
            var dec = NewDataType(os, typeof(decimal));
            var text = NewDataType(os, typeof(string));
            var name = os.CreateObject<ItemPropertyType>();
            name.Name = "Name";
            name.DataType = text;
            var itemType = os.CreateObject<ItemType>();
            itemType.Properties.Add(name);
            var item = os.CreateObject<Item>();
            item.Type = itemType;
            // Properties[0] is the Name row copied from the item type when Type was set.
            item.Properties[0].Value = "pipe";
            var itemTest = NewItemTest(os, item, null, out var test);
            var aType = NewType(os, "A", dec);
            // The calculated measurements are created against their dependency order: C needs B, B
            // needs A, and A is created last. The results below show that evaluation follows the
            // expression chain and not creation order.
            var c = NewMeasurement(test, NewType(os, "C", dec, "[B] + 1"));
            var b = NewMeasurement(test, NewType(os, "B", dec, "[A] * 2"));
            var size = NewMeasurement(test, NewType(os, "S", text, "Iif([C] > 10, 'big', 'small')"));
            // M reads another measurement's limit through the function, here A's MaxValue of 6.
            var max = NewMeasurement(test, NewType(os, "M", dec, "GetMeasurementProperty(This, 'A', 'MaxValue')"));
            // N reads the Name property of the item under test.
            var label = NewMeasurement(test, NewType(os, "N", text, "GetItemOnTestProperty(This, 'Name')"));
            var a = NewMeasurement(test, aType);
            a.MaxValue = 6;
            c.MaxValue = 12;
            // A = 5 gives B = 5 * 2 = 10 and C = 10 + 1 = 11. S is "big" because 11 > 10, and C
            // passes its maximum of 12.
            a.Value = 5;
            Assert.Equal(10m, b.Value);
            Assert.Equal(11m, c.Value);
            Assert.Equal("big", size.Value);
            Assert.Equal(6m, max.Value);
            Assert.Equal("pipe", label.Value);
            Assert.Equal(TestStatus.Passed, c.Status);
            // A = 6 gives B = 12 and C = 13. That is above C's maximum of 12, so C fails and takes
            // the item test to Failed.
            a.Value = 6;
            Assert.Equal(13m, c.Value);
            Assert.Equal(TestStatus.Failed, c.Status);
            Assert.Equal(TestStatus.Failed, itemTest.Status);
            // The same type measured twice: the last measurement's value is used.
            NewMeasurement(test, aType).Value = 1;
            // B = 1 * 2 from the newest A measurement.
            Assert.Equal(2m, b.Value);
        }

        [Fact]
        public void UnknownIdentifiersInFunctionsRaiseTheirMessage() {
            var os = Anna(out _);
            var dec = NewDataType(os, typeof(decimal));
            NewItemTest(os, null, null, out var test);
            var a = NewMeasurement(test, NewType(os, "A", dec));
            var bad = NewMeasurement(test, NewType(os, "B", dec));
            // The expression is changed after the measurement exists. The error appears only when
            // A's value change recalculates the other measurements.
            bad.MeasurementType.Expression = "GetMeasurementProperty(This, 'Nope', 'Value')";
            // ThrowsAny accepts any exception type. Checking ToString also covers the message when
            // it is wrapped in an inner exception.
            var error = Assert.ThrowsAny<Exception>(() => a.Value = 1);
            Assert.Contains("'Nope' does not exist in GetMeasurementProperty!", error.ToString());
            bad.MeasurementType.Expression = "GetItemOnTestProperty(This, 'Nope')";
            error = Assert.ThrowsAny<Exception>(() => a.Value = 2);
            Assert.Contains("'Nope' does not exist in GetItemOnTestProperty!", error.ToString());
        }

        [Fact]
        public void J11_TypedValuesAreStoredInvariantAndComeBackTyped() {
            var culture = Thread.CurrentThread.CurrentCulture;
            // German formatting uses a decimal comma, so the stored "2.25" below shows that
            // storage ignores the current culture. The finally block restores the thread's culture
            // for the tests that follow.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try {
                var os = Anna(out var application);
                var dec = NewDataType(os, typeof(decimal), "n2");
                var date = NewDataType(os, typeof(DateTime), "g");
                var length = NewType(os, "L", NewDataType(os, typeof(string)));
                // A string data type with no mask leaves Mask null. Switching to the decimal type
                // copies that type's default mask "n2".
                Assert.Null(length.Mask);
                length.DataType = dec;
                Assert.Equal("n2", length.Mask);
                var day = os.CreateObject<ItemPropertyType>();
                day.Name = "Day";
                day.DataType = date;
                Assert.Equal("g", day.Mask);
                day.DefaultValue = new DateTime(2026, 12, 24, 10, 30, 0);
                var untyped = os.CreateObject<ItemPropertyType>();
                // This data type has no .NET type set, which is why its stored default reads back
                // as null after reloading.
                untyped.DataType = os.CreateObject<DataType>();
                untyped.DefaultValue = "x";
                NewItemTest(os, null, null, out var test);
                var m = NewMeasurement(test, length);
                // A double assigned to a decimal-typed measurement is converted to decimal 2.25.
                m.Value = 2.25;
                Assert.Equal(2.25m, m.Value);
                Assert.Equal("2.25", m.StorageValue);
                Assert.Equal(Convert.ToString(day.DefaultValue, CultureInfo.InvariantCulture), day.StorageValue);
                os.CommitChanges();
                // A new object space from the same application reads the committed rows back,
                // which checks the round trip through storage text.
                var again = application.CreateObjectSpace();
                Assert.Equal(2.25m, again.GetObject(m).Value);
                Assert.Equal(new DateTime(2026, 12, 24, 10, 30, 0), again.GetObject(day).DefaultValue);
                Assert.Null(again.GetObject(untyped).DefaultValue);
            } finally {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void IsValidParentWalksTheWholeChain() {
            var os = Anna(out _);
            ItemType a = os.CreateObject<ItemType>(), b = os.CreateObject<ItemType>(), c = os.CreateObject<ItemType>();
            // The chain c → b → a ends without a loop, so c's parent is valid.
            b.Parent = a; c.Parent = b;
            Assert.True(c.IsValidParent);
            // Pointing a at c closes the loop c → b → a → c, so c is no longer valid.
            a.Parent = c;
            Assert.False(c.IsValidParent);
            // a is its own parent. c's chain still runs into that loop, so c is invalid as well.
            a.Parent = a;
            Assert.False(a.IsValidParent);
            Assert.False(c.IsValidParent);
            // The check works across PropertyType subclasses, letting a measurement type take an
            // item property type as its parent.
            PropertyType p = os.CreateObject<ItemPropertyType>(), q = os.CreateObject<MeasurementType>();
            q.Parent = p;
            Assert.True(q.IsValidParent);
            p.Parent = q;
            Assert.False(q.IsValidParent);
            // Setting an invalid parent still links the child into the parent's Children.
            Assert.Contains(q, p.Children);
        }

        [Fact]
        public void J17_FilesGoToTheirFoldersAndAreWrittenThere() {
            // A fresh folder under the temp path keeps each run's files apart.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var os = Anna(out var application, root);
            var specs = os.CreateObject<DocumentType>();
            specs.Name = "Specs";
            var document = os.CreateObject<Document>();
            document.DocumentType = specs;
            var file = os.CreateObject<FileSystemStoreObject>();
            file.LoadFromStream("a.txt", new MemoryStream(new byte[] { 1, 2, 3 }));
            document.File = file;
            // The folder is fixed as soon as the file is attached: the company's root folder plus
            // the document type's name.
            Assert.Equal(Path.Combine(root, "Specs"), file.Folder);
            var itemTest = os.CreateObject<ItemTest>();
            itemTest.TestNumber = "T7";
            var attachment = os.CreateObject<ItemTestAttachment>();
            attachment.ItemTest = itemTest;
            var report = os.CreateObject<FileSystemStoreObject>();
            report.LoadFromStream("r.txt", new MemoryStream(new byte[] { 4 }));
            attachment.Attachment = report;
            // An attachment's folder is the root folder plus the item test's number.
            Assert.Equal(Path.Combine(root, "T7"), report.Folder);
            // The bytes are written into those folders only on commit.
            os.CommitChanges();
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(root, "Specs", "a.txt")));
            Assert.True(File.Exists(Path.Combine(root, "T7", "r.txt")));

            // Reloaded objects work out the same folders from their stored links.
            var again = application.CreateObjectSpace();
            var loaded = again.GetObject(document);
            Assert.Equal(Path.Combine(root, "Specs"), loaded.File.Folder);
            Assert.Equal(Path.Combine(root, "T7"), again.GetObject(attachment).Attachment.Folder);
            var drawings = again.CreateObject<DocumentType>();
            drawings.Name = "Drawings";
            // Changing the document type moves the file's folder, and the next commit writes the
            // file into the new folder.
            loaded.DocumentType = drawings;
            Assert.Equal(Path.Combine(root, "Drawings"), loaded.File.Folder);
            again.CommitChanges();
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(root, "Drawings", "a.txt")));
            // A different company's root folder replaces the logged-on company's root in the path.
            var other = again.CreateObject<Company>();
            other.Config.RootFolder = Path.Combine(root, "B");
            loaded.Company = other;
            Assert.Equal(Path.Combine(root, "B", "Drawings"), loaded.File.Folder);
            Directory.Delete(root, true);
        }

        [Fact]
        public void J21_OrderNumberIsStoredAsTextAndComesBackAsHierarchyNumber() {
            var os = Anna(out var application);
            NewItemTest(os, null, null, out var test);
            // Measurements may have no type. "none" never gets an order number.
            Measurement first = NewMeasurement(test, null), none = NewMeasurement(test, null);
            // The number is given as text, and "1.10" keeps its trailing zero instead of becoming
            // 1.1.
            first.OrderNumber = "1.10";
            os.CommitChanges();
            var again = application.CreateObjectSpace();
            // IsType checks that the reloaded property is a HierarchyNumber. ToString gives back
            // the same text.
            Assert.Equal("1.10", Assert.IsType<HierarchyNumber>(again.GetObject(first).OrderNumber).ToString());
            // No number is stored as null and reads back as an empty number.
            Assert.Empty(again.GetObject(none).OrderNumber.Numbers);
        }
    }
}

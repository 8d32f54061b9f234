/*
 * Unit tests for standalone helpers: string incrementing, reflection over property paths,
 * hierarchy numbers, typed value storage and per-session list caching. Only the session test
 * creates an application. The assembly attribute makes xUnit run all test collections one after
 * another, so tests that log on through the static SecuritySystem never overlap.
 */
using System;
using System.Linq;
using Brinerix;
using Brinerix.HierarchyNumbers;
using Brinerix.Module;
using DevExpress.ExpressApp.Xpo;
using Soltador.Helpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brinerix.Tests {
    public class HelperTests {
        /// <summary>
        /// Two levels of Node give a two-step property path with a possible null link in the
        /// middle.
        /// </summary>
        class Node {
            public Node Child { get; set; }
            public string Name { get; set; }
        }

        [Fact]
        public void J23_IncrementString_CarriesLeftwardKeepingCharacterClass() {
            Assert.Equal("A", StringHelper.IncrementString(""));
            // Only the last character is incremented when it does not wrap.
            Assert.Equal("T43", StringHelper.IncrementString("T42"));
            // 9 wraps to 0 and carries into A, which becomes B. Digits stay digits and letters
            // stay letters, so "Az" wraps z to a.
            Assert.Equal("B0", StringHelper.IncrementString("A9"));
            Assert.Equal("Ba", StringHelper.IncrementString("Az"));
            // The dash is not counted; the carry skips over it to the next digit.
            Assert.Equal("1-0", StringHelper.IncrementString("0-9"));
            // A carry out of the first character is dropped, so no character is added and "99"
            // becomes "00".
            Assert.Equal("00", StringHelper.IncrementString("99"));
        }

        [Fact]
        public void J23_PropertyPathHelper_GetsAndSetsThroughThePath() {
            var helper = new PropertyPathHelper(typeof(Node), "Child.Name");
            var node = new Node { Child = new Node { Name = "inner" } };
            Assert.Equal("inner", helper.GetValue(node));
            // The Last members describe the final step, Name on Node, and not the root type.
            Assert.Equal(typeof(string), helper.LastPropertyType);
            Assert.Equal(typeof(Node), helper.LastObjectType);
            Assert.Equal("Name", helper.LastPropertyName);
            helper.SetValue(node, "changed");
            Assert.Equal("changed", node.Child.Name);
            // A null link stops the walk: get gives null and set does nothing.
            var empty = new Node();
            Assert.Null(helper.GetValue(empty));
            helper.SetValue(empty, "x");
            Assert.Null(empty.Child);
        }

        [Fact]
        public void J23_PropertyPathHelper_RejectsEmptyAndUnknownPaths() {
            Assert.Throws<ArgumentException>(() => new PropertyPathHelper(typeof(Node), ""));
            // An empty path gives an ArgumentException, but an unknown first member gives a
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => new PropertyPathHelper(typeof(Node), "Missing.Name"));
        }

        [Fact]
        public void J21_HierarchyNumber_ParsesAndSortsSegmentBySegment() {
            // Empty segments are skipped, so "1..2." reads as 1 and 2.
            Assert.Equal(new[] { 1, 2 }, new HierarchyNumber("1..2.").Numbers);
            Assert.Throws<InvalidCastException>(() => new HierarchyNumber("1.a"));
            // Segments compare as numbers, so 9 sorts before 10. A shorter prefix comes first, so
            // 1.2 sorts before 1.2.1.
            var sorted = new[] { "1.10", "1.9", "1.2.1", "1.2" }.Select(s => (HierarchyNumber)s)
                .OrderBy(h => h).Select(h => h.ToString()).ToArray();
            Assert.Equal(new[] { "1.2", "1.2.1", "1.9", "1.10" }, sorted);
        }

        [Fact]
        public void J11_MaskProviderHelper_EmptyUnparsableOrUntypedValuesGiveNull() {
            var decimals = new MaskInfo(null, typeof(decimal), null, false);
            // Empty text, unparsable text and a missing type all read back as null.
            Assert.Null(MaskProviderHelper.ValueFromStorage(decimals, ""));
            Assert.Null(MaskProviderHelper.ValueFromStorage(decimals, "abc"));
            // Without a target type, no value is converted to storage text.
            Assert.Null(MaskProviderHelper.ValueToStorage(new MaskInfo(null, null, null, false), 1));
        }

        [Fact]
        public void J23_SessionHelper_GetListLoadsOncePerSession() {
            var application = TestApplication.Create();
            var session = ((XPObjectSpace)application.CreateObjectSpace()).Session;
            // The first call loads the companies and keeps the list for this session.
            var first = session.GetList<Company>();
            var other = application.CreateObjectSpace();
            other.CreateObject<Company>();
            other.CommitChanges();
            // The same session keeps its first list; another session sees the new row.
            Assert.Same(first, session.GetList<Company>());
            // A new session loads afresh and sees the row committed by the other object space.
            Assert.Equal(first.Count + 1, ((XPObjectSpace)application.CreateObjectSpace()).Session.GetList<Company>().Count);
        }
    }
}

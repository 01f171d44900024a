/*
 * Checks DynamicObject<T> and its observable form. A member set by dynamic name and one set by
 * indexer hold the same value, and CopyValue copies values so that later changes stay apart.
 */
using System.Collections.Generic;
using Microsoft.CSharp.RuntimeBinder;
using Xunit;

namespace JalviRel.Tests
{
    public class DynamicObjectTests
    {
        [Fact]
        public void HoldsDynamicMembersAndCopiesThem()
        {
            dynamic item = new DynamicObject<int>();
            item.Count = 3;
            Assert.Equal(3, item["Count"]);
            // The indexer returns default(T) for a missing name (0 here, null for string), while
            // reading the same name as a dynamic member throws RuntimeBinderException.
            Assert.Equal(0, item["Missing"]);
            Assert.True(item.DynamicPropertyExist("Count"));
            Assert.Throws<RuntimeBinderException>(() => item.Missing);
            Assert.Equal(new[] { "Count" }, ((DynamicObject<int>)item).GetDynamicMemberNames());

            var copy = new DynamicObject<int>();
            copy.CopyValue(item);
            item["Count"] = 4;
            Assert.Equal(3, copy["Count"]);
        }

        [Fact]
        public void ObservableDynamicObjectReportsEachSet()
        {
            var changed = new List<string>();
            var observable = new ObservableDynamicObject<string>();
            observable.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            dynamic item = observable;
            item.Name = "a";
            observable["Name"] = "b";
            Assert.Equal("b", item.Name);
            Assert.Null(observable["Other"]);
            // Both the dynamic set and the indexer set raise PropertyChanged, once each.
            Assert.Equal(new[] { "Name", "Name" }, changed);

            var copy = new ObservableDynamicObject<string>();
            copy.CopyValue(observable);
            copy["Size"] = "L";
            Assert.Equal("b", copy["Name"]);
            Assert.Null(observable["Size"]);
            // The handler was added only to observable, yet the count rises to 3 after CopyValue
            // and the set on copy; Size still does not appear in observable.
            Assert.Equal(3, changed.Count);
        }
    }
}

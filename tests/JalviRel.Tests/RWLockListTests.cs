/*
 * Tests RWLockList's list members and query methods, and how its read and write guards affect
 * other threads. It also tests RWLockCollectionWrapper, which guards an outside collection with
 * another list's lock. Blocking is observed through short Wait timeouts on tasks started while a
 * guard is held.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalviRel.Collections;
using Xunit;

namespace JalviRel.Tests
{
    public class RWLockListTests
    {
        [Fact]
        public void ListOperationsAndQueriesRunUnderTheLock()
        {
            var list = new RWLockList<int>(new[] { 5, 1, 4 });
            list.Add(2);
            list.Insert(0, 3);
            list[1] = 6;
            // Add gives 5,1,4,2, Insert at 0 gives 3,5,1,4,2, and the setter then replaces 5 with
            // 6.
            Assert.Equal(new[] { 3, 6, 1, 4, 2 }, list.ToArray());
            Assert.Equal(5, list.Count);
            Assert.Equal(4, list.IndexOf(2));
            Assert.Equal(6, list.Max());
            Assert.Equal(new[] { 6, 4 }, list.Where(x => x > 3));
            Assert.Equal(4, list.Find(x => x > 3 && x < 6));

            var seen = new List<int>();
            list.ForEach((i, x) => seen.Add(i * 10 + x));
            // The callback gets the index and the value, so 3 at index 0 gives 3 and 6 at index 1
            // gives 16.
            Assert.Equal(new[] { 3, 16, 21, 34, 42 }, seen);

            IList<int> removed;
            // Only 6 and 4 are even and above 2. They come back through removed, which leaves
            // 3,1,2.
            Assert.Equal(2, list.RemoveAll(x => x % 2 == 0 && x > 2, out removed));
            Assert.Equal(new[] { 4, 6 }, removed);
            Assert.Equal(1, list.RemoveAll(x => x == 1));
            list.Sort();
            Assert.Equal(new[] { 2, 3 }, list.ToList());

            var doubled = list.Select(x => x * 2);
            var descending = list.OrderByDescending(x => x);
            var groups = list.GroupBy(x => x);
            list.Add(5);
            // The queries ran when they were called, not when enumerated, so the 5 added
            // afterwards appears in none of them.
            Assert.Equal(new[] { 4, 6 }, doubled);
            Assert.Equal(new[] { 3, 2 }, descending);
            Assert.Equal(2, groups.Count());

            int value;
            // Index 5 is past the two remaining items, so TryGet returns false instead of
            // throwing.
            Assert.False(list.TryGet(5, out value));
            Assert.True(list.TryGet(1, out value) && value == 3);
        }

        [Fact]
        public void AReadGuardLetsOtherReadersInAndKeepsWritersOut()
        {
            var list = new RWLockList<int> { 1 };
            Task writer;
            using (list.GetReadLockGuard())
            {
                Assert.Equal(1, Task.Run(() => list.Count).Result);
                writer = Task.Run(() => list.Add(2));
                Assert.False(writer.Wait(100));
                // UnsafeGetCount reads without the lock and shows that the blocked Add has not
                // run.
                Assert.Equal(1, list.UnsafeGetCount());
            }
            Assert.True(writer.Wait(5000));
            Assert.Equal(2, list.Count);

            using (list.GetWriteLockGuard())
            {
                // The thread holding the write guard can still add, while another thread's Count
                // waits.
                list.Add(3);
                Assert.False(Task.Run(() => list.Count).Wait(100));
            }
        }

        [Fact]
        public void TheWrapperGuardsACollectionWithItsOwnersLock()
        {
            var owner = new RWLockList<int>();
            var target = new HashSet<string>();
            var wrapper = new RWLockCollectionWrapper<string>(owner, target);
            wrapper.Add("a");
            wrapper.Add("b");
            Assert.True(wrapper.Remove("a"));
            bool containsB = wrapper.Contains("b");
            Assert.True(containsB);
            Assert.Equal(new[] { "b" }, wrapper.ToArray());

            Task adder;
            using (owner.GetWriteLockGuard())
            {
                adder = Task.Run(() => wrapper.Add("c"));
                var reader = Task.Run(() => wrapper.Select(s => s).ToList());
                // The wrapper's Add and its enumeration both wait on the owner's write lock.
                Assert.False(adder.Wait(100));
                Assert.False(reader.IsCompleted);
            }
            Assert.True(adder.Wait(5000));
            Assert.Equal(2, wrapper.Count);
        }
    }
}

/*
 * Tests LockFreeCollection as a pool. An item is taken with a timeout, either the first free one
 * or one chosen by index, and it stays unavailable until its guard is disposed or Unlock is
 * called. A request that finds nothing free within the timeout throws TimeoutException. Remove,
 * Clear, and concurrent Add/Remove alongside a taking thread are also checked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JalviRel.Collections;
using Xunit;

namespace JalviRel.Tests
{
    public class LockFreeCollectionTests
    {
        [Fact]
        public void ATakenItemIsNotHandedOutAgainUntilItsGuardIsDisposed()
        {
            var pool = new LockFreeCollection<string> { "a", "b" };
            using (var first = pool.GetAvailableItemWithGuard(100))
            using (var second = pool.GetAvailableItemWithGuard(100))
            {
                Assert.NotEqual(first.Data, second.Data);
                // Both items are held, so a third request fails after its 5 ms timeout.
                Assert.Throws<TimeoutException>(() => pool.GetAvailableItemWithGuard(5));
                second.Dispose();
                using (var again = pool.GetAvailableItemWithGuard(100))
                {
                    // Only the item freed by second.Dispose is available, so it is the one handed
                    // out.
                    Assert.Equal(second.Data, again.Data);
                }
            }

            var item = pool.GetItem(1, 10);
            Assert.Equal("b", item.Data);
            Assert.Throws<TimeoutException>(() => pool.GetItem(1, 5));
            // With b locked by index, the first free item is a. Since a then stays taken, the next
            // free item after Unlock is b.
            Assert.Equal("a", pool.GetAvailableItem(100).Data);
            item.Unlock();
            Assert.Equal("b", pool.GetAvailableItem(100).Data);
        }

        [Fact]
        public void RemoveAndClearChangeWhatCanBeTaken()
        {
            var pool = new LockFreeCollection<string>(4) { "a", "b", "a" };
            // Remove drops only the first matching a, leaving b followed by the later a.
            Assert.True(pool.Remove("a"));
            Assert.False(pool.Remove("x"));
            Assert.Equal(new[] { "b", "a" }, pool);
            Assert.Equal("a", pool.GetItem(1).Data);

            pool.Clear();
            Assert.Empty(pool);
            Assert.Throws<TimeoutException>(() => pool.GetAvailableItemWithGuard(2));
        }

        [Fact]
        public void ChangesFromSeveralThreadsKeepTheItemsInStepWhileOthersTakeThem()
        {
            var pool = new LockFreeCollection<int> { -1 };
            var changers = Enumerable.Range(0, 3).Select(t => Task.Run(() =>
            {
                for (int i = 0; i < 5000; i++)
                {
                    pool.Add(i);
                    pool.Remove(i);
                }
            })).ToArray();
            var taker = Task.Run(() =>
            {
                for (int i = 0; i < 5000; i++)
                    using (pool.GetAvailableItemWithGuard(1000)) { }
            });
            Assert.True(Task.WhenAll(changers.Concat(new[] { taker })).Wait(30000));
            // Each thread removes the value it just added, so after all threads finish only -1
            // remains. That item can still be taken, so no take left it locked.
            Assert.Equal(new[] { -1 }, pool);
            Assert.Equal(-1, pool.GetItem(0, 10).Data);
        }
    }
}

/*
 * Runs RWLockDictionary's dictionary members, its batch, bulk-removal and iteration members, and
 * its read guard, checking the resulting contents. Dispose leaves the dictionary empty for later
 * reads.
 */
using System.Collections.Generic;
using System.Linq;
using JalviRel.Collections;
using Xunit;

namespace JalviRel.Tests
{
    public class RWLockDictionaryTests
    {
        [Fact]
        public void DictionaryOperationsRunUnderTheLock()
        {
            var dict = new RWLockDictionary<string, int>();
            dict.Add("a", 1);
            Assert.True(dict.TryAdd("b", 2));
            Assert.False(dict.TryAdd("b", 9));
            // AddOrUpdate returns the stored value: the update function gives 1+10 for the
            // existing a, and the add value 5 is stored for the new c.
            Assert.Equal(11, dict.AddOrUpdate("a", 0, (k, v) => v + 10));
            Assert.Equal(5, dict.AddOrUpdate("c", 5, (k, v) => v + 10));
            // The batches take a count. The key c already exists, so its 7 is ignored and it stays
            // 5, while d is added as 4 and then updated to 8.
            dict.AddOrIgnoreBatch(new[] { "c", "d" }, new[] { 7, 4 }, 2);
            dict.AddOrUpdateBatch(new[] { "d" }, new[] { 8 }, 1);

            Assert.Equal(new[] { "a:11", "b:2", "c:5", "d:8" }, dict.OrderBy(p => p.Key).Select(p => p.Key + ":" + p.Value));
            Assert.Equal(4, dict.Count);
            Assert.True(dict.ContainsKey("c"));
            Assert.Equal(new[] { "a", "b", "c", "d" }, dict.Keys.OrderBy(k => k));

            var removed = new List<string>();
            // Removes the entries with values above 5, a=11 and d=8, calling the callback for each
            // and returning how many were removed.
            Assert.Equal(2, dict.RemoveAll((k, v) => v > 5, (k, v) => removed.Add(k)));
            Assert.Equal(new[] { "a", "d" }, removed.OrderBy(k => k));
            Assert.True(dict.Remove("b"));
            Assert.Throws<KeyNotFoundException>(() => dict["b"]);

            int value;
            Assert.True(dict.TryGetValue("c", out value) && value == 5);
            dict.Dispose();
            Assert.False(dict.TryGetValue("c", out value));
            Assert.Empty(dict.GetKeys());
        }

        [Fact]
        public void TheIndexerReadsUnderTheReadLock()
        {
            var dict = new RWLockDictionary<string, int>();
            dict["a"] = 1;
            dict["b"] = 2;

            var sums = new List<int>();
            // The callback reads through the indexer while ForEach runs, and the indexer is also
            // read inside a held read guard. Both calls complete, and the sums are 1+1 and 2+1.
            dict.ForEach((key, value) => sums.Add(value + dict["a"]));
            using (dict.GetReadLockGuard())
            {
                Assert.Equal(2, dict["b"]);
            }

            sums.Sort();
            Assert.Equal(new[] { 2, 3 }, sums);
        }
    }
}

using System.Collections.Generic;
using JalviRel.Collections;
using Xunit;

namespace JalviRel.Tests
{
    public class RWLockDictionaryTests
    {
        [Fact]
        public void TheIndexerReadsUnderTheReadLock()
        {
            var dict = new RWLockDictionary<string, int>();
            dict["a"] = 1;
            dict["b"] = 2;

            var sums = new List<int>();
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

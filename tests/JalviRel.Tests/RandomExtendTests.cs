/*
 * Samples RandomExtend many times and checks each result's range or character set. The asserted
 * ranges show that bounds may be given in either order. The larger bound is exclusive for
 * integers, bytes and chars, and equal bounds return that value.
 */
using System.Linq;
using Xunit;

namespace JalviRel.Tests
{
    public class RandomExtendTests
    {
        [Fact]
        public void ValuesStayInTheirRangesAndSets()
        {
            var random = new RandomExtend();
            for (int i = 0; i < 200; i++)
            {
                Assert.InRange(random.GetRandomInt(5, 2), 2, 4);
                Assert.InRange(random.GetRandomInt(), 0, int.MaxValue - 1);
                Assert.InRange(random.GetRandomByte(10, 12), 10, 11);
                Assert.InRange(random.GetRandomDouble(5, 2), 2, 5);
                Assert.InRange(random.GetRandomDouble(), 0, 1);
                Assert.InRange(random.GetRandomChar('c', 'a'), 'a', 'b');
                Assert.True(char.IsLetterOrDigit(random.GetRandomChar_CharOrNum()));
                Assert.True(char.IsLetter(random.GetRandomChar_Char()));
                char upper = random.GetRandomChar_UpperCharOrNum(), lower = random.GetRandomChar_LowerCharOrNum();
                Assert.True(char.IsUpper(upper) || char.IsDigit(upper));
                Assert.True(char.IsLower(lower) || char.IsDigit(lower));
                // The GBK and GB18030 characters must be keys of the matching EncodingExtend maps.
                Assert.Contains(random.GetRandomChar_GBK(), EncodingExtend.CharSetRevertDict_GBK.Keys);
                Assert.Contains(random.GetRandomChar_GB18030(), EncodingExtend.CharSetRevertDict_GB18030.Keys);
            }
            Assert.Equal(7, random.GetRandomInt(7, 7));
            // A loose spread check: 500 bytes should give more than 100 distinct values.
            Assert.True(Enumerable.Range(0, 500).Select(i => random.GetRandomByte()).Distinct().Count() > 100);

            var text = random.GetRandomStringFromSet("xyz".ToCharArray(), 20);
            Assert.Equal(20, text.Length);
            Assert.True(text.All(c => "xyz".IndexOf(c) >= 0));
            // A one-element set can only yield that element.
            Assert.Equal('q', random.GetRandomCharFromSet(new[] { 'q' }));
        }
    }
}

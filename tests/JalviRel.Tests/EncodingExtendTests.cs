/*
 * Checks EncodingExtend's ready-made encodings, its GBK and GB18030 code-to-character tables and
 * their reverse maps, name lookup by alias, and FastEncoding's trailing zero.
 */
using System;
using System.Text;
using Xunit;

namespace JalviRel.Tests
{
    public class EncodingExtendTests
    {
        [Fact]
        public void EncodesChineseTextAndBuildsCharacterTables()
        {
            // 中 is D6 D0 in the default encoding, the same code the GBK table maps to 中. GB18030
            // also has four-byte codes such as 81 30 81 31, and its character set is expected to
            // be larger than GBK's.
            Assert.Equal(new byte[] { 0xD6, 0xD0 }, EncodingExtend.Default.GetBytes("中"));
            Assert.Equal("\u0081", EncodingExtend.GB18030.GetString(new byte[] { 0x81, 0x30, 0x81, 0x31 }));
            Assert.Equal(new byte[] { 0x41, 0, 0, 0 }, EncodingExtend.UTF32.GetBytes("A"));

            Assert.Equal('中', EncodingExtend.CharSetDict_GBK[0xD6D0]);
            Assert.Equal(0xD6D0u, EncodingExtend.CharSetRevertDict_GBK['中']);
            Assert.Equal('\u0080', EncodingExtend.CharSetDict_GB18030[0x81308130]);
            Assert.Equal(0xB0A1u, EncodingExtend.CharSetRevertDict_GB18030['啊']);
            Assert.Equal(0x8431A234u, EncodingExtend.CharSetRevertDict_GB18030['\uFFE6']);
            Assert.Contains('中', EncodingExtend.CharSet_GBK);
            Assert.True(EncodingExtend.CharSet_GB18030.Count > EncodingExtend.CharSet_GBK.Count);
        }

        [Fact]
        public void GetEncodingKnowsAliasesAndRejectsUnknownNames()
        {
            // Names are trimmed and matched without case, and aliases resolve to the shared
            // instances. ASCII is compared by WebName only, and an unknown name throws
            // ArgumentException.
            Assert.Same(EncodingExtend.GBK, EncodingExtend.GetEncoding(" gb2312 "));
            Assert.Same(EncodingExtend.GB18030, EncodingExtend.GetEncoding("GB_18030"));
            Assert.Same(EncodingExtend.UTF32, EncodingExtend.GetEncoding("utf-32"));
            Assert.Same(Encoding.UTF8, EncodingExtend.GetEncoding("UTF8"));
            Assert.Equal(Encoding.ASCII.WebName, EncodingExtend.GetEncoding("us-ascii").WebName);
            Assert.Throws<ArgumentException>(() => EncodingExtend.GetEncoding("no-such-encoding"));
        }

        [Fact]
        public void FastEncodingEndsTheBytesWithAZero()
        {
            var bytes = new byte[] { 9, 9, 9, 9 };
            using (var fast = new FastEncoding(EncodingExtend.GBK, 0))
            {
                // GetBytes writes the encoded bytes and then a zero, returning the count without
                // the zero: 中 at index 1 fills 1 and 2, with the zero at 3. "ab" at 2 would need
                // its zero at index 4, past the array, so it throws.
                Assert.Equal(2, fast.GetBytes("中", 0, 1, bytes, 1));
                Assert.Equal(new byte[] { 9, 0xD6, 0xD0, 0 }, bytes);
                Assert.Equal(1, fast.GetBytes(Encoding.ASCII, "xy", 1, 1, bytes, 0));
                Assert.Equal(new byte[] { (byte)'y', 0, 0xD0, 0 }, bytes);
                Assert.Throws<IndexOutOfRangeException>(() => fast.GetBytes("ab", 0, 2, bytes, 2));
            }
        }
    }
}

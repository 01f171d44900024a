/*
 * Pins down ByteArrayUtil's byte-level helpers: span comparison, fills, binary integers in both
 * byte orders, number parsing from ASCII text, fixed-width GBK strings, splitting, and guessing an
 * encoding from bytes. Each fact works on small literal arrays so expected bytes can be checked by
 * hand. The first fact reuses one buffer, so later asserts depend on earlier writes.
 */
using System.Linq;
using System.Text;
using Xunit;

namespace JalviRel.Tests
{
    public class ByteArrayUtilTests
    {
        [Fact]
        public void ComparesFillsAndConvertsBinaryNumbers()
        {
            // Without a count the remaining lengths must match too: {1,2,3} from 0 against {1,2}
            // fails, while a count of 2 compares only two bytes and passes.
            Assert.True(ByteArrayUtil.Equals(new byte[] { 9, 1, 2 }, 1, new byte[] { 1, 2 }, 0));
            Assert.False(ByteArrayUtil.Equals(new byte[] { 1, 2, 3 }, 0, new byte[] { 1, 2 }, 0));
            Assert.True(ByteArrayUtil.Equals(new byte[] { 1, 2, 3 }, 0, new byte[] { 1, 2 }, 0, 2));

            var buf = new byte[8];
            // Starting at 6 with count 0, only the last two bytes are set, so 0 here reaches to
            // the end of the array.
            ByteArrayUtil.FillValue(buf, 6, 0, 0xEE);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0xEE, 0xEE }, buf);

            // -2 little-endian is FE FF FF FF. 0x1234 big-endian at 4 is 12 34, which read back
            // little-endian gives 0x3412.
            ByteArrayUtil.SetIntAsBinLittleEndian(buf, 0, -2);
            ByteArrayUtil.SetShortAsBinBigEndian(buf, 4, 0x1234);
            Assert.Equal(new byte[] { 0xFE, 0xFF, 0xFF, 0xFF, 0x12, 0x34 }, buf.Take(6));
            Assert.Equal(-2, ByteArrayUtil.GetIntAsBin(buf, 0));
            Assert.Equal(0x1234, ByteArrayUtil.GetShortAsBinBigEndian(buf, 4));
            Assert.Equal(0x3412, ByteArrayUtil.GetShortAsBin(buf, 4));

            // 0x01020304 big-endian is 01 02 03 04, which read little-endian gives 0x04030201.
            ByteArrayUtil.SetIntAsBinBigEndian(buf, 0, 0x01020304);
            ByteArrayUtil.SetShortAsBin(buf, 4, -2);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFE, 0xFF }, buf.Take(6));
            Assert.Equal(0x01020304, ByteArrayUtil.GetIntAsBinBigEndian(buf, 0));
            Assert.Equal(0x04030201, ByteArrayUtil.GetIntAsBinLittleEndian(buf, 0));
        }

        [Fact]
        public void ReadsNumbersFromText()
        {
            var text = Encoding.ASCII.GetBytes("x  -42 |1a|-.5|+12.25|9876543210");
            // Spaces around a number are skipped ("  -42 " from offset 1 gives -42). The letter in
            // "1a" at offset 8 makes the result 0, not 1, for both integer and double.
            Assert.Equal(-42, ByteArrayUtil.GetInt32(text, 1, 6));
            Assert.Equal(0, ByteArrayUtil.GetInt32(text, 8, 2));
            // Offset 11 holds "-.5" and offset 15 "+12.25"; a missing leading digit and an
            // explicit plus sign are both accepted.
            Assert.Equal(-0.5, ByteArrayUtil.GetDouble(text, 11, 3));
            Assert.Equal(12.25, ByteArrayUtil.GetDouble(text, 15, 6));
            Assert.Equal(0, ByteArrayUtil.GetDouble(text, 8, 2));
            // 9876543210 exceeds Int32.MaxValue, so the Int64 reader is used; with no length it
            // reads from offset 22 to the end.
            Assert.Equal(9876543210L, ByteArrayUtil.GetInt64(text, 22));
            Assert.Equal(0, ByteArrayUtil.GetInt32(Encoding.ASCII.GetBytes("   ")));
        }

        [Fact]
        public void SetStringFillsAFixedGbkFieldWithoutSplittingACharacter()
        {
            var buf = Enumerable.Repeat((byte)'#', 6).ToArray();
            // "a中b" is four GBK bytes (a, two for 中, b), exactly filling offsets 1 to 4.
            ByteArrayUtil.SetString(buf, 1, 4, "a中b", (byte)' ');
            Assert.Equal("a中b", ByteArrayUtil.GetString(buf, 1, 4));

            // With two bytes, 'a' fits but 中 needs two more, so it is left out and '_' pads the
            // slot rather than half a character.
            ByteArrayUtil.SetString(buf, 1, 2, "a中", (byte)'_');
            Assert.Equal("#a_", EncodingExtend.GBK.GetString(buf, 0, 3));

            // Length 0 with a stop byte reads up to the ';'.
            Assert.Equal("ab", ByteArrayUtil.GetString(Encoding.ASCII.GetBytes("ab;cd"), 0, 0, (byte)';'));
        }

        [Fact]
        public void GetStringStopsAtTheStopByte()
        {
            // A zero byte ends the string by default, even when it is the first byte.
            Assert.Equal("", ByteArrayUtil.GetString(new byte[] { 0, 65 }));
            Assert.Equal("AB", ByteArrayUtil.GetString(new byte[] { 65, 66, 0, 67 }));
            Assert.Equal("", ByteArrayUtil.GetString(Encoding.ASCII.GetBytes(";x"), 0, 0, (byte)';'));
        }

        [Fact]
        public void SplitsOnASeparatorAndOnCrLf()
        {
            // The leading separator yields an empty first part, but the trailing one adds no empty
            // last part.
            var parts = ByteArrayUtil.Split(Encoding.ASCII.GetBytes(",a,,b,"), (byte)',');
            Assert.Equal(new[] { "", "a", "", "b" }, parts.Select(p => Encoding.ASCII.GetString(p)));

            bool endLine;
            // Only CR LF splits lines, so the lone LF in "b\nc" stays inside a line; endLine is
            // true because the data ends with CR LF.
            var lines = ByteArrayUtil.SplitByLine(Encoding.ASCII.GetBytes("a\r\nb\nc\r\n"), out endLine);
            Assert.Equal(new[] { "a", "b\nc" }, lines.Select(p => Encoding.ASCII.GetString(p)));
            Assert.True(endLine);

            // A length of 5 scans only "a\r\nbc", so "bc" is the last part without a CR LF after
            // it and endLine is false.
            lines = ByteArrayUtil.SplitByLine(Encoding.ASCII.GetBytes("a\r\nbc\r\n"), 5, out endLine);
            Assert.Equal(new[] { "a", "bc" }, lines.Select(p => Encoding.ASCII.GetString(p)));
            Assert.False(endLine);
        }

        [Fact]
        public void TellsTheEncodingOfData()
        {
            // The BOM cases start with EF BB BF, FF FE or FE FF. "中文" in UTF-8 has no BOM and is
            // recognised from its multi-byte sequences. GBK bytes and plain ASCII fall back to
            // EncodingExtend.Default.
            Assert.Equal(Encoding.UTF8, ByteArrayUtil.GetDataEncoding(new byte[] { 0xEF, 0xBB, 0xBF, 0x41 }));
            Assert.Equal(Encoding.UTF8, ByteArrayUtil.GetDataEncoding(Encoding.UTF8.GetBytes("中文")));
            Assert.Equal(Encoding.BigEndianUnicode, ByteArrayUtil.GetDataEncoding(new byte[] { 0xFE, 0xFF, 0x00, 0x41 }));
            Assert.Equal(Encoding.Unicode, ByteArrayUtil.GetDataEncoding(new byte[] { 0xFF, 0xFE, 0x41, 0x00 }));
            Assert.Equal(Encoding.Unicode, ByteArrayUtil.GetDataEncoding(new byte[] { 0xFF, 0xFE, 0x2D, 0x4E }));
            Assert.Equal(Encoding.BigEndianUnicode, ByteArrayUtil.GetDataEncoding(new byte[] { 0xFE, 0xFF, 0x4E, 0x2D }));
            Assert.Equal(EncodingExtend.Default, ByteArrayUtil.GetDataEncoding(EncodingExtend.GBK.GetBytes("中文")));
            Assert.Equal(EncodingExtend.Default, ByteArrayUtil.GetDataEncoding(new byte[] { 0x41 }));

            // 0xC3 opens a two-byte sequence but 0x41 is no continuation byte, so the result is
            // false. E4 B8 needs a third byte past the range end, and that case is expected to
            // throw rather than return false.
            Assert.False(ByteArrayUtil.IsUTF8Bytes(new byte[] { 0xC3, 0x41 }, 0, 2));
            Assert.ThrowsAny<System.Exception>(() => ByteArrayUtil.IsUTF8Bytes(new byte[] { 0x41, 0xE4, 0xB8 }, 0, 3));
        }
    }
}

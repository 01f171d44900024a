/*
 * Tests the unmanaged memory wrappers: a byte buffer read and written as fixed-width fields
 * (padded strings, binary ints and shorts, numbers held as text), its equality rules, a typed
 * buffer of structs, zero-terminated strings in UTF-8, GBK and UTF-16, and VoidRef pointer slots.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace JalviRel.Tests
{
    public class UnmanagedBufferTests
    {
        [Fact]
        public void HoldsStringsBinaryAndTextNumbersInFixedFields()
        {
            using (var buffer = new UnmanagedBuffer(16))
            {
                // The 16-byte buffer holds a 6-byte string at 0, an int at 6, a short at 10 and a
                // 4-byte text number at 12. GBK encodes 中文 in 4 bytes, so two '_' bytes pad the
                // field, and those bytes read back as part of the string.
                buffer.SetString(0, 6, "中文", (byte)'_');
                Assert.Equal("中文__", buffer.GetString(0));
                buffer.SetIntAsBin(6, 0x01020304);
                Assert.Equal(0x01020304, buffer.GetIntAsBin(6));
                buffer.SetShortAsBin(10, -2);
                Assert.Equal(-2, buffer.GetShortAsBin(10));
                buffer.SetString(12, 4, "-42", (byte)' ');
                // The text "-42 " includes its space padding and still parses as -42.
                Assert.Equal(-42, buffer.GetInt32(12));
                Assert.Equal(-42L, buffer.GetInt64(12));
                // A 4-byte read at offset 13 would run past byte 16.
                Assert.Throws<ArgumentOutOfRangeException>(() => buffer.GetIntAsBin(13));

                Assert.True(buffer.Equals(0, "中文", EncodingExtend.GBK));
                Assert.Equal(new byte[] { (byte)'_', (byte)'_' }, buffer.ToArray(4, 2));
                buffer.CopyFrom("ab");
                // StringLength becomes 2, so the copy ends the string after "ab" rather than
                // running on into the old 中文 bytes.
                Assert.Equal(2, buffer.StringLength);
                Assert.Equal("ab", buffer.ToString());
                var bytes = new System.Collections.Generic.List<byte>();
                buffer.CopyTo(bytes, 14, 8);
                // Asking for 8 bytes from offset 14 gives only the 2 bytes left before the end of
                // the buffer.
                Assert.Equal(2, bytes.Count);
            }
            using (var text = new UnmanagedBuffer("x;y", Encoding.ASCII))
            {
                // Reading stops at the ';' byte, so only "x" is returned; when the stop byte is
                // the first byte, the result is empty.
                Assert.Equal("x", text.GetString(0, 3, (byte)';', Encoding.ASCII));
                Assert.Equal("", text.GetString(0, 3, (byte)'x', Encoding.ASCII));
                Assert.Equal("y", text.GetString(2, Encoding.ASCII));
                // Text that is not a number reads as 0.
                Assert.Equal(0, text.GetInt32(0));
            }
        }

        [Theory]
        [InlineData("12.5", 12.5)]
        [InlineData("3.", 3)]
        [InlineData(" -.5", -0.5)]
        [InlineData("1x", 0)]
        public void GetDoubleReadsTheIntegerAndFractionParts(string text, double expected)
        {
            using (var buffer = new UnmanagedBuffer(text))
            {
                Assert.Equal(expected, buffer.GetDouble(0), 10);
            }
        }

        [Fact]
        public void BuffersAreEqualOnlyWithTheSameLengthAndBytes()
        {
            using (var abc = new UnmanagedBuffer("abc"))
            using (var abcdef = new UnmanagedBuffer("abcdef"))
            using (var abc2 = new UnmanagedBuffer("abc"))
            {
                Assert.False(abc.Equals(abcdef));
                // Buffers of different lengths are unequal in both directions, even when one is a
                // prefix of the other.
                Assert.False(abcdef.Equals(abc));
                Assert.True(abc.Equals(abc2));
                // Offset 3 of "abcdef" and offset 1 of "xdef" both start "def", so these ranges
                // compare equal.
                Assert.True(abcdef.Equals(3, new UnmanagedBuffer("xdef"), 1, 0));
            }
        }

        [Fact]
        public void ATypedBufferStoresStructs()
        {
            using (var buffer = new UnmanagedBuffer<long>(new[] { 1L, 2L, 3L }))
            {
                buffer[1] = 20;
                // 3 longs of 8 bytes each give 24 bytes.
                Assert.Equal(24, buffer.TotalLength);
                // A count of 5 is cut down to the 2 elements left after index 1.
                Assert.Equal(new[] { 20L, 3L }, buffer.ToArray(1, 5));
                // Element 1 sits at byte offset 8.
                Assert.Equal(20L, Marshal.ReadInt64(buffer.IntPtrValue, 8));
                Assert.Throws<ArgumentOutOfRangeException>(() => buffer[3]);
            }
            using (var filled = new UnmanagedBuffer<short>(7, 2))
            {
                // The arguments are the fill value 7 followed by the count 2.
                Assert.Equal(new short[] { 7, 7 }, filled.ToArray());
            }
        }

        [Fact]
        public void UnmanagedStringsAreZeroTerminatedInTheirEncoding()
        {
            using (var utf8 = new UnmanagedUTF8String("中"))
            using (var gbk = new UnmanagedString("中"))
            using (var none = new UnmanagedString(null))
            {
                // 中 takes 3 bytes in UTF-8 and 2 in GBK; Length leaves out the zero terminator,
                // which sits at byte 2 of the GBK copy.
                Assert.Equal(3, utf8.Length);
                Assert.Equal(2, gbk.Length);
                Assert.Equal(0, Marshal.ReadByte(gbk.IntPtrValue, 2));
                Assert.Equal(2, UnmanagedStringBase.Strlen(gbk.IntPtrValue));
                Assert.Equal(1, UnmanagedStringBase.Strlen(utf8.IntPtrValue, 1));
                Assert.Equal("中", utf8.ToString());
                Assert.Equal("中", UnmanagedStringBase.ToString(utf8.IntPtrValue, Encoding.UTF8));
                Assert.Equal("中", UnmanagedStringBase.ToString(utf8.IntPtrValue, Encoding.UTF8, 3));
                // A null string allocates no memory: the pointer is zero and ToString gives "".
                Assert.Equal(IntPtr.Zero, none.IntPtrValue);
                Assert.Equal("", none.ToString());
            }
            using (var ansi = new UnmanagedString("ab"))
            using (var utf16 = new UnmanagedStringBase("ab", Encoding.Unicode))
            {
                // Limits beyond the text (4 bytes for the 2-byte ANSI text, 6 for the 4-byte
                // UTF-16 text) still give just "ab".
                Assert.Equal("ab", UnmanagedStringBase.ToString(ansi.IntPtrValue, EncodingExtend.Default, 4));
                Assert.Equal("ab", UnmanagedStringBase.ToString(utf16.IntPtrValue, Encoding.Unicode, 6));
            }
        }

        [Fact]
        public void VoidRefReadsAndWritesPointerSlots()
        {
            using (var slots = new UnmanagedBuffer<IntPtr>(2))
            {
                var reference = new VoidRef(slots.IntPtrValue);
                // Value reaches slot 0, and SetValue(1, ...) writes the next pointer-sized slot,
                // as the array read back shows.
                reference.Value = new IntPtr(5);
                reference.SetValue(1, new IntPtr(6));
                Assert.Equal(new[] { new IntPtr(5), new IntPtr(6) }, slots.ToArray());
                Assert.Equal(new IntPtr(6), reference.GetValue(1));
                Assert.Equal(slots.IntPtrValue, reference.Address);
            }
        }
    }
}

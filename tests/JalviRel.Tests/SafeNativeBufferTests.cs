/*
 * Tests the native buffer types. SafeNativeByteBuffer holds text in a given encoding and copies
 * terminated or delimited byte strings to and from native memory, growing as needed. The typed
 * buffers copy their managed Buffer arrays to and from a raw block. UnmanagedString supplies a
 * native zero-terminated source, and the raw block is freed in finally.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace JalviRel.Tests
{
    public class SafeNativeBufferTests
    {
        [Fact]
        public void AByteBufferHoldsStringsAndGrowsToCopyATerminatedString()
        {
            using (var buffer = new SafeNativeByteBuffer(EncodingExtend.GBK, 4))
            using (var source = new UnmanagedString("abcdefghij;k"))
            {
                // The count is in encoded bytes: the character takes 2 bytes in GBK, and those
                // bytes are what the native memory holds.
                Assert.Equal(2, buffer.SetString("中"));
                Assert.Equal("中", buffer.GetString());
                Assert.Equal(0xD6, Marshal.ReadByte(buffer.NativeIntPtr));

                // Copying 12 bytes up to the terminator outgrows the 4-byte buffer, which ends up
                // with Length 16.
                Assert.Equal(12, buffer.CopyFrom(source.IntPtrValue));
                Assert.Equal(16, buffer.Length);
                Assert.Equal("abcdefghij;k", buffer.ToString());
                // With ';' as the end byte, only the 10 bytes before it are copied.
                Assert.Equal(10, buffer.CopyFrom(source.IntPtrValue, (byte)';'));
                Assert.Equal("abcdefghij", buffer.GetString(10));
                Assert.Equal("abcdefghij;k", buffer.GetStringFromPointer(source.IntPtrValue));
                Assert.Equal("", buffer.GetStringFromPointer(IntPtr.Zero));

                buffer.SetString("xy");
                // Only 2 bytes go back, overwriting the first two characters of the source.
                buffer.CopyTo(source.IntPtrValue, 2);
                Assert.Equal("xycdefghij;k", source.ToString());
                // The 16-byte string fills the 16-byte buffer exactly.
                Assert.Equal(16, buffer.SetString("0123456789abcdef"));
                Assert.Equal("0123456789abcdef", buffer.GetString());
            }
            using (var empty = new SafeNativeByteBuffer(EncodingExtend.GBK, 0))
            using (var longer = new UnmanagedString("abcdef"))
            using (var shorter = new UnmanagedString("xy"))
            {
                Assert.Equal(6, empty.CopyFrom(longer.IntPtrValue));
                // After the shorter copy, GetString yields xy without the tail of the earlier,
                // longer string.
                Assert.Equal(2, empty.CopyFrom(shorter.IntPtrValue));
                Assert.Equal("xy", empty.GetString());
            }
        }

        [Fact]
        public void TypedBuffersCopyToAndFromNativeMemory()
        {
            IntPtr native = Marshal.AllocHGlobal(64);
            try
            {
                using (var ints = new SafeNativeIntBuffer(3))
                using (var longs = new SafeNativeLongBuffer(2))
                using (var doubles = new SafeNativeDoubleBuffer(2))
                using (var shorts = new SafeNativeShortBuffer(2))
                using (var pointers = new SafeNativePointerBuffer(1))
                using (var chars = new SafeNativeCharBuffer(3))
                {
                    Marshal.Copy(new[] { 7, 8, 9 }, 0, native, 3);
                    ints.CopyFrom(native, 0, 3);
                    Assert.Equal(new[] { 7, 8, 9 }, ints.Buffer);

                    longs.Buffer[1] = long.MaxValue;
                    longs.CopyTo(native, 2);
                    Assert.Equal(long.MaxValue, Marshal.ReadInt64(native, 8));
                    doubles.CopyFrom(native, 1, 1);
                    Assert.Equal(0.0, doubles.Buffer[0]);
                    shorts.Buffer[0] = -3;
                    shorts.CopyTo(native, 0, 1);
                    Assert.Equal(-3, Marshal.ReadInt16(native));
                    pointers.Buffer[0] = native;
                    pointers.CopyTo(native, 1);
                    Assert.Equal(native, Marshal.ReadIntPtr(native));

                    Marshal.Copy(Encoding.Unicode.GetBytes("abcd\0"), 0, native, 10);
                    // The char buffer has room for 3, so only abc of the 4-character string is
                    // copied.
                    Assert.Equal(3, chars.CopyFrom(native));
                    Assert.Equal("abc", new string(chars.Buffer));

                    ints.SetLength(5);
                    Assert.Equal(5, ints.Length);
                    // SetLength gives a zeroed buffer rather than one that keeps 7, 8, 9.
                    Assert.Equal(new int[5], ints.Buffer);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(native);
            }
        }
    }
}

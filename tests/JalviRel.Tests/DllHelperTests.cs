/*
 * Checks DllHelper.Is64Bit against the native helper built next to the tests and against a
 * hand-made ELF header. The temp file is deleted afterwards, so the same path then tests the
 * missing-file error.
 */
using System;
using System.IO;
using JalviRel.IO;
using Xunit;

namespace JalviRel.Tests
{
    public class DllHelperTests
    {
        [Fact]
        public void TheNativeHelperBesideTheLibraryIs64Bit()
        {
            Assert.True(DllHelper.Is64Bit(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libJalviRel.Core.Native.so")));
        }

        [Fact]
        public void A32BitElfHeaderIsNot64BitAndAMissingFileThrowsTheSystemsMessage()
        {
            string path = Path.GetTempFileName();
            try
            {
                byte[] header = new byte[64];
                // 0x7f 'E' 'L' 'F' is the ELF magic, and a class byte of 1 marks a 32-bit object;
                // the rest of the 64 bytes are zero.
                new byte[] { 0x7f, (byte)'E', (byte)'L', (byte)'F', 1, 1, 1 }.CopyTo(header, 0);
                File.WriteAllBytes(path, header);
                Assert.False(DllHelper.Is64Bit(path));
            }
            finally
            {
                File.Delete(path);
            }

            var ex = Assert.Throws<IOException>(() => DllHelper.Is64Bit(path));
            Assert.Equal("No such file or directory", ex.Message);
        }
    }
}

/*
 * Checks that a FixedMemoryWriter over a window of a caller's array writes numbers in both byte
 * orders and a string, and can patch an earlier position.
 */
using System.Text;
using JalviRel.IO;
using Xunit;

namespace JalviRel.Tests
{
    public class FixedMemoryWriterTests
    {
        [Fact]
        public void WritesNumbersBothEndiansALengthAtAnEarlierPositionAndAString()
        {
            byte[] buffer = new byte[32];
            IMemoryWriter writer = new FixedMemoryWriter(buffer, 2, 30);
            writer.WriteShortBigEndian((short)0);          // length, filled in below
            writer.WriteIntLittleEndian(0x01020304);
            writer.WriteIntBigEndian(0x01020304u);
            writer.WriteShortLittleEndian((ushort)0xA1B2);
            writer.WriteString("ab", Encoding.ASCII);
            // Back-patches the placeholder. WriteCount is 2+4+4+2+2 = 14, stored big-endian at the
            // window start as 0,14, and Position 16 is 14 past offset 2.
            writer.WriteShortBigEndian((short)writer.WriteCount, writer.BeginPosition);

            Assert.Equal(16, writer.Position);
            Assert.Equal(new byte[] { 0, 14, 4, 3, 2, 1, 1, 2, 3, 4, 0xB2, 0xA1, (byte)'a', (byte)'b' }, writer.ToArray());
            Assert.Same(buffer, writer.GetBuffer());
            Assert.Equal(0, buffer[0]);
        }
    }
}

using Xunit;

namespace JalviRel.Tests
{
    public class ByteArrayUtilTests
    {
        [Fact]
        public void GetStringStopsAtTheStopByte()
        {
            Assert.Equal("", ByteArrayUtil.GetString(new byte[] { 0, 65 }));
            Assert.Equal("AB", ByteArrayUtil.GetString(new byte[] { 65, 66, 0, 67 }));
        }
    }
}

using Xunit;

namespace JalviRel.Tests
{
    public class UnmanagedBufferTests
    {
        [Theory]
        [InlineData("12.5", 12.5)]
        [InlineData("3.", 3)]
        [InlineData(" -.5", -0.5)]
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
                Assert.False(abcdef.Equals(abc));
                Assert.True(abc.Equals(abc2));
            }
        }
    }
}

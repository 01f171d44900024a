/*
 * Checks that MathUtil.Round sends midpoints away from zero, with -0.125 an exact binary midpoint,
 * and that Swap exchanges two variables.
 */
using Xunit;

namespace JalviRel.Tests
{
    public class MathUtilTests
    {
        [Fact]
        public void RoundsMidpointsAwayFromZeroAndSwaps()
        {
            Assert.Equal(3, MathUtil.Round(2.5, 0));
            Assert.Equal(-0.13, MathUtil.Round(-0.125, 2));

            int a = 1, b = 2;
            MathUtil.Swap(ref a, ref b);
            Assert.Equal(new[] { 2, 1 }, new[] { a, b });
        }
    }
}

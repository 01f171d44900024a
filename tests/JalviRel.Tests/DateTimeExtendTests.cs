using System;
using Xunit;

namespace JalviRel.Tests
{
    public class DateTimeExtendTests
    {
        [Fact]
        public void NowAndUtcNowFollowTheSystemClock()
        {
            Assert.InRange((DateTimeExtend.Now - DateTime.Now).Duration().TotalSeconds, 0, 1);
            Assert.InRange((DateTimeExtend.UtcNow - DateTime.UtcNow).Duration().TotalSeconds, 0, 1);
        }
    }
}

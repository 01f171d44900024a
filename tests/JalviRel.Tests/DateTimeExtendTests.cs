/*
 * Expects DateTimeExtend's static Now and UtcNow, and an instance's Current and CurrentUtc after
 * ResetTime, to stay within one second of the system clock.
 */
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

            var clock = new DateTimeExtend();
            DateTimeExtend.ResetTime();
            Assert.InRange((clock.Current - DateTime.Now).Duration().TotalSeconds, 0, 1);
            Assert.InRange((clock.CurrentUtc - DateTime.UtcNow).Duration().TotalSeconds, 0, 1);
        }
    }
}

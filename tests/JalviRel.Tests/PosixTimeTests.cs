/*
 * Converts between seconds since 1970 UTC and DateTime in both directions, after and before the
 * epoch.
 */
using System;
using Xunit;

namespace JalviRel.Tests
{
    public class PosixTimeTests
    {
        [Fact]
        public void ConvertsSecondsAndDatesBothSidesOfTheEpoch()
        {
            var time = new PosixTime(86400 + 3600);
            Assert.Equal(new DateTime(1970, 1, 2, 1, 0, 0, DateTimeKind.Utc), time.DateTimeUTC);
            Assert.Equal(time.DateTimeUTC.ToLocalTime(), time.DateTime);
            Assert.Equal(90000L, new PosixTime(new DateTime(1970, 1, 2, 1, 0, 0, DateTimeKind.Utc)).Time);

            // 23:59:58.5 is -1.5 seconds, and the expected -1 shows truncation toward zero.
            Assert.Equal(-1L, new PosixTime(new DateTime(1969, 12, 31, 23, 59, 58, 500, DateTimeKind.Utc)).Time);
            Assert.Equal(new DateTime(1969, 12, 31, 23, 0, 0), new PosixTime(-3600).DateTimeUTC);
        }
    }
}

/*
 * Tests DateTimeUtil. ParseAsUtc gives the same UTC instant, with Kind Utc, for a "Z" suffix, an
 * offset, or no zone at all. DateTimeAsUtc relabels Unspecified values and converts Local ones.
 */
using System;
using Sellano.Common;
using Xunit;

namespace Sellano.Tests.Common
{
    public class DateTimeUtilTests
    {
        [Theory]
        [InlineData("2024-01-02T03:04:05Z")]
        [InlineData("2024-01-02T05:04:05+02:00")]
        [InlineData("2024-01-02 03:04:05")]
        public void ParseAsUtc_GivesUtc(string text)
        {
            var value = text.ParseAsUtc();

            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), value);
            Assert.Equal(DateTimeKind.Utc, value.Kind);
        }

        [Fact]
        public void DateTimeAsUtc_ConvertsLocalAndMarksUnspecified()
        {
            var unspecified = new DateTime(2024, 1, 2, 3, 4, 5);
            var local = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Local);

            Assert.Equal(DateTime.SpecifyKind(unspecified, DateTimeKind.Utc), unspecified.DateTimeAsUtc());
            Assert.Equal(local.ToUniversalTime(), DateTimeUtil.DateTimeAsUtc(local));
            Assert.Equal(DateTimeKind.Utc, local.DateTimeAsUtc().Kind);
        }

        [Fact]
        public void ConvertUnixTimeStamp_ReadsMilliseconds()
        {
            // The value counts milliseconds since 1970: 1500000000 s is 2017-07-14 02:40:00 UTC,
            // and the last three digits add 500 ms.
            Assert.Equal(new DateTime(2017, 7, 14, 2, 40, 0, 500, DateTimeKind.Utc), DateTimeUtil.ConvertUnixTimeStamp("1500000000500"));
        }
    }
}

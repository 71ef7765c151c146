using System;
using Sellano.Common;
using Xunit;

namespace Sellano.Tests.Common
{
    public class ScheduleSpecTests
    {
        private static TimeZoneInfo Zone(string name)
        {
            if (name == "CET")
            {
                // Central European rules: +1, +2 from the last Sunday of March 02:00 to the last Sunday of October 03:00.
                var rule = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(new DateTime(2000, 1, 1), new DateTime(2099, 12, 31), TimeSpan.FromHours(1),
                    TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 5, DayOfWeek.Sunday),
                    TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 3, 0, 0), 10, 5, DayOfWeek.Sunday));
                return TimeZoneInfo.CreateCustomTimeZone("CET", TimeSpan.FromHours(1), "CET", "CET", "CEST", new[] { rule });
            }
            var offset = TimeSpan.FromHours(int.Parse(name));
            return TimeZoneInfo.CreateCustomTimeZone(name, offset, name, name);
        }

        [Theory]
        // every 3 hours, in a zone 5 hours ahead: 03:30 local -> 06:00, 01:59 -> 03:00 the day before in UTC
        [InlineData("0000I0300", "5", "2024-03-05T22:30", "2024-03-06T01:00")]
        [InlineData("0000I0300", "5", "2024-03-05T20:59", "2024-03-05T22:00")]
        // daily at 02:30: the same instant gives another day's run in another zone
        [InlineData("0230", "5", "2024-03-05T12:00", "2024-03-05T21:30")]
        [InlineData("0230", "-8", "2024-03-05T12:00", "2024-03-06T10:30")]
        // the day's runs stop 24 h after start: 06:00, 13:00, 20:00, 03:00, then 06:00 again
        [InlineData("0600I0700", "0", "2024-03-05T20:00", "2024-03-06T03:00")]
        [InlineData("0600I0700", "0", "2024-03-06T03:00", "2024-03-06T06:00")]
        // clocks forward: hourly, the 02:00 run falls in the skipped hour and runs at 03:00 CEST; then 04:00
        [InlineData("0000I0100", "CET", "2024-03-31T00:30", "2024-03-31T01:00")]
        [InlineData("0000I0100", "CET", "2024-03-31T01:00", "2024-03-31T02:00")]
        // daily at 02:00 is only 23 h apart over that night
        [InlineData("0200", "CET", "2024-03-30T01:00", "2024-03-31T01:00")]
        // clocks back: 02:00 runs once (02:00 CEST), the repeated hour has no run, next is 03:00 CET
        [InlineData("0000I0100", "CET", "2024-10-27T00:00", "2024-10-27T02:00")]
        public void NextFollowsTheWallClockOfTheZone(string spec, string zone, string lastUtc, string expectedUtc)
        {
            DateTime last = DateTime.SpecifyKind(DateTime.Parse(lastUtc), DateTimeKind.Utc).ToLocalTime();
            DateTime next = ScheduleSpec.Parse(spec).Next(last, Zone(zone));
            Assert.Equal(DateTimeKind.Local, next.Kind);
            Assert.Equal(DateTime.Parse(expectedUtc), DateTime.SpecifyKind(next.ToUniversalTime(), DateTimeKind.Unspecified));
        }

        [Fact]
        public void FirstIsTheNextSlotSkipNeverRunsAndTheTextRoundTrips()
        {
            DateTime before = DateTime.Now;
            DateTime first = ScheduleSpec.Parse("0000I0001").First(Zone("0"));
            Assert.InRange(first, before, before.AddMinutes(1));
            Assert.Equal(0, first.Second);

            ScheduleSpec skip = ScheduleSpec.Parse("skip");
            Assert.Equal(DateTime.MaxValue, skip.First(TimeZoneInfo.Local));
            Assert.Equal(DateTime.MaxValue, skip.Next(DateTime.Now, TimeZoneInfo.Local));
            Assert.Equal("skip", skip.ToString());
            Assert.Equal("0000I0300", ScheduleSpec.Parse("0000I0300").ToString());
        }

        [Theory]
        [InlineData("")]
        [InlineData("0000I")]
        [InlineData("0000X0300")]
        [InlineData("2400")]
        [InlineData("0060")]
        [InlineData("0000I0000")]
        [InlineData("0000I2401")]
        [InlineData("12a0")]
        public void InvalidTextThrows(string spec)
        {
            Assert.Throws<FormatException>(() => ScheduleSpec.Parse(spec));
        }
    }
}

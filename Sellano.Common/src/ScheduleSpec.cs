using System;
using System.Globalization;

namespace Sellano.Common
{
    /// <summary>
    /// A collector's polling schedule, as the back-end sends it in "&lt;DocumentType&gt;.poll.schedule".
    /// <para>Grammar (times are wall-clock times in the time zone given to First and Next):</para>
    /// <code>
    /// spec     := "skip" | start [ "I" interval ]
    /// start    := HHMM     time of day of the first run, 0000 to 2359
    /// interval := HHMM     hours and minutes between runs, 0001 to 2400
    /// </code>
    /// <para>Each day the runs fall at start, then every interval after it, as long as they stay less
    /// than 24 hours after that day's start; the next day starts over at start. Without an interval
    /// the collector runs once a day at start. "0000I0300" runs at 00:00, 03:00, ... 21:00;
    /// "0000I0001" every minute on the minute; "0230" daily at 02:30; "0600I0700" at 06:00, 13:00,
    /// 20:00 and 03:00 the next morning. "skip" never runs: First and Next give DateTime.MaxValue.</para>
    /// <para>Across a daylight-saving change the runs keep to the wall clock: a run that falls in the
    /// hour skipped when clocks go forward happens that much later, and a run in the hour repeated
    /// when clocks go back happens once, at its first occurrence.</para>
    /// </summary>
    public class ScheduleSpec
    {
        private const string Skip = "skip";
        private static readonly TimeSpan OneDay = TimeSpan.FromDays(1);

        private readonly string _text;
        private readonly bool _skip;
        private readonly TimeSpan _start;
        private readonly TimeSpan _interval;

        private ScheduleSpec(string text, bool skip, TimeSpan start, TimeSpan interval)
        {
            _text = text;
            _skip = skip;
            _start = start;
            _interval = interval;
        }

        /// <summary>
        /// Parses the schedule text; throws FormatException when it does not follow the grammar.
        /// </summary>
        public static ScheduleSpec Parse(string spec)
        {
            if (spec == Skip)
            {
                return new ScheduleSpec(spec, true, TimeSpan.Zero, TimeSpan.Zero);
            }
            if (spec == null || (spec.Length != 4 && (spec.Length != 9 || spec[4] != 'I')))
            {
                throw new FormatException(string.Format("Invalid schedule \"{0}\": expected HHMM or HHMMIhhmm, or \"skip\"", spec));
            }

            TimeSpan start = ParseHhmm(spec, 0);
            TimeSpan interval = spec.Length == 9 ? ParseHhmm(spec, 5) : OneDay;
            if (start >= OneDay || interval <= TimeSpan.Zero || interval > OneDay)
            {
                throw new FormatException(string.Format("Invalid schedule \"{0}\": start or interval out of range", spec));
            }
            return new ScheduleSpec(spec, false, start, interval);
        }

        private static TimeSpan ParseHhmm(string spec, int index)
        {
            int hours, minutes;
            for (int i = index; i < index + 4; i++)
            {
                if (spec[i] < '0' || spec[i] > '9')
                {
                    throw new FormatException(string.Format("Invalid schedule \"{0}\": expected digits at {1}", spec, index));
                }
            }
            hours = int.Parse(spec.Substring(index, 2), CultureInfo.InvariantCulture);
            minutes = int.Parse(spec.Substring(index + 2, 2), CultureInfo.InvariantCulture);
            if (minutes > 59)
            {
                throw new FormatException(string.Format("Invalid schedule \"{0}\": minutes over 59", spec));
            }
            return new TimeSpan(hours, minutes, 0);
        }

        /// <summary>
        /// The first run after now, in local machine time.
        /// </summary>
        public DateTime First(TimeZoneInfo timeZone)
        {
            return Next(DateTime.Now, timeZone);
        }

        /// <summary>
        /// The first run strictly after <paramref name="last"/> (local machine time, as is the result),
        /// so repeated calls always advance.
        /// </summary>
        public DateTime Next(DateTime last, TimeZoneInfo timeZone)
        {
            if (_skip)
            {
                return DateTime.MaxValue;
            }

            DateTime lastUtc = last.ToUniversalTime();
            // Runs of the day before can reach into the day of last, so the search starts there.
            DateTime day = TimeZoneInfo.ConvertTimeFromUtc(lastUtc, timeZone).Date.AddDays(-1);
            DateTime? best = null;
            for (int d = 0; d < 4 && (best == null || d < 3); d++, day = day.AddDays(1))
            {
                for (TimeSpan t = _start; t < _start + OneDay; t += _interval)
                {
                    DateTime utc = ToUtc(day + t, timeZone);
                    if (utc > lastUtc && (best == null || utc < best.Value))
                    {
                        best = utc;
                    }
                }
            }
            return best.Value.ToLocalTime();
        }

        private static DateTime ToUtc(DateTime wallClock, TimeZoneInfo timeZone)
        {
            TimeSpan offset;
            if (timeZone.IsInvalidTime(wallClock))
            {
                // Skipped hour: the offset in force before the clocks went forward is the smaller one.
                TimeSpan before = timeZone.GetUtcOffset(wallClock.AddHours(-12));
                TimeSpan after = timeZone.GetUtcOffset(wallClock.AddHours(12));
                offset = before < after ? before : after;
            }
            else if (timeZone.IsAmbiguousTime(wallClock))
            {
                // Repeated hour: the first occurrence has the larger offset.
                offset = TimeSpan.MinValue;
                foreach (TimeSpan o in timeZone.GetAmbiguousTimeOffsets(wallClock))
                {
                    if (o > offset)
                        offset = o;
                }
            }
            else
            {
                offset = timeZone.GetUtcOffset(wallClock);
            }
            return DateTime.SpecifyKind(wallClock - offset, DateTimeKind.Utc);
        }

        /// <summary>
        /// The text the schedule was parsed from.
        /// </summary>
        public override string ToString()
        {
            return _text;
        }
    }
}

/*
 * Formats a duration with the largest unit that reaches 1: 1.5 days gives "1.5 day(s)", 2h5m3s
 * gives "2h05m03s", 90 seconds gives "1m30s" and 2.5 seconds gives "2.5s".
 */
using System;

namespace Prinerio.Storefront.Connector.Extensions
{
    public static class TimeSpanExtensions
    {
        public static string ToFriendlyString(this TimeSpan timeSpan)
        {
            if (timeSpan.TotalDays >= 1)
            {
                return string.Format("{0:f1} day(s)", timeSpan.TotalDays);
            }

            if (timeSpan.TotalHours >= 1)
            {
                return string.Format("{0:0}h{1:00}m{2:00}s", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            }

            if (timeSpan.TotalMinutes >= 1)
            {
                return string.Format("{0:0}m{1:00}s", timeSpan.Minutes, timeSpan.Seconds);
            }

            if (timeSpan.TotalSeconds >= 1)
            {
                return string.Format("{0:0.###}s", timeSpan.TotalSeconds);
            }

            if (timeSpan.TotalMilliseconds >= 1)
            {
                return string.Format("{0:0.###}ms", timeSpan.TotalMilliseconds);
            }

            // Below one millisecond, including zero and negative spans, the raw millisecond total
            // is printed, so 0.5 ms gives "0.5ms".
            return string.Format("{0}ms", timeSpan.TotalMilliseconds);
        }
    }
}

using System;
using System.Collections.Generic;

namespace DalneTec.Common
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// The span as its non-zero days, hours, minutes and seconds, e.g. "1 h 30 min" or "0.5 s".
        /// </summary>
        public static string AsFriendlyString(this TimeSpan timeSpan)
        {
            var parts = new List<string>();
            if (timeSpan.Days > 0) parts.Add($"{timeSpan.Days} d");
            if (timeSpan.Hours > 0) parts.Add($"{timeSpan.Hours} h");
            if (timeSpan.Minutes > 0) parts.Add($"{timeSpan.Minutes} min");
            double seconds = timeSpan.Seconds + timeSpan.Milliseconds / 1000.0;
            if (seconds > 0 || parts.Count == 0) parts.Add($"{seconds:0.###} s");
            return string.Join(" ", parts);
        }
    }
}

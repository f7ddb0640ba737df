/*
 * Holds a month, day, hour and minute offset that round-trips through a colon-separated text form
 * and converts to a TimeSpan measured back from the current local time.
 */
using System;

namespace DalneTec.Common
{
    public class DateInterval
    {
        public DateInterval(int month, int days, int hours, int minutes)
        {
            Month = month;
            Days = days;
            Hours = hours;
            Minutes = minutes;
        }
        public int Month { get; set; }
        public int Days { get; set; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
        public override string ToString() => Month.ToString() + ":" + Days.ToString() + ":" + Hours.ToString() + ":" + Minutes.ToString();
        public static DateInterval FromString(string dateInterval)
        {
            if (string.IsNullOrEmpty(dateInterval))
            {
                return new DateInterval(0, 0, 0, 0);
            }
            string[] ddelta = dateInterval.Split(':');
            // Expects four integer fields in the order ToString writes them.
            return new DateInterval(Convert.ToInt32(ddelta[0]), Convert.ToInt32(ddelta[1]), Convert.ToInt32(ddelta[2]), Convert.ToInt32(ddelta[3]));
        }

        public TimeSpan AsTimeSpan()
        {
            DateTime now = DateTime.Now;
            // Months become days by stepping back from now, so their length depends on today: one
            // month taken on 15 March of a non-leap year is 28 days.
            TimeSpan ts = now.Subtract(now.AddMonths(-Month));

            return new TimeSpan((int)ts.TotalDays + Days, Hours, Minutes, 0);
        }
    }
}

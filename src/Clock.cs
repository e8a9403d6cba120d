/*
 * Reads game time through S1API, falling back to noon on day 0 if it can't, and turns absolute
 * minute counts into readable text.
 */
using System;
using S1API.GameTime;

namespace CartelRising
{
    /// <summary>Game time. Work is clocked off in day-minutes (day * 1440 + minute-of-day) so nothing resolves early or late.</summary>
    internal static class Clock
    {
        public static int Minute
        {
            get { try { return TimeManager.GetMinutesFrom24HourTime(TimeManager.CurrentTime); } catch { return 12 * 60; } }
        }

        public static int Day
        {
            get { try { return TimeManager.ElapsedDays; } catch { return 0; } }
        }

        /// <summary>
        /// Day 2 at 13:30 gives 2 * 1440 + 810 = 3690.
        /// </summary>
        public static int Now => Day * 1440 + Minute;

        public static string TimeText(int minuteOfDay)
        {
            // Wraps any value, negatives included, into 0-1439; -30 becomes 1410, which shows as
            // 11:30 PM.
            minuteOfDay = ((minuteOfDay % 1440) + 1440) % 1440;
            var h24 = minuteOfDay / 60;
            var m = minuteOfDay % 60;
            // Hour 0 and hour 12 both show as 12: minute 0 is 12:00 AM and minute 750 is 12:30 PM.
            var h = h24 % 12 == 0 ? 12 : h24 % 12;
            return $"{h}:{m:00} {(h24 < 12 ? "AM" : "PM")}";
        }

        public static string When(int absolute)
        {
            var day = absolute / 1440;
            var minute = absolute % 1440;
            var d = day - Day;
            var t = TimeText(minute);
            // A day one ahead reads "tomorrow". Later days show the zero-based day plus one, and
            // the current day or any past day reads "today".
            if (d > 0) return d == 1 ? "tomorrow " + t : $"day {day + 1}, {t}";
            return "today " + t;
        }

        /// <summary>How a span of game-time minutes reads.</summary>
        public static string Span(int minutes)
        {
            if (minutes <= 0) return "now";
            if (minutes >= 60)
            {
                // Rounds to the nearest hour, so 89 min gives 1 h and 90 gives 2 h. From 48 h it
                // rounds to days: 59 h gives 2 days and 60 h gives 3.
                var hrs = (minutes + 30) / 60;
                if (hrs >= 48) return $"{(hrs + 12) / 24} days";
                return $"{hrs} h";
            }
            return $"{minutes} min";
        }
    }
}

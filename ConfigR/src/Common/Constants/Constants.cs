using System;
using System.Collections.Generic;
using System.Linq;
using ConfigR.Model;

namespace ConfigR.Common.Constants
{
    /// <summary>
    /// App-wide constant values: the countries whose users sign in with social accounts only, and
    /// the factory timer schedules written back when a schedule is reset.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// English country names (CountryListItem.Name) whose users get the social-only sign-in
        /// policy. Moving between a listed and an unlisted country needs a new sign-in.
        /// </summary>
        public static readonly List<string> COUNTRIES_WITH_SOCIAL_ONLY_LOGIN = new List<string>
        {
            "United States"
        };

        /// <summary>
        /// Home all day: heating 06:00 - 22:00 every day.
        /// </summary>
        public static readonly byte[] DefaultHomeAllDay = DefaultSchedule(EHeatingModeParamTimerMode.HomeAllDay,
            day => new[] { NewPeriod(6, 0, 22, 0) });

        /// <summary>
        /// Out all day: heating 06:00 - 08:00 and 17:00 - 22:00 every day.
        /// </summary>
        public static readonly byte[] DefaultOutAllDay = DefaultSchedule(EHeatingModeParamTimerMode.OutAllDay,
            day => new[] { NewPeriod(6, 0, 8, 0), NewPeriod(17, 0, 22, 0) });

        /// <summary>
        /// User timer: out all day on weekdays, home all day at the weekend.
        /// </summary>
        public static readonly byte[] DefaultUserTimer = DefaultSchedule(EHeatingModeParamTimerMode.UserTimer,
            day => day == EDayOfWeek.Saturday || day == EDayOfWeek.Sunday
                ? new[] { NewPeriod(6, 0, 22, 0) }
                : new[] { NewPeriod(6, 0, 8, 0), NewPeriod(17, 0, 22, 0) });

        private const short DefaultTemperature = 21;

        /// <summary>
        /// Packs seven days (Monday first) in the appliance's timer layout, as TimerModeDetails
        /// reads it back.
        /// </summary>
        private static byte[] DefaultSchedule(EHeatingModeParamTimerMode timerMode, Func<EDayOfWeek, Period[]> periodsForDay)
        {
            var details = new TimerModeDetails(timerMode);
            foreach (var day in details.DayData)
            {
                day.Periods = periodsForDay(day.Day).ToList();
            }

            return details.GetBytesFromObject();
        }

        private static Period NewPeriod(int startHour, int startMinute, int endHour, int endMinute)
        {
            return new Period
            {
                StartTime = new TimeSpan(startHour, startMinute, 0),
                EndTime = new TimeSpan(endHour, endMinute, 0),
                Temperature = DefaultTemperature
            };
        }
    }
}

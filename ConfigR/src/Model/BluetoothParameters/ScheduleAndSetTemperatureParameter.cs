/*
 * Holds three timer schedules: out all day, home all day and the user timer. Each is a
 * TimerModeDetails instance created in the constructor and fed bytes in place. Reading splits the
 * input into chunks of ParameterSize times seven bytes. Each chunk is routed by its second byte,
 * which is compared with the timer mode enum values. Writing always concatenates the three
 * schedules in the order out, home, user, whatever order they were read in.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    /// <summary>
    /// Represents the General User Timer characteristic.
    /// </summary>
    public class ScheduleAndSetTemperatureParameter : BluetoothParameter
    {
        private TimerModeDetails _homeAllDayTimer;
        private TimerModeDetails _outAllDayTimer;
        private TimerModeDetails _userTimer;

        public ScheduleAndSetTemperatureParameter() : base("00001002-0000-1000-8000-00805F9B34FB", "1002", "00000000-0000-1000-8000-00805F9B34FB", 31, true, true, true, false)
        {
            // Each schedule object starts already tagged with its mode, so the properties are
            // never null after construction.
            OutAllDayTimer = new TimerModeDetails(EHeatingModeParamTimerMode.OutAllDay);
            HomeAllDayTimer = new TimerModeDetails(EHeatingModeParamTimerMode.HomeAllDay);
            UserTimer = new TimerModeDetails(EHeatingModeParamTimerMode.UserTimer);
        }

        /// <summary>
        /// Out All Day Timer that represents four time periods in a day.
        /// </summary>
        public TimerModeDetails OutAllDayTimer
        {
            get
            {
                return _outAllDayTimer;
            }
            set
            {
                SetProperty(ref _outAllDayTimer, value);
            }
        }

        /// <summary>
        /// Home All Day Timer that represents four time periods in a day.
        /// </summary>
        public TimerModeDetails HomeAllDayTimer
        {
            get
            {
                return _homeAllDayTimer;
            }
            set
            {
                SetProperty(ref _homeAllDayTimer, value);
            }
        }

        /// <summary>
        /// User Timer that represents one time period in a day.
        /// </summary>
        public TimerModeDetails UserTimer
        {
            get
            {
                return _userTimer;
            }
            set
            {
                SetProperty(ref _userTimer, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Length is read without a null check, so data must not be null; an empty array leaves
            // every schedule unchanged.
            if (data.Length > 0)
            {
                var batchedData = new List<byte[]>();
                // Chunks are cut every ParameterSize times seven bytes, and a shorter remainder at
                // the end becomes its own shorter chunk.
                for (int i = 0; i < data.Length; i += ParameterSize * 7)
                {
                    batchedData.Add(data.Skip(i).Take(ParameterSize * 7).ToArray());
                }

                foreach (var details in batchedData)
                {
                    // Byte 1 of each chunk selects the schedule; a chunk whose byte matches no
                    // mode is ignored. A later chunk with the same mode is applied again to the
                    // same object.
                    switch (details[1])
                    {
                        case (byte)EHeatingModeParamTimerMode.OutAllDay:
                            // The existing instance receives the bytes; the property itself is not
                            // replaced here.
                            OutAllDayTimer.SetObjectFromBytes(details);
                            break;
                        case (byte)EHeatingModeParamTimerMode.HomeAllDay:
                            HomeAllDayTimer.SetObjectFromBytes(details);
                            break;
                        case (byte)EHeatingModeParamTimerMode.UserTimer:
                            UserTimer.SetObjectFromBytes(details);
                            break;
                    }
                }
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] outAllDayBytes = OutAllDayTimer.GetBytesFromObject();
            byte[] homeAllDayBytes = HomeAllDayTimer.GetBytesFromObject();
            byte[] userTimerBytes = UserTimer.GetBytesFromObject();

            // The fixed order is out all day, home all day, then user timer.
            return outAllDayBytes.Concat(homeAllDayBytes).Concat(userTimerBytes).ToArray();
        }
    }

    /// <summary>
    /// Pairs a Period with a today/tomorrow/other marker and a day of the week.
    /// </summary>
    public class PeriodInfo
    {
        public Period Period { get; set; }

        public ETodayTomorrowOther TodayTomorrowOther { get; set; }
        public EDayOfWeek DayOfWeek { get; set; }
    }
}

/*
 * One day of a heating timer schedule, holding up to four periods and converting them to and from
 * a fixed-layout byte array. SetObjectFromBytes replaces Periods with the non-empty slots it
 * reads. GetBytesFromObject writes the periods back in the same slot layout and pads unused slots
 * with entries that read back as empty. Both methods sort by start time and reassign Periods,
 * which raises change notification.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Utils;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConfigR.Model
{
    public class DayData : BindableBase
    {
        public DayData(EHeatingModeParamTimerMode timerMode, EDayOfWeek day)
        {
            TimerMode = timerMode;
            Day = day;
            Periods = new List<Period>();
        }

        public EHeatingModeParamTimerMode TimerMode { get; }
        public EDayOfWeek Day { get; }

        private List<Period> _periods;
        public List<Period> Periods
        {
            get => _periods; set => SetProperty(ref _periods, value, nameof(Periods));
        }

        /// <summary>
        /// Expects at least 26 bytes. Bytes 0 to 2 are not read. Four 6-byte slots start at offsets
        /// 3, 9, 15 and 21; each holds a 2-byte start time, a 2-byte end time and a temperature
        /// byte, and the sixth byte is skipped.
        /// </summary>
        public void SetObjectFromBytes(byte[] data)
        {
            Periods = new List<Period>();

            var startTime = ByteArrayHelper.ReadTimeSpan(new byte[] { data[3], data[4] });
            var endTime = ByteArrayHelper.ReadTimeSpan(new byte[] { data[5], data[6] });
            var temperature = data[7];

            // A slot is dropped when it is all zero or when its start equals its end. So a
            // 06:00–06:00 slot at 21 counts as empty, as do the filler slots GetBytesFromObject
            // writes.
            if ((startTime != TimeSpan.Zero ||
                endTime != TimeSpan.Zero ||
                temperature != 0) &&
                startTime != endTime)
            {
                Periods.Add(new Period() { StartTime = startTime, EndTime = endTime, Temperature = temperature });
            }

            startTime = ByteArrayHelper.ReadTimeSpan(new byte[] { data[9], data[10] });
            endTime = ByteArrayHelper.ReadTimeSpan(new byte[] { data[11], data[12] });
            temperature = data[13];

            if ((startTime != TimeSpan.Zero ||
                endTime != TimeSpan.Zero ||
                temperature != 0) &&
                startTime != endTime)
            {
                Periods.Add(new Period() { StartTime = startTime, EndTime = endTime, Temperature = temperature });
            }
            startTime = ByteArrayHelper.ReadTimeSpan(new byte[] { data[15], data[16] });
            endTime = ByteArrayHelper.ReadTimeSpan(new byte[] { data[17], data[18] });
            temperature = data[19];
            if ((startTime != TimeSpan.Zero ||
                endTime != TimeSpan.Zero ||
                temperature != 0) &&
                startTime != endTime)
            {
                Periods.Add(new Period() { StartTime = startTime, EndTime = endTime, Temperature = temperature });
            }

            startTime = ByteArrayHelper.ReadTimeSpan(new byte[] { data[21], data[22] });
            endTime = ByteArrayHelper.ReadTimeSpan(new byte[] { data[23], data[24] });
            temperature = data[25];

            if ((startTime != TimeSpan.Zero ||
                endTime != TimeSpan.Zero ||
                temperature != 0) &&
                startTime != endTime)
            {
                Periods.Add(new Period() { StartTime = startTime, EndTime = endTime, Temperature = temperature });
            }

            // Sorting by start time makes the order of the slots in the data irrelevant.
            Periods = Periods.OrderBy(x => x.StartTime).ToList();
        }

        public byte[] GetBytesFromObject()
        {
            byte[] zeroByte = new byte[1] { 0x00 };
            byte[] fillerTemperature = new byte[1] { 21 };

            byte[] dayOff = new byte[6] { 0, 0, 0, 0, 21, 0 };

            // The header is a zero byte, then the timer mode, then the day.
            byte[] paramType = ByteArrayHelper.GetBytes((byte)TimerMode);
            byte[] weekday = ByteArrayHelper.GetBytes((byte)Day);

            var bytes = zeroByte.Concat(paramType).Concat(weekday);

            Periods = Periods.OrderBy(x => x.StartTime).ToList();

            // Exactly four slots are always written. Any period past the fourth, after sorting, is
            // not written.
            for (int i = 0; i < 4; i++)
            {
                if (i < Periods.Count)
                {
                    bytes = bytes.Concat(ByteArrayHelper.GetBytes(Periods[i].StartTime))
                        .Concat(ByteArrayHelper.GetBytes(Periods[i].EndTime))
                        .Concat(ByteArrayHelper.GetBytesConfigR(Periods[i].Temperature))
                        .Concat(zeroByte);
                }
                else
                {
                    // With no periods, each slot is dayOff: zero start and end with temperature
                    // 21. SetObjectFromBytes drops it because start equals end.
                    if (Periods.Count == 0)
                    {
                        bytes = bytes.Concat(dayOff);
                    }
                    else
                    {
                        // Otherwise each unused slot repeats the last period's end time as both
                        // start and end, with temperature 21. Example: periods 06:00–09:00 and
                        // 17:00–22:00 give slots three and four as 22:00–22:00 at 21, which read
                        // back as empty.
                        bytes = bytes.Concat(ByteArrayHelper.GetBytes(Periods[Periods.Count - 1].EndTime))
                        .Concat(ByteArrayHelper.GetBytes(Periods[Periods.Count - 1].EndTime))
                        .Concat(fillerTemperature)
                        .Concat(zeroByte);
                    }
                }
            }

            // Four trailing zero bytes close the buffer.
            bytes = bytes.Concat(zeroByte).Concat(zeroByte).Concat(zeroByte).Concat(zeroByte);

            return bytes.ToArray();
        }
    }
}

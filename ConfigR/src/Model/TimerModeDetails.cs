/*
 * Holds a weekly heating schedule as seven DayData entries, Monday first, and exposes the period
 * active now and the next one to come. SetObjectFromBytes cuts a payload into 31-byte day chunks
 * and hands one to each day. GetBytesFromObject joins the days back in the same order. Both time
 * lookups use the local clock, and NextPeriod builds on CurrentPeriod.
 */
using ConfigR.Common.Constants;
using ConfigR.Model.BluetoothParameters;
using MobileControls.Common.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConfigR.Model
{
    public class TimerModeDetails : ValidatableBase
    {
        /// <summary>
        /// Number of bytes in each day chunk of the payload.
        /// </summary>
        private int parameterSize = 31;
		private List<DayData> _dayData;
        private EHeatingModeParamTimerMode _timerMode;

        public TimerModeDetails(EHeatingModeParamTimerMode timerMode)
        {
            TimerMode = timerMode;

            // The weekday arithmetic below relies on this index order: 0 is Monday and 6 is
            // Sunday.
            DayData = new List<DayData>()
            {
                new DayData(timerMode, EDayOfWeek.Monday),
                new DayData(timerMode, EDayOfWeek.Tuesday), 
                new DayData(timerMode, EDayOfWeek.Wednesday),
                new DayData(timerMode, EDayOfWeek.Thursday),
                new DayData(timerMode, EDayOfWeek.Friday),
                new DayData(timerMode, EDayOfWeek.Saturday),
                new DayData(timerMode, EDayOfWeek.Sunday)
            };
        }

        public EHeatingModeParamTimerMode TimerMode
        {
            get => _timerMode;
            private set => SetProperty(ref _timerMode, value);
        }

        /// <summary>
        /// Replace makes the JSON reader put in a new list rather than append to the seven days the
        /// constructor already created.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<DayData> DayData
		{
			get => _dayData;
			private set => SetProperty(ref _dayData, value);
		}

        public PeriodInfo CurrentPeriod
        {
            get
            {
                PeriodInfo periodInfo = null;
                // DayOfWeek counts from Sunday as 0, so Sunday maps to 6 and every other day
                // shifts down by one. For example, Wednesday (3) becomes 2.
                int dayOfWeekNum = (int)DateTime.Now.DayOfWeek == 0 ? 6 : (int)DateTime.Now.DayOfWeek - 1;

                var today = DayData[dayOfWeekNum];
                // A period matches when it has started and not yet ended. The first match in list
                // order wins, and null is returned if nothing matches.
                var currentPeriod = today.Periods.FirstOrDefault(x => (x.StartTime <= DateTime.Now.TimeOfDay && x.EndTime > DateTime.Now.TimeOfDay));
				if (currentPeriod != null)
                {
                    periodInfo = new PeriodInfo { DayOfWeek = (EDayOfWeek)(byte)dayOfWeekNum, TodayTomorrowOther = ETodayTomorrowOther.Today, Period = currentPeriod };
                }

                return periodInfo;
			}
        }

        public PeriodInfo NextPeriod
        {
            get
            {
                PeriodInfo nextPeriodInfo = null;
                int dayOfWeekNum = (int)DateTime.Now.DayOfWeek == 0 ? 6 : (int)DateTime.Now.DayOfWeek - 1;

                var startTime = DateTime.Now.TimeOfDay;
                // If a period is running, the search starts at its end time; otherwise it starts
                // at the current time.
                if (CurrentPeriod?.Period != null)
                {
                    startTime = CurrentPeriod.Period.EndTime;
                }

                var today = DayData[dayOfWeekNum];
                // Takes the first period in list order that starts at or after that point, so it
                // relies on the periods being stored in start-time order.
                var nextPeriod = today.Periods.FirstOrDefault(x => (x.StartTime >= startTime));
                if (nextPeriod != null)
                {
					nextPeriodInfo = new PeriodInfo { DayOfWeek = (EDayOfWeek)(byte)dayOfWeekNum, TodayTomorrowOther = ETodayTomorrowOther.Today, Period = nextPeriod };
                    return nextPeriodInfo;
                }
                else
                {//find first period on the following days
					// Walks forward from tomorrow for at most seven days, wrapping from Sunday to
					// Monday, so today comes round again as the last day checked. For example, on
					// Saturday with nothing left, Sunday is checked first and labelled Tomorrow,
					// then Monday onward are labelled Other.
					dayOfWeekNum = dayOfWeekNum == 6 ? 0 : dayOfWeekNum + 1;
					for (int i = 0; i < 7; i++)
                    {
						var day = DayData[dayOfWeekNum];
						var firstPeriod = day.Periods.FirstOrDefault();
						if (firstPeriod != null)
						{
							nextPeriodInfo = new PeriodInfo { DayOfWeek = (EDayOfWeek)(byte)dayOfWeekNum, Period = firstPeriod, TodayTomorrowOther = i == 0 ? ETodayTomorrowOther.Tomorrow : ETodayTomorrowOther.Other};
							break;
						}
						else
						{
							dayOfWeekNum = dayOfWeekNum + 1 > 6 ? 0 : dayOfWeekNum + 1;
						}
                    }
                }

                return nextPeriodInfo;
			}
        }

		public void SetObjectFromBytes(byte[] data)
        {
            // An empty payload leaves the schedule unchanged.
            if(data.Length == 0)
                return;

            // The timer mode is read from the second byte of the first day chunk.
            TimerMode = (EHeatingModeParamTimerMode)data[1];

            List<byte[]> dayBytes = new List<byte[]>();
            // For example, 217 bytes give seven 31-byte chunks. The last chunk is shorter when the
            // length is not a multiple of 31, and fewer than seven chunks makes the day loop below
            // index past the list.
            for(int i = 0; i < data.Length; i+=parameterSize)
            {
                dayBytes.Add(data.Skip(i).Take(parameterSize).ToArray());
            }

            for(int i = 0; i < 7; i++)
            {
                DayData[i].SetObjectFromBytes(dayBytes[i]);
            }
        }

        public byte[] GetBytesFromObject()
        {
            // Days are emitted Monday to Sunday, matching the chunk order that SetObjectFromBytes
            // reads.
            IEnumerable<byte> data = new List<byte>();

            foreach(var day in DayData)
            {
                data = data.Concat(day.GetBytesFromObject().ToList());
            }

            return data.ToArray();
        }
    }
}

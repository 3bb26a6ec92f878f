/*
 * Converts between the device's charge-time bytes and a list of charge periods, each a start and
 * end TimeSpan. Reading walks four 4-byte slots and decodes each two-byte half with
 * ByteArrayHelper.ReadTimeSpan. It keeps a slot only when its start and end differ and are not
 * both zero. Writing always emits four slots. Slots past the end of Periods are padded with halves
 * that are identical, so reading the output back skips them and returns the same periods.
 */
using ConfigR.Common;
using MobileControls.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    /// <summary>
    /// Represents the General Read Charge Time characteristic
    /// </summary>
    public class ChargeTimesParameter : BluetoothParameter
    {
        /// <summary>
        /// Backing field for Periods; reading bytes replaces the whole list instead of clearing it.
        /// </summary>
        private List<Period> _periods;
        public ChargeTimesParameter() : base("0000101C-0000-1000-8000-00805F9B34FB", "0101C", "00000000-0002-1000-8000-00805F9B34FB", 16, true, true, true, false)
        {
            Periods = new List<Period>();
        }

        /// <summary>
        /// The list of Periods of charge
        /// </summary>
        public List<Period> Periods
        {
            get { return _periods; }
            set { SetProperty(ref _periods, value); }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // A fresh list on every call means periods from an earlier read never add up, and
            // SetProperty sees a new reference.
            Periods = new List<Period>();
            if (data != null)
            {
                int count = 0;
                // Exactly four slots are read at offsets 0, 4, 8 and 12, so data must hold at
                // least 16 bytes; null data leaves Periods empty.
                for (int i = 0; i < 4; i++)
                {
                    // For the second slot (count 4), bytes 4 and 5 become the start time and bytes
                    // 6 and 7 become the end time.
                    AddPeriod(data[0 + count], data[1 + count], data[2 + count], data[3 + count]);
                    count += 4;
                }
            }
        }

        public override byte[] GetBytesFromObject()
        {
            // Padding used only when there are no periods at all.
            byte[] emptyPeriod = new byte[4];

            IEnumerable<byte> allBytes = new byte[0].ToList();
            for (int i = 0; i < 4; ++i)
            {
                // Real periods fill the first slots in list order; any beyond the fourth are not
                // written.
                if (i < Periods.Count)
                {
                    allBytes = allBytes.Concat(ByteArrayHelper.GetBytes(Periods[i].StartTime)).Concat(ByteArrayHelper.GetBytes(Periods[i].EndTime));
                }
                else
                {
                    if (Periods.Count == 0)
                    {
                        allBytes = allBytes.Concat(emptyPeriod);
                    }
                    else
                    {
                        // With periods present, each padding slot repeats the last period's
                        // EndTime in both halves. Start equals end, so AddPeriod drops it on read.
                        allBytes = allBytes.Concat(ByteArrayHelper.GetBytes(Periods[Periods.Count - 1].EndTime)).Concat(ByteArrayHelper.GetBytes(Periods[Periods.Count-1].EndTime));
                    }
                }
            }
            return allBytes.ToArray();
        }

        /// <summary>
        /// Adds a period to <see cref="Periods"/>
        /// </summary>
        /// <param name="startTimeBegin">first start time byte</param>
        /// <param name="startTimeEnd">second start time byte</param>
        /// <param name="endTimeBegin">first end time byte</param>
        /// <param name="endTimeEnd">second end time byte</param>
        private void AddPeriod(byte startTimeBegin, byte startTimeEnd, byte endTimeBegin, byte endTimeEnd)
        {
            TimeSpan start = ByteArrayHelper.ReadTimeSpan(new byte[] { startTimeBegin, startTimeEnd });
            TimeSpan end = ByteArrayHelper.ReadTimeSpan(new byte[] { endTimeBegin, endTimeEnd });
            // A slot is skipped when both times are zero or when start equals end, for example a
            // padding slot written by GetBytesFromObject.
            if (!(start == TimeSpan.Zero && end == TimeSpan.Zero) && start != end)
            {
                Periods.Add(new Period { StartTime = start, EndTime = end });
            }
        }
    }
}

/*
 * Maps the eight-byte clock parameter that includes seconds. Reads decode into ApplianceTime
 * through ReadRtcDate; writes ignore ApplianceTime and send the phone's current local time,
 * seconds included.
 */
using MobileControls.Common.Base;
using MobileControls.Common.Utils;
using System;

namespace ConfigR.Model.BluetoothParameters
{
    public class SetRtcWithSecondsParameter : BluetoothParameter
    {
        public SetRtcWithSecondsParameter() : base(
               "00000106-0000-1000-8000-00805F9B34FB",
               "0106",
               "00000000-0000-1000-8000-00805F9B34FB",
               8,
               false, true, false, false)
        {
        }

        private DateTime _applianceTime;

        public DateTime ApplianceTime
        {
            get { return _applianceTime; }
            set { SetProperty(ref _applianceTime, value); }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Any payload that is null or not exactly ParameterSize bytes long is skipped, so
            // ApplianceTime keeps its last value.
            if (data != null && data.Length == ParameterSize)
            {
                ApplianceTime = data.ReadRtcDate();
            }
        }

        public override byte[] GetBytesFromObject()
        {
            // Sends the current time, not ApplianceTime, so reading the clock back and writing it
            // again does not copy the old value.
            byte[] returnData = ByteArrayHelper.GetBytesForRtc(System.DateTime.Now);

            return returnData;
        }


    }
}

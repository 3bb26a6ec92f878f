/*
 * Maps the seven-byte clock parameter to and from ApplianceTime. Reading decodes the device's
 * bytes with ReadRtcDate; writing ignores ApplianceTime and encodes the phone's current local time
 * without seconds.
 */
using MobileControls.Common.Base;
using MobileControls.Common.Utils;
using System;

namespace ConfigR.Model.BluetoothParameters
{
    public class SetRtcParameter : BluetoothParameter
    {
        public SetRtcParameter() : base(
               "00000006-0000-1000-8000-00805F9B34FB",
               "0006",
               "00000000-0000-1000-8000-00805F9B34FB",
               7,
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
            // Null or wrongly sized payloads are dropped, leaving ApplianceTime at its previous
            // value.
            if (data != null && data.Length == ParameterSize)
            {
                ApplianceTime = data.ReadRtcDate();
            }
        }

        public override byte[] GetBytesFromObject()
        {
            // Uses the time at the moment of the call, so the device clock is set from the phone
            // rather than from the property.
            byte[] returnData = ByteArrayHelper.GetBytesForRtcNoSeconds(System.DateTime.Now);

            return returnData;
        }


    }
}

/*
 * Reads only an active flag from the device, but writes a nine-part payload. The payload is the
 * flag followed by eight byte fields that this class initializes to zero and never assigns
 * elsewhere. The written order is the three low/high offset pairs, each low byte first, then
 * times, then param9.
 */
using MobileControls.Common.Utils;
using MobileControls.Extensions;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    public class OpenWindowDetectionParameter : BluetoothParameter
    {
        private bool _isActive;
        /// <summary>
        /// The private fields from here through times keep their initial zero; no member of this
        /// class sets them.
        /// </summary>
        private byte offsetHigh = 0;
        private byte offsetHigh1 = 0;
        private byte offsetHigh2 = 0;
        private byte offsetLow = 0;
        private byte offsetLow1 = 0;
        private byte offsetLow2 = 0;
        private byte param9 = 0;
        private byte times = 0;
        public OpenWindowDetectionParameter() : base("00001007-0000-1000-8000-00805F9B34FB", "1007", "00000000-0000-1000-8000-00805F9B34FB", 9, true, true, true, false)
        {

        }
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                SetProperty(ref _isActive, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Only input of exactly ParameterSize bytes is read, and only its first byte.
            if (data != null && data.Length == ParameterSize)
            {
                IsActive = ByteArrayHelper.ReadBool(data[0]);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            var isActiveBytes = ByteArrayHelper.GetBytes(IsActive);
            var offsetTh1L = ByteArrayHelper.GetBytes(offsetLow);
            var offsetTh1H = ByteArrayHelper.GetBytes(offsetHigh);
            var offsetTh2L = ByteArrayHelper.GetBytes(offsetLow1);
            var offsetTh2H = ByteArrayHelper.GetBytes(offsetHigh1);
            var offsetTh3L = ByteArrayHelper.GetBytes(offsetLow2);
            var offsetTh3H = ByteArrayHelper.GetBytes(offsetHigh2);
            var timesBytes = ByteArrayHelper.GetBytes(times);
            var param9B = ByteArrayHelper.GetBytes(param9);
            // The order of the pieces forms the wire layout; times comes before param9.
            var final = isActiveBytes.Concat(offsetTh1L).Concat(offsetTh1H).Concat(offsetTh2L).Concat(offsetTh2H).Concat(offsetTh3L).Concat(offsetTh3H).Concat(timesBytes).Concat(param9B).ToArray();
            return final;
        }
    }
}

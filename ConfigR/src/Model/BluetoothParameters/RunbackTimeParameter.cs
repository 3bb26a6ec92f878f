/*
 * Maps a runback time in minutes. It is read from two little-endian bytes and written through
 * GetBytesConfigR, followed by a zero short.
 */
using MobileControls.Common.Utils;
using MobileControls.Extensions;
using System;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    public class RunbackTimeParameter : BluetoothParameter
    {
        private short _mins;
        public RunbackTimeParameter() : base("00001027-0000-1000-8000-00805F9B34FB", "1027", "00000000-0000-1000-8000-00805F9B34FB", 2, true, true, true, false)
        {

        }

        public short Mins
        {
            get
            {
                return _mins;
            }
            set
            {
                SetProperty(ref _mins, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Input of any other length, or null input, keeps the current Mins.
            if (data != null && data.Length == ParameterSize)
            {
                var byte0 = data[0];
                var byte1 = data[1];
                // Bytes 0x2C, 0x01 give 300. A high byte of 0x80 or more gives a value above
                // 32767, which Convert.ToInt16 rejects with OverflowException.
                Mins = Convert.ToInt16(byte1 << 8 | byte0);
            }
        }
        public override byte[] GetBytesFromObject()
        {
            byte[] mins = ByteArrayHelper.GetBytesConfigR(Mins);
            // A zero short is appended after the minutes.
            byte[] endBytes = ByteArrayHelper.GetBytesConfigR(Convert.ToInt16(0));
            var final = (mins.Concat(endBytes)).ToArray();
            return final;
        }
    }
}

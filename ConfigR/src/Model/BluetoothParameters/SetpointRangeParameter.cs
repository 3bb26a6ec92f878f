/*
 * Holds a setpoint range as Min and Max in a four-byte record whose values sit at offsets 0 and 2.
 */
using MobileControls.Common.Base;
using MobileControls.Common.Utils;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    public class SetpointRangeParameter : BluetoothParameter
    {
        public SetpointRangeParameter() : base(
               "00001006-0000-1000-8000-00805F9B34FB",
               "1006",
               "00000000-0000-1000-8000-00805F9B34FB",
               4,
               true, true, true, false)
        {
        }

        private short _max;

        public short Max
        {
            get { return _max; }
            set { SetProperty(ref _max, value); }
        }

        private short _min;

        public short Min
        {
            get { return _min; }
            set { SetProperty(ref _min, value); }
        }


        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null && data.Length == ParameterSize)
            {
                // Only the bytes at offsets 0 and 2 are read, so each limit decodes as 0 to 255;
                // bytes 1 and 3 are ignored.
                Min = (short)data[0];
                Max = (short)data[2];
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var b1 = ByteArrayHelper.GetBytesConfigR(Min);
            var b2 = ByteArrayHelper.GetBytesConfigR(Max);
            var b3 = ByteArrayHelper.GetBytesConfigR((short)0);
            // Writes Min, a zero filler, Max and another zero filler, matching the offsets read
            // back in SetObjectFromBytes.
            var b = b1.Concat(b3).Concat(b2).Concat(b3).ToArray();
            return b;
        }


    }
}

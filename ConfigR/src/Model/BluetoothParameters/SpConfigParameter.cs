/*
 * Stores an offset in tenths inside one byte, treating raw values above 20 as negative numbers in
 * two's complement.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Base;
using MobileControls.Common.Utils;

namespace ConfigR.Model.BluetoothParameters
{
    public class SpConfigParameter : BluetoothParameter
    {
        public SpConfigParameter() : base(
               "00001019-0000-1000-8000-00805F9B34FB",
               "1019",
               "00000000-0002-1000-8000-00805F9B34FB",
               1,
               true, true, true, true)
        {
        }

        private double _offset;

        public double Offset
        {
            get { return _offset; }
            set { SetProperty(ref _offset, value); }
        }


        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null && data.Length == ParameterSize)
            {
                var value = data[0];

                // Decoding rule: 0 stays 0, 1 to 20 mean +0.1 to +2.0, and 21 to 255 are read as
                // the value minus 256, so 251 gives -0.5 and 236 gives -2.0.
                if (value == 0)
                {
                    Offset = 0;
                }
                else if (value <= 20)
                {
                    Offset = (double)value / 10;
                }
                else
                {
                    Offset = (double)(value - 256) / 10;
                }
            }
        }

        public override byte[] GetBytesFromObject()
        {
            short value = 0;
            if (Offset == 0)
            {
                value = 0;
            }
            else if (Offset >= 0)
            {
                // Positive offsets are multiplied by ten and truncated toward zero by the cast to
                // short, so 1.5 becomes 15.
                value = (short)(Offset * 10);
            }
            else
            {
                value = (short)((Offset + 256) * 10);
            }

            byte[] returnData = ByteArrayHelper.GetBytesConfigR(value);
            return returnData;
        }


    }
}

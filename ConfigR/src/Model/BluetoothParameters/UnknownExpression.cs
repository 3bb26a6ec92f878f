/*
 * Parameter with no wire format: reads do nothing, and GetBytesFromObject returns null instead of
 * bytes.
 */
using MobileControls.Common.Base;

namespace ConfigR.Model.BluetoothParameters
{
    public class UnknownExpression : BluetoothParameter
    {
        public override void SetObjectFromBytes(byte[] data)
        {
        }


        public override byte[] GetBytesFromObject()
        {
            return null;
        }


    }
}

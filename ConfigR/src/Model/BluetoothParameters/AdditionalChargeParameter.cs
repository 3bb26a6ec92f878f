/*
 * Maps a single-byte charge-hours setting to and from its Bluetooth payload, using the byte
 * conversion contract of the shared parameter base class.
 */
using MobileControls.Common.Utils;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    public class AdditionalChargeParameter : BluetoothParameter
    {
        public AdditionalChargeParameter() : base("0000101E-0000-1000-8000-00805F9B34FB"
            , "0101E"
            , "00000000-0002-1000-8000-00805F9B34FB"
            , 1
            , true
            , true
            , true
            , false)
        { }

        public short Hours { get; set; }

        public override void SetObjectFromBytes(byte[] data)
        {
            // A null payload or one of the wrong length is ignored, and Hours keeps its previous
            // value.
            if (data == null || data.Length != ParameterSize)
                return;

            Hours = data[0];
        }

        public override byte[] GetBytesFromObject()
        {
            var hours = ByteArrayHelper.GetBytesConfigR(Hours).ToArray();

            return hours;
        }
    }
}

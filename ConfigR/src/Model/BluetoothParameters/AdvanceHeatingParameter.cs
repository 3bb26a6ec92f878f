/*
 * Converts the advance-heating mode between a one-byte Bluetooth payload and an enum property that
 * raises change notifications, following the read/write contract of the shared parameter base
 * class.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Utils;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    public class AdvanceHeatingParameter : BluetoothParameter
    {
        public AdvanceHeatingParameter() : base("0000100D-0000-1000-8000-00805F9B34FB"
            , "100D"
            , "00000000-0000-1000-8000-00805F9B34FB"
            , 1
            , true
            , true
            , true
            , false)
        { }

        private EAdvanceHeatingParamMode _advanceMode;
        public EAdvanceHeatingParamMode AdvanceMode
        {
            get => _advanceMode; 
            set => SetProperty(ref _advanceMode, value);
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // A null or wrongly sized payload is dropped, and AdvanceMode stays unchanged.
            if (data == null || data.Length != ParameterSize)
                return;

            // The raw byte is cast directly, so a byte with no matching enum member is still
            // stored.
            AdvanceMode = (EAdvanceHeatingParamMode)data[0];
        }

        public override byte[] GetBytesFromObject()
        {
            var advM = ByteArrayHelper.GetBytes((byte)AdvanceMode);

            var ret = advM.ToArray();

            return ret;
        }
    }
}

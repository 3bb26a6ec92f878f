/*
 * Write-only characteristic: it always sends the fixed resetValue byte and ignores anything read
 * from the device.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Utils;

namespace ConfigR.Model.BluetoothParameters
{
    /// <summary>
    /// Represents the Factory Reset characteristic.
    /// </summary>
    public class FactoryResetParameter : BluetoothParameter
    {
        /// <summary>
        /// Fixed value sent to request the reset; nothing in this class changes it.
        /// </summary>
        private byte resetValue = 100;
        public FactoryResetParameter() : base("00001030-0000-1000-8000-00805F9B34FB", "1030", "00000000-0002-1000-8000-00805F9B34FB", 1, false, true, false, false)
        {
        }

        /// <summary>
        /// Incoming data is deliberately discarded because the parameter holds no readable state.
        /// </summary>
        public override void SetObjectFromBytes(byte[] data)
        {
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] result = ByteArrayHelper.GetBytes(resetValue);

            return result;
        }
    }
}

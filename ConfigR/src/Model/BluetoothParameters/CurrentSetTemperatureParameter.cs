/*
 * Maps the device's current set temperature. Reading takes only the first byte. Writing emits the
 * temperature through GetBytesConfigR, followed by the bytes of a zero short.
 */
using MobileControls.Common.Utils;
using MobileControls.Extensions;
using System;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    /// <summary>
    /// Represents the current set temperature api response.
    /// </summary>
    public class CurrentSetTemperatureParameter : BluetoothParameter
    {
        private short _temperature;
        public CurrentSetTemperatureParameter() : base("00001023-0000-1000-8000-00805F9B34FB", "1023", "00000000-0000-1000-8000-00805F9B34FB", 2, true, true, true, true)
        {

        }
        public short Temperature
        {
            get
            {
                return _temperature;
            }
            set
            {
                SetProperty(ref _temperature, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Input of any other length than ParameterSize, or null input, leaves Temperature
            // unchanged.
            if (data != null && data.Length == ParameterSize)
            {
                // Only data[0] is used, so the value read is 0 to 255 and the second byte is
                // ignored.
                Temperature = data[0];
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] temp = ByteArrayHelper.GetBytesConfigR(Temperature);
            // The zero short is appended after the temperature bytes.
            byte[] endBytes = ByteArrayHelper.GetBytesConfigR(Convert.ToInt16(0));

            return temp.Concat(endBytes).ToArray();
        }
    }
}

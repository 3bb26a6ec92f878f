/*
 * Maps a runback setpoint temperature. Reading uses only the first byte of correctly sized input.
 * Writing emits the temperature through GetBytesConfigR, followed by the bytes of a zero short.
 */
using MobileControls.Common.Utils;
using MobileControls.Extensions;
using System;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    public class RunbackSetpointParameter : BluetoothParameter
    {
        private short _temperature;
        public RunbackSetpointParameter() : base("00001028-0000-1000-8000-00805F9B34FB", "1028", "00000000-0000-1000-8000-00805F9B34FB", 2, true, true, true, false)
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
            // Null input, or input whose length is not ParameterSize, keeps the current
            // Temperature.
            if (data != null && data.Length == ParameterSize)
            {
                // Only data[0] is used, so the value is 0 to 255.
                Temperature = data[0];
            }
        }
        public override byte[] GetBytesFromObject()
        {
            byte[] temp = ByteArrayHelper.GetBytesConfigR(Temperature);
            // A zero short is appended after the temperature.
            byte[] endBytes = ByteArrayHelper.GetBytesConfigR(Convert.ToInt16(0));
            
            var final = (temp.Concat(endBytes)).ToArray();
            return final;
        }
    }
}

/*
 * Holds a setback flag and temperature. Reading decodes byte 0 as the flag and byte 1 as the
 * temperature, but only when the input length equals ParameterSize. Writing emits the flag bytes
 * followed by the temperature through GetBytesConfigR. Unlike several other parameters, it appends
 * no trailing zero short.
 */
using ConfigR.Common;
using MobileControls.Common.Utils;
using MobileControls.Extensions;
using System.Linq;
using System.Text;

namespace ConfigR.Model.BluetoothParameters
{
    /// <summary>
    /// Represents the Setback characteristic.
    /// </summary>
    public class SetbackParameter : BluetoothParameter
    {
        private bool _isActive;
        private short _temperature;
        public SetbackParameter() : base("00001016-0000-1000-8000-00805F9B34FB", "1016", "00000000-0000-1000-8000-00805F9B34FB", 2, true, true, true, false)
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
            // Input with any other length, or null input, leaves both values unchanged.
            if (data != null && data.Length == ParameterSize)
            {
                IsActive = ByteArrayHelper.ReadBool(data[0]);
                // The temperature is the raw second byte, so it ranges from 0 to 255.
                Temperature = data[1];
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] isActive = ByteArrayHelper.GetBytes(IsActive);
            byte[] temp = ByteArrayHelper.GetBytesConfigR(Temperature);

            // The flag bytes come first, then the temperature bytes, with nothing appended.
            var final = (isActive.Concat(temp)).ToArray();
            return final;
        }
    }
}

/*
 * Reads an enabled flag from the first byte of the device's data. Writes the current OTA mode as a
 * single byte, so the value written is not IsEnabled.
 */
using ConfigR.Common.Constants;
using MobileControls.Common;
using MobileControls.Common.Utils;

namespace ConfigR.Model.BluetoothParameters
{
    public class OtaEnableParameter : BluetoothParameter
    {
        private bool _isEnabled;
        private OTAMode _mode;
        public OtaEnableParameter() : base("0000100E-0000-1000-8000-00805F9B34FB", "100E", "00000000-0001-1000-8000-00805F9B34FB", 1, true, true, false, false)
        {
            // Defaults the mode to OTAMode.UI so a write before any assignment sends that value.
            _mode = OTAMode.UI;
        }
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                SetProperty(ref _isEnabled, value);
            }
        }

        public OTAMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                SetProperty(ref _mode, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Only null is checked, so data must hold at least one byte.
            if (data != null)
            {
                IsEnabled = ByteArrayHelper.ReadBool(data[0]);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            // The byte is taken from the _mode field, not from IsEnabled.
            byte[] final = { (byte)_mode };
            return final;
        }
    }
}

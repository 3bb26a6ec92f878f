/*
 * Holds one active flag. It is read from the first byte of correctly sized input and written back
 * through ByteArrayHelper.GetBytes.
 */
using MobileControls.Common.Utils;
using MobileControls.Extensions;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    public class RfCommsParameter : BluetoothParameter
    {
        private bool _isActive;
        public RfCommsParameter() : base("0000100C-0000-1000-8000-00805F9B34FB", "100C", "00000000-0002-1000-8000-00805F9B34FB", 1, true, true, true, true)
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

        public override void SetObjectFromBytes(byte[] data)
        {
            // Input with any other length, or null input, keeps the current IsActive.
            if (data != null && data.Length == ParameterSize)
            {
                IsActive = ByteArrayHelper.ReadBool(data[0]);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] isActive = ByteArrayHelper.GetBytes(IsActive);

            // ToArray returns a fresh copy of the helper's bytes.
            var final = (isActive).ToArray();
            return final;
        }
    }
}

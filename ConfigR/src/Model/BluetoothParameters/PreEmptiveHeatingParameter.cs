/*
 * Holds one active flag. The flag is read from the first byte when the length matches
 * ParameterSize and written back through ByteArrayHelper.GetBytes.
 */
using MobileControls.Common.Utils;
using MobileControls.Extensions;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    public class PreEmptiveHeatingParameter : BluetoothParameter
    {
        private bool _isActive;
        public PreEmptiveHeatingParameter() : base("00001008-0000-1000-8000-00805F9B34FB", "1008", "00000000-0000-1000-8000-00805F9B34FB", 1, true, true, true, false)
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
            var isActive = ByteArrayHelper.GetBytes(IsActive);
            // ToArray turns the helper's result into a new array.
            var final = (isActive).ToArray();
            return final;
        }
    }
}

/*
 * Maps a one-byte test-mode flag to IsActive. Reads decode byte 0 with ReadBool and skip null or
 * wrongly sized payloads; writes encode the flag with GetBytes.
 */
using MobileControls.Common.Base;
using MobileControls.Common.Utils;
using System.Linq;
using System.Text;

namespace ConfigR.Model.BluetoothParameters
{
    public class TestModeParameter : BluetoothParameter
    {
        public TestModeParameter() : base(
               "00001020-0000-1000-8000-00805F9B34FB",
               "1020",
               "00000000-0001-1000-8000-00805F9B34FB",
               1,
               true, true, true, false)
        {

        }



        private bool _isActive;

        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value); }
        }


        public override void SetObjectFromBytes(byte[] data)
        {
            // A rejected payload leaves IsActive at its last value rather than resetting it.
            if (data != null && data.Length == ParameterSize)
            {
                IsActive = ByteArrayHelper.ReadBool(data[0]);
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var result = ByteArrayHelper.GetBytes(IsActive);
            return result.ToArray();
        }


    }
}

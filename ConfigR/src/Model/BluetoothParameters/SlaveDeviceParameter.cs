/*
 * Carries a single flag byte mapped to IsActive. Reads ignore null or wrongly sized payloads, and
 * writes encode the flag with ByteArrayHelper.GetBytes.
 */
using MobileControls.Common.Base;
using MobileControls.Common.Utils;
using System.Linq;
using System.Text;

namespace ConfigR.Model.BluetoothParameters
{
    public class SlaveDeviceParameter : BluetoothParameter
    {
        public SlaveDeviceParameter() : base(
               "0000101D-0000-1000-8000-00805F9B34FB",
               "0101D",
               "00000000-0002-1000-8000-00805F9B34FB",
               1,
               true, true, true, false)
        {
        }

        /// <summary>
        /// A plain auto-property, so unlike the SetProperty-backed properties elsewhere it goes
        /// through no base-class setter.
        /// </summary>
        public bool IsActive { get; set; }

        public override void SetObjectFromBytes(byte[] data)
        {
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

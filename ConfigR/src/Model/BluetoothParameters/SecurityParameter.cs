using ConfigR.Common.Constants;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    public class SecurityParameter :BluetoothParameter
    {
        public SecurityParameter() : base("00001033-0000-1000-8000-00805F9B34FB", "1033", "00000000-0002-1000-8000-00805F9B34FB", 33, true, true, false, false)
        {

        }

        public ESecurityStatus Status { get; set; }
        public byte[] RandomCharacters { get; set; } = new byte[32];
        public override void SetObjectFromBytes(byte[] data)
        {
            // Only the status in byte 0 is read; the remaining bytes of correctly sized input are
            // not stored.
            if (data != null && data.Length == ParameterSize)
            {
                Status = (ESecurityStatus)data[0];
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] status = new byte[] { (byte)Status };
            // The status byte comes first, then the RandomCharacters bytes as currently set.
            byte[] final = status.Concat(RandomCharacters).ToArray();
            return final;
        }

        public bool GetToggleStatus()
        {
            return Status != ESecurityStatus.NoSecurity;
        }
    }
}

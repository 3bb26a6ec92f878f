/*
 * Reads and writes a single fault-code byte as an EFaultCodeIds value.
 */
using ConfigR.Common.Constants;

namespace ConfigR.Model.BluetoothParameters
{
    /// <summary>
    /// Represents the error status model.
    /// </summary>
    public class ErrorStatusParameter : BluetoothParameter
    {
        private EFaultCodeIds _faultCode;
        public ErrorStatusParameter() : base("00001011-0000-1000-8000-00805F9B34FB", "1011", "00000000-0000-1000-8000-00805F9B34FB", 1, true, false, true, false)
        {

        }
        public EFaultCodeIds FaultCode
        {
            get
            {
                return _faultCode;
            }
            set
            {
                SetProperty(ref _faultCode, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Only input of exactly ParameterSize bytes is decoded; anything else keeps the
            // previous FaultCode.
            if (data != null && data.Length == ParameterSize)
            {
                try
                {
                    // A C# enum cast accepts any byte, including values with no named member.
                    FaultCode = (EFaultCodeIds)data[0];
                }
                catch
                {
                    FaultCode = EFaultCodeIds.FAULT_CODE_UNKNOWN;
                }
            }
        }

        public override byte[] GetBytesFromObject()
        {
            // Converts the code back to one byte, so the output is always a single byte.
            byte faultCode = (byte) FaultCode;
            byte[] result = {faultCode};           

            return result;
        }
    }
}

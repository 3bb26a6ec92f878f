/*
 * Maps a one-byte temperature unit code to ETemperatureUnit and back.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Base;
using MobileControls.Common.Utils;
using System.Linq;
using System.Text;

namespace ConfigR.Model.BluetoothParameters
{
    public class TemperatureUnitParameter : BluetoothParameter
    {
        public TemperatureUnitParameter() : base(
                "00001005-0000-1000-8000-00805F9B34FB",
                "1005",
                "00000000-0000-1000-8000-00805F9B34FB",
                1,
                true, true, true, true)
        {

        }


        private ETemperatureUnit _temperatureUnit;

        public ETemperatureUnit TemperatureUnit
        {
            get { return _temperatureUnit; }
            set { SetProperty(ref _temperatureUnit, value); }
        }


        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null && data.Length == ParameterSize)
            {
                // The cast performs no range check, so a byte with no named enum member is stored
                // as that raw number.
                TemperatureUnit = (ETemperatureUnit)data[0];
            }
        }


        public override byte[] GetBytesFromObject()
        {
            // Narrows the enum to a byte before encoding, so the unit travels as its underlying
            // numeric value.
            var result = ByteArrayHelper.GetBytes((byte)TemperatureUnit);
            return result.ToArray();

        }


    }
}

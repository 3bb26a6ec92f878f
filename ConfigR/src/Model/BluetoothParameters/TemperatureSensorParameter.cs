/*
 * Reads a three-byte temperature record in which byte 0 is the sensor number and bytes 1 and 2
 * give the temperature. This class's read and write never touch RoomTemperature, CoreTemperature
 * or LcdTemperature, which hold whatever callers assign.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Base;
using MobileControls.Common.Utils;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    public class TemperatureSensorParameter : BluetoothParameter
    {
        public TemperatureSensorParameter() : base(
               "00000008-0000-1000-8000-00805F9B34FB",
               "0008",
               "00000000-0001-1000-8000-00805F9B34FB",
               3,
               true, false, false, true)
        {
        }

        private short _ntCNumber;

        public short NtCNumber
        {
            get { return _ntCNumber; }
            set { SetProperty(ref _ntCNumber, value); }
        }

        private short _temperature;

        public short Temperature
        {
            get { return _temperature; }
            set { SetProperty(ref _temperature, value); }
        }

        private double _roomTemperature;

        public double RoomTemperature
        {
            get { return _roomTemperature; }
            set { SetProperty(ref _roomTemperature, value); }
        }

        private float _coreTemperature;

        public float CoreTemperature
        {
            get { return _coreTemperature; }
            set { SetProperty(ref _coreTemperature, value); }
        }

        private float _lcdTemperature;

        public float LcdTemperature
        {
            get { return _lcdTemperature; }
            set { SetProperty(ref _lcdTemperature, value); }
        }


        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null && data.Length == ParameterSize)
            {
                NtCNumber = (short)data[0];
                // The two bytes are added, not combined as high and low halves: bytes 20 and 5
                // give 25, and the result ranges from 0 to 510.
                Temperature = (short)((short)data[1] + (short)data[2]);
            }
        }


        public override byte[] GetBytesFromObject()
        {
			var nTc = ByteArrayHelper.GetBytesConfigR(NtCNumber);
            var temp = ByteArrayHelper.GetBytesConfigR(Temperature);
            var extraBytes = ByteArrayHelper.GetBytesConfigR((short)0); ;
            // Writes the sensor number, then Temperature, then a zero filler.
            var b = nTc.Concat(temp).Concat(extraBytes).ToArray();

            return b;
        }
        /// <summary>
        /// Returns 10 when isStorageHeater is true and 1 otherwise.
        /// </summary>
        public short GetApplianceMultiplier(bool isStorageHeater)
        {
            return (short)(isStorageHeater ? 10 : 1);
        }

    }



}

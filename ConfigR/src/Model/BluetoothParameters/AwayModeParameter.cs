/*
 * Converts the away-mode flag, an end date and time, and a temperature between observable
 * properties and an eight-byte Bluetooth payload. Reading picks fields out at fixed offsets.
 * Writing builds the same layout in order and ends it with a zero setback temperature.
 */
using MobileControls.Common.Utils;
using System;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    public class AwayModeParameter : BluetoothParameter
    {
        public AwayModeParameter() : base("0000102A-0000-1000-8000-00805F9B34FB"
            , "102A"
            , "00000000-0000-1000-8000-00805F9B34FB"
            , 8
            , true
            , true
            , true
            , false)
        {}

        private bool _isActive;
        public bool IsActive
        {
            get => _isActive; 
            set => SetProperty(ref _isActive, value);
        }

        private DateTime _awayUntilDate;
        public DateTime AwayUntilDate
        {
            get => _awayUntilDate;
            set => SetProperty(ref _awayUntilDate, value);
        }

        private short _temperature;
        public short Temperature
        {
            get => _temperature;
            set => SetProperty(ref _temperature, value);
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Anything other than exactly ParameterSize bytes is ignored, so the properties keep
            // their previous values.
            if (data == null || data.Length != ParameterSize)
                return;

            IsActive = ByteArrayHelper.ReadBool(data[0]);
            // On the wire, the bytes after the flag are year, month, day, minute and hour. Indexes
            // 5 and 4 are swapped here, so the hour comes before the minute in the array passed to
            // ReadDate.
            AwayUntilDate = ByteArrayHelper.ReadDate(new byte[] { data[1], data[2], data[3], data[5], data[4] });
            // Byte 7, the setback temperature slot, is not read back.
            Temperature = data[6];
        }

        public override byte[] GetBytesFromObject()
        {
            var isActive = ByteArrayHelper.GetBytes(IsActive);
            // Only the last two digits of the year are sent. Minute is placed before hour to match
            // the offsets read above.
            var awayDate = new byte[]
            {
                (byte)(AwayUntilDate.Year % 100),
                (byte)AwayUntilDate.Month,
                (byte)AwayUntilDate.Day,
                (byte)AwayUntilDate.Minute,
                (byte)AwayUntilDate.Hour
            };
            var temperature = ByteArrayHelper.GetBytesConfigR(Temperature).ToArray();
            // The setback slot is always written as zero.
            var setbackTemperature = ByteArrayHelper.GetBytesConfigR((short)0).ToArray();

            var ret = isActive.Concat(awayDate)
                                    .Concat(temperature)
                                    .Concat(setbackTemperature)
                                    .ToArray();

            return ret;
        }
    }
}

/*
 * Holds a runback active flag and a raw duration byte. The two helpers translate between
 * ERunbackParamTime and the byte. For devices other than storage heaters, the enum's numeric value
 * is the byte. For storage heaters, a fixed table is used: 103, 106, 112, 120 and 124 map to
 * thirty, sixty, 120, 180 and 240 minutes. SetObjectFromBytes stores Duration exactly as received,
 * without applying either mapping.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Utils;
using MobileControls.Extensions;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    public class RunbackParameter : BluetoothParameter
    {
        private byte _duration;
        private bool _isActive;
        public RunbackParameter() : base("00001017-0000-1000-8000-00805F9B34FB", "1017", "00000000-0000-1000-8000-00805F9B34FB", 2, true, true, true, false)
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

        public byte Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                SetProperty(ref _duration, value);
            }
        }

        /// <summary>
        /// Creates runback parameter durations enum for current byte times value.
        /// </summary>
        /// <param name="time">Current time value from device.</param>
        /// <param name="isStorageHeater">Is device smart storage heater.</param>
        /// <returns>Enum mapped appropriately for device.</returns>
        public static ERunbackParamTime GetEnumForByte(byte time, bool isStorageHeater)
        {
            // Non-storage devices cast the byte straight to the enum, with no validation.
            if (!isStorageHeater)
            {
                return (ERunbackParamTime)time;
            }
            // For example, a storage heater sending 112 yields OneTwentyMins, and GetBytesFromEnum
            // turns that back into 112.
            switch (time)
            {
                case 103:
                    return ERunbackParamTime.ThirtyMins;
                case 106:
                    return ERunbackParamTime.SixtyMins;
                case 112:
                    return ERunbackParamTime.OneTwentyMins;
                case 120:
                    return ERunbackParamTime.OneEightyMins;
                case 124:
                    return ERunbackParamTime.TwoFortyMins;
                // Any byte outside the table, such as 100, is treated as TwoFortyMins.
                default:
                    return ERunbackParamTime.TwoFortyMins;
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null && data.Length == ParameterSize)
            {
                // Byte 0 is the flag and byte 1 the duration; other lengths leave both unchanged.
                IsActive = ByteArrayHelper.ReadBool(data[0]);
                // Duration keeps the device byte as is; converting it to an enum is left to
                // GetEnumForByte.
                Duration = data[1];
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] isActive = ByteArrayHelper.GetBytes(IsActive);
            byte[] duration = { Duration };

            // The result is the flag bytes followed by the single duration byte.
            var final = (isActive.Concat(duration.ToArray())).ToArray();
            return final;
        }

        /// <summary>
        /// Gets the bytes from enum for the specified type of runback duration.
        /// </summary>
        /// <param name="duration">Enum representing Time Duration for Runback Parameter.</param>
        /// <param name="isStorageHeater">Is device smart storage heater.</param>
        /// <returns>Byte mapping for selected enum.</returns>
        public byte GetBytesFromEnum(ERunbackParamTime duration, bool isStorageHeater)
        {
            // Uses no instance state; non-storage devices get the enum's numeric value as the
            // byte.
            if (!isStorageHeater)
            {
                return (byte)duration;
            }
            // The starting value is always replaced, because every branch of the switch assigns
            // newTime.
            byte newTime = 0;
            switch (duration)
            {
                case ERunbackParamTime.ThirtyMins:
                    newTime = 103;
                    break;
                case ERunbackParamTime.SixtyMins:
                    newTime = 106;
                    break;
                case ERunbackParamTime.OneTwentyMins:
                    newTime = 112;
                    break;
                case ERunbackParamTime.OneEightyMins:
                    newTime = 120;
                    break;
                case ERunbackParamTime.TwoFortyMins:
                    newTime = 124;
                    break;
                // Any other enum value is written as 124, the same as TwoFortyMins.
                default:
                    newTime = 124;
                    break;
            }
            return newTime;
        }
    }
}

/*
 * Decodes two element power values from the first four bytes as little-endian 16-bit numbers and
 * derives a total divided by 1000 and a display string. Writing re-encodes both values low byte
 * first and pads the result with four zero shorts.
 */
using ConfigR.Resx;
using MobileControls.Common.Utils;
using MobileControls.Extensions;
using System;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    /// <summary>
    /// Represents the Power Loading characteristic.
    /// </summary>
    public class PowerLoadingParameter : BluetoothParameter
    {
        private int _element1Power;
        private int _element2Power;
        public PowerLoadingParameter() : base("0000000A-0000-1000-8000-00805F9B34FB", "000A", "00000000-0003-1000-8000-00805F9B34FB", 8, true, true, false, false)
        {

        }

        /// <summary>
        /// Represents Power in watt of Element 1.
        /// </summary>
        public int Element1Power
        {
            get
            {
                return _element1Power;
            }
            set
            {
                SetProperty(ref _element1Power, value);
            }
        }

        /// <summary>
        /// Represents Power in watt of Element 2.
        /// </summary>
        public int Element2Power
        {
            get
            {
                return _element2Power;
            }
            set
            {
                SetProperty(ref _element2Power, value);
            }
        }

        /// <summary>
        /// Gets the total power in kwh of both Elements.
        /// </summary>
        public double TotalPowerInKwh
        {
            get
            {
                var total = _element1Power + _element2Power;
                if (total > 0)
                {
                    // For example, 1000 W plus 1500 W gives 2500, returned as 2.5; a total of zero
                    // or less returns 0.0.
                    return total / 1000.0;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Gets the readable element 1 power.
        /// </summary>
        public string ReadableElement1Power
        {
            get
            {
                // The number is followed directly by the localized Wattage text, with no
                // separator.
                return string.Format("{0}{1}", Element1Power, LanguageResources.Wattage);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Decodes only input of exactly ParameterSize bytes; otherwise the previous values
            // stay.
            if (data != null && data.Length == ParameterSize)
            {
                var byte0 = data[0];
                var byte1 = data[1];
                var byte2 = data[2];
                var byte3 = data[3];
                // Bytes 0xE8, 0x03 give 0x03 << 8 | 0xE8 = 1000.
                Element1Power = Convert.ToInt32(byte1 << 8 | byte0);
                Element2Power = Convert.ToInt32(byte3 << 8| byte2);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            // Convert.ToUInt16 throws OverflowException for negative values or values above 65535.
            var element1Bytes = Convert.ToUInt16(Element1Power);
            byte ele1Msb0 = (byte)(element1Bytes >> 8);
            byte ele1Msb1 = (byte)(element1Bytes & 0xFF);

            var element2Bytes = Convert.ToUInt16(Element2Power);
            byte ele2Msb0 = (byte)(element2Bytes >> 8);
            byte ele2Msb1 = (byte)(element2Bytes & 0xFF);

            // Each pair is written low byte first, matching how SetObjectFromBytes reads it back.
            var p1 = new byte[] { ele1Msb1, ele1Msb0 };
            var p2 = new byte[] { ele2Msb1, ele2Msb0 };
            byte[] endBytes = ByteArrayHelper.GetBytesConfigR(Convert.ToInt16(0));

            

            // Four zero shorts follow the two power values.
            return p1.Concat(p2).Concat(endBytes).Concat(endBytes).Concat(endBytes).Concat(endBytes).ToArray();
        }
    }
}

/*
 * Packs three adjustability flags into individual bits. BitArray numbers bits from the least
 * significant bit of each byte. Reading takes bits 0 and 1 of byte 0 and bit 0 of byte 1, and
 * ignores the remaining bits and the third byte. Writing rebuilds those two bytes from the flags
 * and appends the bytes of a zero short.
 */
using MobileControls.Common.Utils;
using System;
using System.Collections;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    /// <summary>
    /// Represents the General Feature characteristic.
    /// </summary>
    public class FunctionRuleParameter : BluetoothParameter
    {
        private bool _advanceAdjustable;
        private bool _boostDurationAdjustable;
        private bool _boostTemperatureAdjustable;
        public FunctionRuleParameter() : base("00001037-0000-1000-8000-00805F9B34FB", "1037", "00000000-0003-1000-8000-00805F9B34FB", 3, true, true, true, false)
        {

        }
        public bool BoostTemperatureAdjustable
        {
            get
            {
                return _boostTemperatureAdjustable;
            }
            set
            {
                SetProperty(ref _boostTemperatureAdjustable, value);
            }
        }

        public bool BoostDurationAdjustable
        {
            get
            {
                return _boostDurationAdjustable;
            }
            set
            {
                SetProperty(ref _boostDurationAdjustable, value);
            }
        }

        public bool AdvanceAdjustable
        {
            get
            {
                return _advanceAdjustable;
            }
            set
            {
                SetProperty(ref _advanceAdjustable, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Decodes only when the length equals ParameterSize; otherwise all three flags keep
            // their values.
            if (data != null && data.Length == ParameterSize)
            {
                //byte 0
                BitArray byte0 = new BitArray(new[] { data[0] });
                // Bit 0 is the least significant bit, so data[0] = 0x03 sets both boost flags and
                // 0x02 sets only BoostDurationAdjustable.
                BoostTemperatureAdjustable = byte0[0];
                BoostDurationAdjustable = byte0[1];

                //byte 1

                BitArray byte1 = new BitArray(new[] { data[1] });
                // Only the lowest bit of byte 1 matters; for example, 0x05 gives true.
                AdvanceAdjustable = byte1[0];
            }
        }

        public override byte[] GetBytesFromObject()
        {
            // A two-element bool BitArray copies into one byte: (true, false) gives 0x01 and
            // (false, true) gives 0x02.
            BitArray byte0 = new BitArray(new[] { BoostTemperatureAdjustable, BoostDurationAdjustable });
            BitArray byte1 = new BitArray(new[] { AdvanceAdjustable });
            byte[] byte0Bytes = new byte[1];
            byte0.CopyTo(byte0Bytes, 0);
            byte[] byte1Bytes = new byte[1];
            byte1.CopyTo(byte1Bytes, 0);
            // A zero short is appended after the two flag bytes.
            byte[] endBytes = ByteArrayHelper.GetBytesConfigR(Convert.ToInt16(0));

            return byte0Bytes.Concat(byte1Bytes).Concat(endBytes).ToArray();
        }
    }
}

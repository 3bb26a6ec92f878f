/*
 * Holds the heating mode settings: four single-byte enum fields plus a set temperature. These
 * auto-properties are assigned directly and do not go through SetProperty like the other
 * parameters' fields. Reading decodes bytes 0 to 4 and ignores byte 5. Writing emits the four enum
 * bytes, the temperature through GetBytesConfigR and then a zero short. SanityCheckIgnoreIndexes
 * reports which byte positions to skip, and the answer depends on Mode.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Utils;
using MobileControls.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConfigR.Model.BluetoothParameters
{
    /// <summary>
    /// Represents the General Mode characteristic.
    /// </summary>
    public class HeatingModeParameter : BluetoothParameter
    {
        public HeatingModeParameter() : base("00001001-0000-1000-8000-00805F9B34FB", "1001", "00000000-0000-1000-8000-00805F9B34FB", 6, true, true, true, false)
        {
        }

        /// <summary>
        /// Is the Heating Mode.
        /// </summary>
        public EHeatingModeParamMode Mode { get; set; }

        /// <summary>
        /// Is the Timer Mode.
        /// </summary>
        public EHeatingModeParamTimerMode TimerMode { get; set; }

        /// <summary>
        /// Is the Temperature Setting mode.
        /// </summary>
        public EHeatingModeParamTemp TemperatureSetting { get; set; }

        /// <summary>
        /// Is the Boost Duration if exists.
        /// </summary>
        public EHeatingModeParamDuration Duration { get; set; }

        /// <summary>
        /// Is the set Temperature.
        /// </summary>
        public short Temperature { get; set; }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Null input, or input whose length is not ParameterSize, leaves every field
            // unchanged.
            if (data != null && data.Length == ParameterSize)
            {
                // Each enum is a raw cast of its byte, so bytes without a named member are kept as
                // undefined enum values.
                Mode = (EHeatingModeParamMode)data[0];
                TimerMode = (EHeatingModeParamTimerMode)data[1];
                TemperatureSetting = (EHeatingModeParamTemp)data[2];
                Duration = (EHeatingModeParamDuration)data[3];
                // Only data[4] is used for the temperature, giving 0 to 255; data[5] is not read.
                Temperature = data[4];
            }
        }

        public override byte[] GetBytesFromObject()
        {
            // Each enum is narrowed to a byte before encoding, in the same order the reader
            // expects.
            byte[] mode = ByteArrayHelper.GetBytes((byte)Mode);
            byte[] timer = ByteArrayHelper.GetBytes((byte)TimerMode);
            byte[] temp = ByteArrayHelper.GetBytes((byte)TemperatureSetting);
            byte[] duration = ByteArrayHelper.GetBytes((byte)Duration);
            byte[] setTemp = ByteArrayHelper.GetBytesConfigR(Temperature);
            byte[] endBytes = ByteArrayHelper.GetBytesConfigR(Convert.ToInt16(0));

            // Field order matters: mode, timer mode, temperature setting, duration, temperature,
            // then trailing zero.
            byte[] final = mode.Concat(timer).Concat(temp).Concat(duration).Concat(setTemp).Concat(endBytes).ToArray();

            return final;
        }

        /// <summary>
        /// In Frost mode, index 1 (the TimerMode byte) is listed; in every other mode, the list is
        /// empty.
        /// </summary>
        public override List<int> SanityCheckIgnoreIndexes()
        {
            if (Mode == EHeatingModeParamMode.Frost)
            {
                return new List<int> { 1 };
            }
            return new List<int>();
        }
    }
}

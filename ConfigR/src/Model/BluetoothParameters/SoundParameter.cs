/*
 * Maps a three-byte sound setting: byte 0 is the on flag, byte 1 the tone and byte 2 the volume.
 */
using MobileControls.Common.Base;
using MobileControls.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ConfigR.Model.BluetoothParameters
{
    public class SoundParameter : BluetoothParameter
    {
        public SoundParameter() : base(
               "00000005-0000-1000-8000-00805F9B34FB",
               "0005",
               "00000000-0002-1000-8000-00805F9B34FB",
               3,
               true, true, true, false)
        {
        }

        public bool IsActive { get; set; }

        public short Tone { get; set; }

        public short Volume { get; set; }

        /// <summary>
        /// Ignores null or wrongly sized payloads; tone and volume each decode as 0 to 255.
        /// </summary>
        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null && data.Length == ParameterSize)
            {
                IsActive = ByteArrayHelper.ReadBool(data[0]);
                Tone = (short)data[1];
                Volume = (short)data[2];
            }
        }

        public override byte[] GetBytesFromObject()
        {
            // Writes in the same order as the read side: flag, then tone, then volume.
            var result = ByteArrayHelper.GetBytes(IsActive);
            var b1 = ByteArrayHelper.GetBytesConfigR(Tone); 
            var b2 = ByteArrayHelper.GetBytesConfigR(Volume); 
            List<Byte> all = result.Concat(b1).Concat(b2).ToList();

            return all.ToArray();
        }


    }
}

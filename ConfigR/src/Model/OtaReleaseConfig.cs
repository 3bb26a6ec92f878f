/*
 * Over-the-air release description: a list of firmware file entries, each naming a module,
 * sequence id, file, version and verification string, along with the parsed rows and processing
 * state for that file. Module strings map to a firmware type and an OTA mode. FirmwareFileRow
 * splits a raw row into its row number and payload.
 */
using ConfigR.Common.Constants;
using System.Collections.Generic;

namespace ConfigR.Model
{
    public class OtaReleaseConfig
    {
        public List<OtaReleaseConfigItem> Ota_File_Structure;
    }

    public class OtaReleaseConfigItem
    {
        public string Module { get; set; }
        public short SeqId { get; set; }
        public string Desc { get; set; }
        public string FileName { get; set; }
        public string Version { get; set; }
        public string Verification { get; set; }

        /// <summary>
        /// The match is case-sensitive apart from the two ACC spellings. "bootloader" gives Stack,
        /// "acc" or "ACC" gives ACC, and anything else, including null or "Bootloader", gives
        /// Application.
        /// </summary>
        public eFirmwareType FirmwareType
        {
            get
            {
                switch (Module)
                {
                    case "bootloader":
                        return eFirmwareType.Stack;
                    case "acc":
                    case "ACC":
                        return eFirmwareType.ACC;
                    default:
                        return eFirmwareType.Application;
                }
            }
        }

        /// <summary>
        /// Only the ACC modules use OTAMode.ACC; everything else, the bootloader included, uses UI.
        /// </summary>
        public OTAMode Mode
        {
            get
            {
                switch (Module)
                {
                    case "acc":
                    case "ACC":
                        return OTAMode.ACC;
                    default:
                        return OTAMode.UI;
                }
            }
        }

        public bool IsProcessed { get; set; } = false;

        public List<FirmwareFileRow> Rows { get; set; } = new List<FirmwareFileRow>();

        public byte[] ChipId { get; set; } = null;
    }

    public class FirmwareFileRow
    {
        public byte[] FullRowBytes { get; set; }

        public ushort RowNumberAsInt
        {
            get
            {
                // On little-endian platforms the row number is read from bytes 1 and 2 with byte 1
                // as the high byte, so 0x01, 0x20 gives 288. This needs at least three bytes; a
                // null row gives 0.
                if (FullRowBytes != null)
                {
                    return System.BitConverter.ToUInt16(new[] { FullRowBytes[2], FullRowBytes[1] }, 0);
                }
                else
                {
                    return 0;
                }
            }
        }

        public byte[] DataBytes
        {
            get
            {
                if (FullRowBytes != null)
                {
                    // The payload drops the first five bytes and the last one: a 70-byte row
                    // yields the 64 bytes from index 5 to 68. Rows shorter than six bytes throw; a
                    // null row gives an empty array.
                    byte[] bytes = new byte[FullRowBytes.Length - 6];
                    System.Buffer.BlockCopy(FullRowBytes, 5, bytes, 0, FullRowBytes.Length - 6);
                    return bytes;
                }
                else
                {
                    return new byte[] { };
                }
            }
        }

        public bool HalfState { get; set; } = false;
    }
}

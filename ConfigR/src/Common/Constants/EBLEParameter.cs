/*
 * Holds the heater's Bluetooth LE UUIDs as string constants: full characteristic UUIDs, matching
 * short IDs and service UUIDs. Most full UUIDs use the Bluetooth Base UUID form
 * 0000xxxx-0000-1000-8000-00805F9B34FB, and the short ID under the same member name is the four
 * hex digits xxxx; for example, HeatingMode 00001001-... pairs with 1001. The values are const, so
 * they are compiled into every caller, and changing one means rebuilding those callers.
 */
using System;

namespace ConfigR.Common.Constants
{
    /// <summary>
    /// Characteristic UUID in full (37-LBF-TD)
    /// Devceloper specificatnio reafrerneces them as valuie
    /// </summary>
    public static class EBLEParameter
    {
        /// <summary>
        /// Disconnect is the only member here without a same-named short ID.
        /// </summary>
        public const string Disconnect = "0000700F-0000-1000-8000-00805F9B34FB";
        /// <summary>
        /// SetRtc and SetRtcWithSeconds differ only in the first group, 00000006 versus 00000106,
        /// and their short IDs 0006 and 0106 keep that difference.
        /// </summary>
        public const string SetRtc = "00000006-0000-1000-8000-00805F9B34FB";
        public const string SetRtcWithSeconds = "00000106-0000-1000-8000-00805F9B34FB";

        //<!--Service 1-->
        public const string Setback = "00001016-0000-1000-8000-00805F9B34FB";
        public const string HeatingMode = "00001001-0000-1000-8000-00805F9B34FB";
        public const string OpenWindowDetection = "00001007-0000-1000-8000-00805F9B34FB";
        public const string PreEmptiveHeating = "00001008-0000-1000-8000-00805F9B34FB";
        public const string RfComms = "0000100C-0000-1000-8000-00805F9B34FB";
        public const string Sound = "00000005-0000-1000-8000-00805F9B34FB";
        public const string SlaveDevice = "0000101D-0000-1000-8000-00805F9B34FB";
        public const string AdditionalCharge = "0000101E-0000-1000-8000-00805F9B34FB";
        public const string ChargeTimes = "0000101C-0000-1000-8000-00805F9B34FB";
        public const string CurrentSetTemperature = "00001023-0000-1000-8000-00805F9B34FB";
        public const string AwayMode = "0000102A-0000-1000-8000-00805F9B34FB";
        public const string Advance = "0000100D-0000-1000-8000-00805F9B34FB";
        public const string ScheduleAndSetTemperature = "00001002-0000-1000-8000-00805F9B34FB";
        /// <summary>
        /// The E1 to E4 variants take the consecutive IDs 1012 to 1015, apart from the base
        /// schedule ID 1002.
        /// </summary>
        public const string ScheduleAndSetTemperatureE1 = "00001012-0000-1000-8000-00805F9B34FB";
        public const string ScheduleAndSetTemperatureE2 = "00001013-0000-1000-8000-00805F9B34FB";
        public const string ScheduleAndSetTemperatureE3 = "00001014-0000-1000-8000-00805F9B34FB";
        public const string ScheduleAndSetTemperatureE4 = "00001015-0000-1000-8000-00805F9B34FB";
        public const string FunctionRule = "00001037-0000-1000-8000-00805F9B34FB";
        public const string Runback = "00001017-0000-1000-8000-00805F9B34FB";
        public const string RunbackTime = "00001027-0000-1000-8000-00805F9B34FB";
        public const string RunbackSetpoint = "00001028-0000-1000-8000-00805F9B34FB";
        public const string SetpointRange = "00001006-0000-1000-8000-00805F9B34FB";
        public const string SpConfig = "00001019-0000-1000-8000-00805F9B34FB";
        public const string FactoryReset = "00001030-0000-1000-8000-00805F9B34FB";
        public const string TemperatureUnit = "00001005-0000-1000-8000-00805F9B34FB";
        public const string ErrorStatus = "00001011-0000-1000-8000-00805F9B34FB";
        /// <summary>
        /// TemperatureSensor, Sound, Trac and Powerloading use IDs below 0x1000, unlike most
        /// members of this block.
        /// </summary>
        public const string TemperatureSensor = "00000008-0000-1000-8000-00805F9B34FB";
        public const string SwVersion = "00002001-0000-1000-8000-00805F9B34FB";
        public const string Powerloading = "0000000A-0000-1000-8000-00805F9B34FB";
        public const string Trac = "00000002-0000-1000-8000-00805F9B34FB";
        public const string OtaEnable = "0000100E-0000-1000-8000-00805F9B34FB";
        /// <summary>
        /// Command is the only characteristic here outside the Bluetooth Base UUID. It shares its
        /// last four groups with ServiceBootloaderFast and differs from it only in the first group,
        /// 00060001 versus 00060000.
        /// </summary>
        public const string Command = "00060001-F8CE-11E4-ABF4-0002A5D5C51C";
        public const string Security = "00001033-0000-1000-8000-00805F9B34FB";
        public const string SlaveInfo = "00001034-0000-1000-8000-00805F9B34FB";
        public const string TestMode = "00001020-0000-1000-8000-00805F9B34FB";
    }

    /// <summary>
    /// Short Id chars of characterstic UUID 
    /// </summary>
    public static class EBLEParameterShortId
    {
        /// <summary>
        /// Short IDs are upper-case hex text, so an ordinal string comparison against the same
        /// digits in lower case will not match.
        /// </summary>
        public const string SetRtc = "0006";
        public const string SetRtcWithSeconds = "0106";

        //<!--Service 1-->
        public const string Setback = "1016";
        public const string HeatingMode = "1001";
        public const string OpenWindowDetection = "1007";
        public const string PreEmptiveHeating = "1008";
        public const string RfComms = "100C";
        public const string Sound = "0005";
        public const string SlaveDevice = "0101D";
        public const string AdditionalCharge = "0101E";
        public const string ChargeTimes = "0101C";
        public const string CurrentSetTemperature = "1023";
        public const string AwayMode = "102A";
        public const string Advance = "100D";
        public const string ScheduleAndSetTemperature = "1002";
        public const string ScheduleAndSetTemperatureE1 = "1012";
        public const string ScheduleAndSetTemperatureE2 = "1013";
        public const string ScheduleAndSetTemperatureE3 = "1014";
        public const string ScheduleAndSetTemperatureE4 = "1015";
        public const string FunctionRule = "1037";
        public const string Runback = "1017";
        public const string RunbackTime = "1027";
        public const string RunbackSetpoint = "1028";
        public const string SetpointRange = "1006";
        public const string SpConfig = "1019";
        public const string FactoryReset = "1030";
        public const string TemperatureUnit = "1005";
        public const string ErrorStatus = "1011";
        public const string TemperatureSensor = "0008";
        public const string Powerloading = "000A";
        public const string Trac = "0002";
        public const string SwVersion = "2001";
        /// <summary>
        /// Command's short ID 0001 is the last four digits of its full UUID's first group, even
        /// though that UUID is not in the base form the others use.
        /// </summary>
        public const string Command = "0001";
        public const string OtaEnable = "100E";
        public const string Security = "1033";
        public const string SlaveInfo = "1034";
        public const string TestMode = "1020";
    }

    /// <summary>
    /// Device Communications And General Operation Specification > Section 5 BLE Services and Characteristics
    /// </summary>
    public static class EBLEService
    {
       /// <summary>
       /// These service UUIDs vary in the second group, 0000 to 0003, rather than the first, so the
       /// characteristic short-ID pattern does not apply to them.
       /// </summary>
       public const string Service0 = "00000000-0000-1000-8000-00805F9B34FB"; //Heater Diagnostics Service (0 / 1 / 2 Byte Characteristics)
       public const string Service1 = "00000000-0001-1000-8000-00805F9B34FB"; //Heater Configuration Service
       public const string Service2 = "00000000-0002-1000-8000-00805F9B34FB"; //Heater Diagnostics Service (1 / 2 Byte Characteristics)
       public const string Service3 = "00000000-0003-1000-8000-00805F9B34FB"; //Heater Status Service

        /// <summary>
        /// The bootloader service shares its trailing groups with Command, not with Service0 to
        /// Service3.
        /// </summary>
        public const string ServiceBootloaderFast = "00060000-F8CE-11E4-ABF4-0002A5D5C51C"; // PSoC Bootloader Service for Fast and Fast and Safe Firmware Updates
    }
}

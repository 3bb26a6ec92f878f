/*
 * Holds fixed text and sample values for the UI: layout constants, product settings, a validation
 * message, equipment details, section and setting names, and laser result figures. All members are
 * static, so every caller shares one copy. The dictionaries and lists are public mutable fields,
 * so a change made by any caller is seen by all others. Nothing here computes anything; values are
 * read by key or index.
 */
using System.Collections.Generic;

namespace ConfigR.Common.Util
{
    public static class UiFormat
    {
        public const string MarginSetting = "20,20,20,20";
        public const int SpacingSetting = 0;
        public const string FrameBgColor = "White";

        /// <summary>
        /// Keys use the default case-sensitive comparer, so a lookup must match spelling and case
        /// exactly, as with "Base Station type".
        /// </summary>
        public static Dictionary<string, string> ProductSettings = new Dictionary<string, string>() 
        {
            {"Product", "HydroBox" }, 
            {"Minimum Frequency", "400 MHz"}, 
            {"Maximum Frequency", "1600 MHz"}, 
            {"Base Station Class", "Medium"},
            {"Type of Road", "Urban traffic dense"},
            {"Transmission Medium", "Fiber"},
            {"Loading Factor", "Smart Scan"},
            {"Base Station type", "Single MIMO"},
            {"Number of operators in base station", "2"},
            {"Band", "Single"},
            {"Number of bands", "1"},
            {"Extender count", "3"},
            {"Extender Type", "Standard"}
        };

        /// <summary>
        /// Maps a rule key to its message; TryGetValue avoids the KeyNotFoundException the indexer
        /// throws on an unknown key.
        /// </summary>
        public static Dictionary<string, string> validationErrors = new Dictionary<string, string>() {
            {"MaxBandValue", "Max Band Value is 800 when Extender type is Standard"}
        };

        public const string NoWarrantyInformationText = "No warranty information";

        public static Dictionary<string, string> equipmentInfo = new Dictionary<string, string>() {
            { "Manufacturing date", "22/03/2021" },
            { "Warranty expiry date", "22/04/2022" },
            { "Hardware configuration", "Output power :7W,#2 External Antenna ports, #2 PortsRemote,#2 Ports shunted supply out, #4 OvdOptical Lcs Ports" },
            { "Software version", "1.0.17, Release 29:22"},
            { "Built by production line", "Line-A-X1091" }

        };

        /// <summary>
        /// Lists keep insertion order, so these names come out as written, unlike dictionary
        /// enumeration, whose order is not guaranteed.
        /// </summary>
        public static List<string> productSectionList = new List<string>() { "Your Configuration", "Legal. Certification Information", "Equipment Information", "Scan Type", "Agent Settings", "Configuration Parameters", "Site Requirements" };
        public static List<string> productSettingsList = new List<string>() { "Product", "Minimum Frequency", "Maximum Frequency", "Base Station Class", "Transmission Medium", "Loading Factor",
        "Extender Type", "Delay Optmised Path","Base Station Type","Operators","Bands", "Extender count", "HWT (Heavy Wrist Thickness)" };

        public const string LaserProduct = "32 Channel Laser Optical System";        
        public const string LaserProductPower = "Output power :7W";
        /// <summary>
        /// Values are display strings, not numbers, so arithmetic needs parsing first, and some
        /// entries carry units such as "m".
        /// </summary>
        public static Dictionary<string, string> LaserResultData = new Dictionary<string, string>() {
            { "BroadcastChannel", "32" },
            { "Vincini Colour codes", "4" },
            { "Orders ship length", "100m" },
            { "Connectors", "16SC" },
            { "Tx histories", "314" },
            { "Rx histories", "49" },
            { "EDFAs", "38" },
            { "Optical splitters", "28" },
            { "Wavelengths", "#4 8db Attenuated Ports" },
        };
    }
}

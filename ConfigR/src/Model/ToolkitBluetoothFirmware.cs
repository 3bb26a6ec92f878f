/*
 * Describes a Bluetooth firmware entry by id, version string, location and the minimum app version
 * it needs.
 */
using System;

namespace ConfigR.Model
{
    public class ToolkitBluetoothFirmware
    {
        public Guid Id { get; set; }
        public string Version{ get; set; }
        public string Location { get; set; }
        public string MinAppVersion { get; set; }
    }
}

/*
 * Holds the BLE device object for an appliance, together with an MTU size and its list of
 * characteristics.
 */
using Plugin.BLE.Abstractions.Contracts;
using System.Collections.Generic;

namespace ConfigR.Model
{
    public class BleDevice
    {
        public string ApplianceId { get; set; }
        public IDevice TargetBleDevice { get; set; }
        public int MtuSize { get; set; }
        public List<ICharacteristic> Characteristics { get; set; }
    }
}

/*
 * BLE connection settings for pairing or firmware transfer: firmware and RTC-write flags, an MTU
 * size that is 80 unless set, a test characteristic string and a connection interval.
 */
using Plugin.BLE.Abstractions;

namespace ConfigR.Model
{
    public class PairingType
    {
        public bool Firmware { get; set; }
        public bool IsWriteRtc { get; set; }
        public int MtuSize { get; set; } = 80;
        public string TestCharacteristic { get; set; }
        public ConnectionInterval ConnectionInterval { get; set; }
    }
}

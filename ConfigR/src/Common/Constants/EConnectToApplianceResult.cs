/*
 * Reports how an appliance connection attempt ended. 0 is failure, 1 and 2 are success (2 also
 * means parameters were read), and most higher values name Bluetooth failures.
 */
namespace ConfigR.Common.Constants
{
        public enum EConnectToApplianceResult
        {
            ConnectionFailed = 0,
            ConnectionSucceeded = 1,
            ConnectionSucceededParametersRead = 2,
            BLEIsNotTurnedOn = 3,
            BLEError = 4,
            BLEScanTimeout = 5,
            BLEConnectionLost = 6,
            BLETimeout = 7,
            BLEStartScanError = 8,
            BLEBondingError = 9,
            NoParametersSelectedToRead = 10,
            BLEPeerRemovedBondError = 11
        }
}

/*
 * Outcomes of a firmware update, numbered implicitly from 0 in declaration order.
 * BLEBondingErrorPeerRemovedBond, RowWritten and UserCancelled follow Unknown, so inserting
 * members earlier renumbers them.
 */
namespace ConfigR.Common.Constants
{
    public enum EFirmwareUpdateResult
    {
        ConnectionFailed,
        Succeeded,
        BLEIsNotTurnedOn,
        BLEError,
        BLEScanTimeout,
        BLEConnectionLost,
        BLETimeout,
        BLEStartScanError,
        BLEBondingError,
        FirmwareUpdateFailed,
        ChipIdsDoNotMatch,
        CouldNotEnterBootloader,
        RowWriteFailed,
        ErrorResyncing,
        CouldNotExitBootloader,
        ErrorProcessingFile,
        Timeout,
        Unknown,
        BLEBondingErrorPeerRemovedBond,
        RowWritten,
        UserCancelled
    }
}

/*
 * Result codes of IAPIService.TransferOwnership, explicitly numbered zero to three.
 */
namespace ConfigR.Common.Constants
{
    public enum ETransferOwnershipResult
        {
            Unsuccessful = 0,
            Successful = 1,
            EmailAddressNotFound = 2,
            Unauthorized = 3
        }
}

/*
 * Result codes of IAPIService.RequestOwnership, explicitly numbered zero to three.
 */
namespace ConfigR.Common.Constants
{
    public enum ERequestOwnershipResult
        {
            Unsuccessful = 0,
            Successful = 1,
            RecordNotFound = 2,
            UserRecordNotFound = 3
    }
}

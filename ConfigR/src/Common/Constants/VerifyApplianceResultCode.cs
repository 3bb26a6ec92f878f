namespace ConfigR.Common.Constants
{
    /// <summary>
    /// ResultCode of the API's VerifyApplianceIdAndCode answer (VerifyApplianceResult.ResultCode).
    /// Same order as EVerifyApplianceResult: 0 is not valid, so an unset result reads as invalid.
    /// </summary>
    public enum VerifyApplianceResultCode
    {
        InvalidApplianceIdOrSecurityCode = 0,
        ValidAndNotClaimed = 1,
        /// <summary>
        /// Valid and already on this user's account.
        /// </summary>
        ValidAndClaimable = 2,
        /// <summary>
        /// Valid but claimed by another user (EmailAddress holds the owner's e-mail).
        /// </summary>
        ValidAndClaimed = 3,
        AlreadyLinkedToWallController = 4
    }
}

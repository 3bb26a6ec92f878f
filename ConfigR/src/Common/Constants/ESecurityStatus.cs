namespace ConfigR.Common.Constants
{
    public enum ESecurityStatus
    {
        /// <summary>
        /// Values 0 to 2 are states; 3 to 6 are commands written to the security characteristic.
        /// </summary>
        NoSecurity = 0,
        AuthorizationRequired = 1,
        Authorized = 2,
        IvWrite = 3,
        Authorize = 4,
        SetAuthorizationRequired = 5,
        SetAuthorizationNotRequired = 6,
        /// <summary>
        /// Names used by the security toggle: a PIN-locked appliance reports AuthorizationRequired;
        /// claim/unclaim addressable are the commands that switch the PIN requirement on and off.
        /// </summary>
        PinLocked = AuthorizationRequired,
        ClaimAddressable = SetAuthorizationRequired,
        UnclaimAddressable = SetAuthorizationNotRequired
    }
}

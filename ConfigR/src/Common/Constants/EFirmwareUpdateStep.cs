namespace ConfigR.Common.Constants
{
    public enum EFirmwareUpdateStep
    {
        /// <summary>
        /// Steps run in the order listed during a firmware update.
        /// </summary>
        Connect,

        //Normal /Fast and Safe only
        EnableOTA,
        OTAEnabled,

        EnterBootloader,
        WriteLines,
        ExitBootloader,
    }
}

namespace ConfigR.Common.Constants
{
    public enum EFirmwareUpdateState
    {
        /// <summary>
        /// LocationRequired is 0 and BluetoothSwitchedOff is forced to 2, so 1 has no member and
        /// Ready starts at 3.
        /// </summary>
        LocationRequired, //android user has to set location on
        BluetoothSwitchedOff = 2, // bluetooth is off,
        Ready, //user can press on the update from the toolkit
        Inprogress, //update is in progress due to user request
        Complete,//fire has been updated and restarted with new version
        /// <summary>
        /// Shown when the firmware is newer than this app supports.
        /// </summary>
        AppUpdateRequired //App is older than new fw version. User has to update first the app from either Play market or App store.


    }
}

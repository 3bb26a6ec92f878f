/*
 * Says whether the firmware update page opens for AddFire or for a user-initiated update.
 */
namespace ConfigR.Common.Constants
{
    public enum EFirmwareUpdatePageMode
    {
        AddFire,
        UserInitiatedUpdate //from toolkit
    }
}

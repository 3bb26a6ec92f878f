/*
 * User account status. Blocked is 0, so a default or uninitialised value reads as blocked.
 */
namespace ConfigR.Common.Constants
{
    public enum EUserStatus
    {
        Blocked = 0,
        Active = 1,
        Deleted = 2
    }
}

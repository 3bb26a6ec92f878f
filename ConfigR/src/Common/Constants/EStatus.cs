/*
 * Two-state flag where Inactive is 0 and Active is 1.
 */
namespace ConfigR.Common.Constants
{
    public enum EStatus
    {
        Inactive = 0,
        Active = 1
    }
}

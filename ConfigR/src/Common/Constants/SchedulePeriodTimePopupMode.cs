/*
 * Says whether the schedule period popup adds a new period or edits an existing one.
 */
namespace ConfigR.Common.Constants
{
    public enum SchedulePeriodTimePopupMode
    {
        Add,
        Edit
    }
}

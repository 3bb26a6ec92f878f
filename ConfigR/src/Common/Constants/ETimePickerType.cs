/*
 * Tells a time picker whether it sets a single time, a start time or an end time.
 */
namespace ConfigR.Common.Constants
{
    public enum ETimePickerType
    {
        OneTime,
        StartTime,
        EndTime
    }
}

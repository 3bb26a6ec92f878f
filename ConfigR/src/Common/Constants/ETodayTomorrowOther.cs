/*
 * Classifies a date as today, tomorrow or another day.
 */
namespace ConfigR.Common.Constants
{
    public enum ETodayTomorrowOther
    {
        Today,
        Tomorrow,
        Other
    }
}

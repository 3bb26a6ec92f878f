namespace ConfigR.Common.Constants
{
    /// <summary>
    /// Maps to the development specification
    /// Appendix A: HeaterUI Parameters – 0x1001 heating mode 4 mode and time
    /// </summary>
    public enum EHeatingModeParamDuration 
    {
        /// <summary>
        /// Unknown is 0 and covers any firmware value outside the other members.
        /// </summary>
        Unknown,             //can come as fw value addition for these 4 enums.                 
        ThirtyMins,
        OneHour,
        TwoHours
    }
}

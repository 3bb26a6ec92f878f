namespace ConfigR.Common.Constants
{ 
    /// <summary>
    /// Maps to the development specification
    /// Appendix A: HeaterUI Parameters – 0x1001 heating mode 4 mode and time
    /// </summary>
    public enum EHeatingModeParamTimerMode 
    {
        /// <summary>
        /// Holiday and Away are separate codes but both appear as AwayMode in the UI.
        /// </summary>
        Unknown,             //can come as fw value addition for these 4 enums.                 
        OutAllDay,
        HomeAllDay,
        UserTimer,
        Holiday,     //mapped to AwayMode in the UI           
        Away         //mapped to AwayMode in the UI
    }
}

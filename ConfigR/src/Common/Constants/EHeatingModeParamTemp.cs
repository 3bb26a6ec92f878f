namespace ConfigR.Common.Constants
{
    /// <summary>
    /// Maps to the development specification
    /// Appendix A: HeaterUI Parameters – 0x1001 heating mode 4 mode and time
    /// </summary>
    public enum EHeatingModeParamTemp
    {
        /// <summary>
        /// Unknown is 0 so an unset temperature level is not mistaken for Eco.
        /// </summary>
        Unknown,    
        Eco,
        Low,
        High
    }
}

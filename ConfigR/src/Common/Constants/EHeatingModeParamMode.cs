namespace ConfigR.Common.Constants
{
    /// <summary>
    /// Maps to the development specification
    /// Appendix A: HeaterUI Parameters – 0x1001 heating mode 4 mode and time
    /// </summary>
    public enum EHeatingModeParamMode
    {
        /// <summary>
        /// Zero is Unknown so a firmware value that maps to no mode can still be held.
        /// </summary>
        Unknown,             //can come as fw value addition for these 4 enums.                 
        Timer,        
        Manual,           
        Eco,         
        Frost,           
        Boost,         
        Standby

    }
}

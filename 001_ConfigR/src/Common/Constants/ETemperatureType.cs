namespace ConfigR.Common.Constants
{
    public enum ETemperatureType : byte
    {
        /// <summary>
        /// Fahrenheit is 0 here, while ETemperatureUnit has Celsius as 0; do not cast between the
        /// two.
        /// </summary>
        Fahrenheit = (byte)0x00,
        Celsius = (byte)0x01
    }
}

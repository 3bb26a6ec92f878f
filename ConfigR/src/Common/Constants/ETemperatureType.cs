/*
 * Byte-sized unit code where Fahrenheit is 0 and Celsius is 1.
 */
namespace ConfigR.Common.Constants
{
    public enum ETemperatureType : byte
    {
        Fahrenheit = 0x00,
        Celsius = 0x01
    }
}

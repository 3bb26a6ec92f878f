/*
 * Celsius is 0 here, the reverse of ETemperatureType, so casting between the two swaps the unit.
 */
namespace ConfigR.Common.Constants
{
    public enum ETemperatureUnit
    {
        Celsius = 0x0,
        Fahrenheit = 0x1
    }
}

/*
 * Numbers days in a byte from Monday as 0 to Sunday as 6, whereas System.DayOfWeek has Sunday as
 * 0, so a direct cast between them shifts the day.
 */
namespace ConfigR.Common.Constants
{
    public enum EDayOfWeek: byte
    {
        Monday = 0,                 // 0000 0000 b0
        Tuesday = 1,                // 0000 0001 b1
        Wednesday = 0x02,           // 0000 0010 b2
        Thursday = 0x03,            // 0000 0011 b3
        Friday = 0x04,              // 0000 0100 b4
        Saturday = 0x05,            // 0000 0101 b5
        Sunday = 0x06,              // 0000 0110 b6
    }
}

/*
 * OTA target selector starting at 1, so the default value 0 has no name.
 */
namespace ConfigR.Common.Constants
{
    public enum OTAMode
    {
        UI = 1,
        ACC = 2
    }
}

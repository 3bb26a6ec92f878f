/*
 * Names the three firmware update methods: standard, fast-and-safe and fast.
 */
namespace ConfigR.Common.Constants
{
    public enum EFirmwareUpdateType
    {
        Standard,
        FastAndSafe,
        Fast
    }
}

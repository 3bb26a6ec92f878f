/*
 * Runback durations: values 0 to 6 give 30 to 480 minutes, while 180 minutes has its own value,
 * 0x12 (18).
 */
namespace ConfigR.Common.Constants
{
    public enum ERunbackParamTime
    {              
        ThirtyMins = 0,
        SixtyMins = 0x1,
        NinetyMins = 0x2,
        OneTwentyMins = 0x3,
        TwoFortyMins = 0x4,
        ThreeSixtyMins = 0x5,
        FourEightyMins= 0x6,
        OneEightyMins = 0x12,
    }
}

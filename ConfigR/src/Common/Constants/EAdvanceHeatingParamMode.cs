/*
 * Lists the boost setting values with explicit numbers. Off and On are 0 and 1, the hour boosts
 * run 2 to 5, the Ah group runs 12 to 15, and a further hour series starts at 129 (0x81).
 */
using System;

namespace ConfigR.Common.Constants
{
    /// <summary>
    /// Maps to the development specification
    /// Appendix A: HeaterUI Parameters – 0x100D Boost
    /// </summary>
    public enum EAdvanceHeatingParamMode
    {
        Off = 0,
        On = 0x01,

        // [Boost options] 
        OneHourBoost = 0x02,
        TwoHourBoost = 0x03,
        ThreeHourBoost = 0x04,
        FourHourBoost = 0x05,

        /// <summary>
        /// Obsolete makes the compiler warn wherever AutoBoost is used, but the value 6 stays
        /// defined and can still be cast to or from.
        /// </summary>
        [Obsolete]
        AutoBoost = 0x06,

        AhOneHourBoost = 0x0C,  //12
        AhTwoHourBoost = 0x0D,
        AhThreeHourBoost = 0x0E,
        AhFourHourBoost = 0x0F, //15

        OneHourBoost1 = 0x81,   //129
        TwoHourBoost1 = 0x82,
        ThreeHourBoost1 = 0x83,
        FourHourBoost1 = 0x84,
        FiveHourBoost1 = 0x86,
        SixHourBoost1 = 0x87,
        SevenHourBoost1 = 0x88,
        EightHourBoost1 = 0x89,
        NineHourBoost1 = 0x8A,
        TenHourBoost1 = 0x8B,
        ElevenHourBoost1 = 0x8C,
        TwelveHourBoost1 = 0x8D //141
    }
}

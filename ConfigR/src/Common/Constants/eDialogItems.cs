/*
 * Identifies dialog choices and actions, numbered implicitly from RemoveProduct at 0. No value is
 * explicit, so inserting a member shifts every later number. Names such as Boost and Eco also
 * appear in other enums, but those members are distinct types with different numbers.
 */
namespace ConfigR.Common.Constants
{
    public enum eDialogItems
    {
        RemoveProduct,
        AddNewProduct,
        Claim,
        SelectAll,
        OnlyProductConfiguration,
        OnlyProductSchedules,
        ProductConfigurationAndSchedules,
        /// <summary>
        /// ZeroHours to SevenHours take the values 7 to 14, so the hour count equals the value
        /// minus 7 only while the members above stay unchanged.
        /// </summary>
        ZeroHours,
        OneHours,
        TwoHours,
        ThreeHours,
        FourHours,
        FiveHours,
        SixHours,
        SevenHours,
        OverrideConfigurationWithProfile,
        RenameProduct,
        UnlinkFromWallController,
        SaveConfigurationAsProfile,
        DeleteProfiles,
        ApplyProfileToConnectedProduct,
        RenameProfile,
        EditProfile,
        MakeACopy,
        ChargeOff,
        ChargeAuto,
        EightyPercentAc,
        SeventyTwoPercentAc,
        StorageOnly,
        StorageWithSupplementalElement,

        UserTimer,
        HomeAllDay,
        OutAllDay,
        EditSchedule,
        ResetSchedule,
        ThirtyMins,

        Fahrenheit,
        Celsius,
        Timer,
        Away,
        Frost,
        Eco,
        Manual,
        Release,
        LinkToWallController,
        DeselectAll,
        DeleteProfile,
        Boost,
        ViewProfile,
        ViewSchedule,
        UnlinkFromWallControllerConfirmation,
        UpdateFirmware,

        PowerLoading,
        ChangePhoneNumber,
        ChangePassword,
        ForgotPassword,
        ChangeCountry,
        GDUKSupport,
        GDGermanySupport 
    }
}

/*
 * Names the setpoint, limit or offset being edited; its eleven members are numbered 0 to 10 in
 * order.
 */
namespace ConfigR.Common.Constants
{
    public enum eSetTemperatureModes
    {
        Setback,
        Away,
        Boost,
        Manual,
        Eco,
        Frost,
        MaximumSetpoint,
        MinimumSetpoint,
        RoomTemperatureOffset,
        ManualChargePercentage,
        HeatDemandOffset
    }
}

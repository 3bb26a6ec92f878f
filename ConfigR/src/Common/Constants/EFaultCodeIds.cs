/*
 * Names heater fault codes by their numeric value. The codes are sparse and grouped by tens, such
 * as 20 to 22 for thermistors; 0 means no error and 99 unknown. Casting an unlisted number gives
 * an unnamed value.
 */
namespace ConfigR.Common.Constants
{
    public enum EFaultCodeIds
    {
        FAULT_CODE_NO_ERROR = 0,
        FAULT_CODE_THERMISTOR_FAILURE = 20,
        FAULT_CODE_CORE_THERMISTOR_FAILURE = 21,
        FAULT_CODE_LCD_THERMISTOR_FAILURE = 22,
        FAULT_CODE_EXCESSIVEROOMTEMP_FAILURE = 30,
        FAULT_CODE_LCD_OVERHEAT = 32,
        FAULT_CODE_FAN_FAILURE = 34,
        FAULT_CODE_SERIAL_COMM = 40,
        FAULT_CODE_OPENWINDOWDETECTION_FAILURE = 50,
        FAULT_CODE_HEAT_DISABLED = 52,
        FAULT_CODE_TIMELOSS_FAILURE = 53,
        FAULT_CODE_WIRELESSCOMM_FAILURE = 60,
        FAULT_CODE_CCSIGNAL_FAILURE = 62,
        FAULT_CODE_CHARGE_TIMES_FAILURE = 63,
        FAULT_CODE_UNKNOWN = 99
    }
}

/*
 * Enumerates register parameters, numbered from zero in declaration order.
 */
namespace DalneTec.Devices.Lmg
{

    public enum RegisterParam
    {
        IsConnected,
        IsDeviceEnabled,
        Temperature,
        TemperatureFast,
        Alarm1,
        Alarm2,
        IsAlarm1High,
        IsAlarm2High,
        Underrange,
        Overrange,
        CorF,

        /// <summary>
        /// Its value, 11, equals the number of members above it.
        /// </summary>
        Count, // not a real option
    };
}

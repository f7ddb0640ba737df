/*
 * Thermocouple states counted up from OK as 0; NotInUse is an alias that shares NotUsed's value.
 */
namespace DalneTec.Common.Enumerations;

public enum ThermocoupleStatus
{
    OK = 0,
    Warning,
    Alarm,
    Fail,
    NotUsed,
    NoThermocouple,
    NoAlarmPresent,
    Deployed,
    Retracted,
    ProtectionMode,
    NotInUse = NotUsed
}

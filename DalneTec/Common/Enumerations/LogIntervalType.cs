/*
 * Log intervals from Hourly as 0 to Monthly as 3.
 */
namespace DalneTec.Common.Enumerations;

public enum LogIntervalType
{
    Hourly,
    Daily,
    Weekly,
    Monthly
}

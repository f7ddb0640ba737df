/*
 * Report frequencies: daily, weekly and monthly, with Manual as 3.
 */
namespace DalneTec.Common.Enumerations;

public enum ReportFrequency
{
    Daily,
    Weekly,
    Monthly,
    Manual,
}

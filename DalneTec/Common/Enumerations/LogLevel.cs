/*
 * Log levels with All as 0, followed by Fatal, Error and Warn.
 */
namespace DalneTec.Common.Enumerations;

public enum LogLevel
{
    All = 0,
    Fatal,
    Error,
    Warn,
}

using DalneTec.DALTATO.Common;

namespace DalneTec.Common.Settings;

/// <summary>
/// When a logging group samples: all data, at a time interval, or while a trigger condition holds.
/// </summary>
public class LoggingStrategyConfiguration
{
    public DataLoggingStrategyEnum StrategyType { get; set; }
    public string ConditionID { get; set; }
    public TimeSpan TimeInterval { get; set; }
}

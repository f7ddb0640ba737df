using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// How values are shown and alarms are sounded.
/// </summary>
public class DisplaySettings
{
    public TemperatureUnits TemperatureUnits { get; set; } = TemperatureUnits.C;
    public AlarmBeepStatus AlarmBeepStatus { get; set; }
    public string AudioFilePath { get; set; }
}

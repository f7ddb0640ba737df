/*
 * Camera settings tab identifiers, implicitly numbered 0 to 4, with None last.
 */
namespace DalneTec.Common.Enumerations;

public enum CameraUISettings
{
    SettingsTab,
    NetworkTab,
    AlarmsTab,
    AdvancedTab,
    None
}

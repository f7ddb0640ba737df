/*
 * Holds one IO module's connection, state and pin mapping as settable values; the two pin arrays
 * are null until they are assigned.
 */
namespace DalneTec.Common.Settings;

/// <summary>
/// One configured IO module.
/// </summary>
public class IOManagerModuleSettings
{
    public int Type { get; set; }
    public string IPAddress { get; set; }
    public int Port { get; set; }
    public bool DigitalOutState { get; set; }
    public int AnalogueIoRange { get; set; }
    public bool IsEmulated { get; set; }
    public bool IsEnabled { get; set; }
    public int StartPin { get; set; }
    public bool[] IsPinAvailable { get; set; }
    public int[] PinIndices { get; set; }
    public string LoginPassword { get; set; }
    public string ModuleID { get; set; }
}

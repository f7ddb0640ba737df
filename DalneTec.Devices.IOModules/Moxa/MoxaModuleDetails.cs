/*
 * Describes a Moxa module from settings, adding MAC address, login password and analogue range to
 * the base details, and keys it by type and IP.
 */
using DalneTec.Common.Settings;
using DalneTec.Devices.IOModules.Information;

namespace DalneTec.Devices.IOModules.Moxa;
public class MoxaModuleDetails : ModuleDetailsBase, IModuleDetails
{
    #region Public Properties
    public string MacAddress { get; set; }

    public string LoginPassword { get; set; }= string.Empty;
    /// <summary>
    /// Two modules with the same type and IP get the same ID.
    /// </summary>
    public string UniqueId => $"{Type}_{IpAddress}";

    public int AnalogueIoRange { get; set; }

    #endregion

    #region Public Methods

    public override string ToString() => $"{Name}, {IpAddress}, {MacAddress}, {IsEmulated}";
    public override void CopyFromSettings(IOManagerModuleSettings settings)
    {
        // Base fields are copied first, then the Moxa-only values.
        base.CopyFromSettings(settings);
        LoginPassword = settings.LoginPassword;
        AnalogueIoRange = settings.AnalogueIoRange;
    }
    #endregion
}

using DalneTec.Common.Settings;

namespace DalneTec.Devices.IOModules.Information;

/// <summary>
/// Describe all the features of an IO device.
/// </summary>
public interface IModuleDetails
{
    /// <summary>
    /// Gets / Sets the module type. 
    /// </summary>
    ModuleType Type { get; set; }
    
    /// <summary>
    /// Gets / Sets module's name. 
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Get / Sets the module IP address.
    /// </summary>
    System.Net.IPAddress IpAddress { get; set; }

    /// <summary>
    /// Gets / Sets whether the module is emulated or a real module.
    /// </summary>
    bool IsEmulated { get; set; }

    /// <summary>
    /// Get the module unique Id.
    /// </summary>
    string UniqueId { get; }

    /// <summary>
    /// Gets the number of channels this IO module has.
    /// </summary>
    ChannelCount GetChannelCount();

    /// <summary>
    /// Copy the settings from the settings data.
    /// </summary>
    /// <param name="settings"> The settings holding the settings for the module. </param>
    void CopyFromSettings(IOManagerModuleSettings settings);
}

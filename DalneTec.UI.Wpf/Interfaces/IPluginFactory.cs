/*
 * Builds the plugins for a video display from its display settings and device configuration.
 */
using System.Collections.Generic;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.DisplaySettings;

namespace DalneTec.UI.Wpf.Interfaces;

public interface IPluginFactory
{
    IEnumerable<IVideoDisplayPlugin> CreatePlugins(VideoDisplayControlSettingsBase displaySettings, DeviceConfiguration deviceConfiguration);
}

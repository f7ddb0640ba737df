/*
 * Gives a plugin the host display's device name, settings, drawing layers and frames. A plugin
 * reaches these through its PluginHost property.
 */
using DalneTec.Common.Imaging;
using DalneTec.UI.Wpf.D2D;
using DalneTec.UI.Wpf.DisplaySettings;

namespace DalneTec.UI.Wpf.Interfaces;

/// <summary>
/// Provides access to external tools interface.
/// </summary>
public interface IVideoDisplayPluginHost
{
    string DeviceName { get; }

    VideoDisplayControlSettingsBase DisplaySettings { get; }

    ID2DLayerCollection DisplayLayers { get; }

    /// <summary>
    /// Registers a further plugin with this host.
    /// </summary>
    void AddPlugin(IVideoDisplayPlugin plugin);

    bool DisableVideoReceiver { get; set; }

    ImageFrame CurrentFrame { get; }
    /// <summary>
    /// Passes a frame to the host, which CurrentFrame then exposes.
    /// </summary>
    void PushImageFrame(ImageFrame frame);
}

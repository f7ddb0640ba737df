using System;
using System.Windows.Controls;
using System.Windows.Media;
using DalneTec.Common.Imaging;

namespace DalneTec.UI.Wpf.Interfaces;

/// <summary>
/// Decides where on the GUI the plugin content is placed
/// </summary>
public enum PluginContentLocation
{
    /// <summary>
    /// None is member zero, the default location.
    /// </summary>
    None,

    RightFloating,

    RightFullHeight,

    Right,

    Bottom
}

/// <summary>
/// An interface provided to allow plugins to pull actions and data from the Video display.
/// </summary>
public interface IVideoDisplayPlugin : IDisposable
{
    /// <summary>
    /// Members a video display plugin exposes for its toolbar icon and content.
    /// </summary>
    Visual ToolbarIcon { get; }
    string IconToolTip { get; }
    PluginContentLocation ContentLocation { get; }
    Control PluginContent { get; }

    bool IsIconChecked { get; set; }
    bool IsIconVisible { get; set; }
    bool IsIconEnabled { get; set; }

    /// <summary>
    /// Settable so the host can attach itself to the plugin.
    /// </summary>
    IVideoDisplayPluginHost PluginHost { get; set; }
    /// <summary>
    /// Receives each new image frame from the display.
    /// </summary>
    void OnNewFrame(ImageFrame frame);
}

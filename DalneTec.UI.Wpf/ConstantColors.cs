using System.Windows.Media;

namespace DalneTec.UI.Wpf;

/// <summary>
/// The fixed colours of the glass furnace overlays: the batch overlay and the target, batch and marker lines.
/// </summary>
public static class ConstantColors
{
    public static readonly Color OverlayColor = Colors.Lime;
    public static readonly Color TargetlineColor = Colors.Red;
    public static readonly Color BatchlineColor = Colors.Orange;
    public static readonly Color MarkerlineColor = Colors.Yellow;
}

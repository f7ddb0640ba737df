/*
 * Names four legends as plain members without explicit values.
 */
namespace DalneTec.UI.Wpf.ViewModels.Glass;

public enum LegendName
{
    Left,
    Right,
    BatchPercent,
    BatchLineSeries
}

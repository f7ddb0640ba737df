/*
 * Lets a tile view read or set whether it is maximized.
 */
namespace DalneTec.UI.Wpf.ViewModels;

public interface ITileView
{
    bool IsMaximized { get; set; }
}

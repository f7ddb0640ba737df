/*
 * Lists the history views: Batch, Camera, or both together.
 */
using Prism.Events;

namespace DalneTec.UI.Wpf.ViewModels.Glass;

public enum HistoryViews
{
    Batch,
    Camera,
    Both
}

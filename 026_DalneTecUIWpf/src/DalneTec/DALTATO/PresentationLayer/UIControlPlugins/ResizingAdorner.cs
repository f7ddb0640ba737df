using System.Windows;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// The DALTATO name of the resizing adorner.
    /// </summary>
    public class ResizingAdorner : DalneTec.UI.Wpf.HelperClasses.ResizingAdorner
    {
        public ResizingAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }
    }
}

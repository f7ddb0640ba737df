/*
 * An adorner that keeps its own visual children in a collection and arranges itself at the size it
 * is given.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.HelperClasses;

public class ResizingAdorner : Adorner
{
    // Visual container for adorner elements
    private VisualCollection _visualChildren;

    public ResizingAdorner(UIElement adornedElement)
        : base(adornedElement)
    {
        _visualChildren = new VisualCollection(this);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        return finalSize;
    }

    // Layout and resizing methods
    protected override int VisualChildrenCount => _visualChildren.Count;

    /// <summary>
    /// GetVisualChild and VisualChildrenCount both read _visualChildren, so WPF sees a consistent
    /// child list.
    /// </summary>
    protected override Visual GetVisualChild(int index)
    {
        return _visualChildren[index];
    }
}

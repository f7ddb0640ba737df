// Plain stand-in for Telerik UI for WPF (RadDocking), not the vendor's code.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Docking;

namespace Telerik.Windows.Controls.Docking
{
    public enum DockState
    {
        DockedLeft,
        DockedRight,
        DockedTop,
        DockedBottom,
        FloatingDockable,
        FloatingOnly
    }

    public class StateChangeEventArgs : RadRoutedEventArgs
    {
        public IEnumerable<RadPane> Panes { get; set; }
    }

    public class PreviewShowCompassEventArgs : RadRoutedEventArgs
    {
        public Control Compass { get; set; }
    }

    public class ElementCreatedEventArgs : RadRoutedEventArgs
    {
        public DependencyObject CreatedElement { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>Panes in groups, laid out by split containers; layouts are not saved.</summary>
    public class RadDocking : ContentControl
    {
        public static readonly DependencyProperty SerializationTagProperty =
            DependencyProperty.RegisterAttached("SerializationTag", typeof(string), typeof(RadDocking));

        public object DocumentHost
        {
            get => Content;
            set => Content = value;
        }

        public IEnumerable<RadPane> Panes => Descendants(this).OfType<RadPane>();

        public event EventHandler<PreviewShowCompassEventArgs> PreviewShowCompass;

        public event EventHandler<StateChangeEventArgs> Close;

        public event EventHandler<RadRoutedEventArgs> PaneStateChange;

        public event EventHandler<ElementCreatedEventArgs> PaneGroupCreated;

        public static string GetSerializationTag(DependencyObject obj) => (string)obj.GetValue(SerializationTagProperty);

        public static void SetSerializationTag(DependencyObject obj, string value) => obj.SetValue(SerializationTagProperty, value);

        public void LoadLayout(Stream source)
        {
        }

        public void SaveLayout(Stream destination)
        {
        }

        private static IEnumerable<object> Descendants(object parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent as DependencyObject ?? new DependencyObject()))
            {
                yield return child;
                foreach (object descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }
    }

    public class RadSplitContainer : ItemsControl
    {
        public DockState InitialPosition { get; set; }
    }

    public class RadPaneGroup : TabControl
    {
        public IEnumerable<RadPane> EnumeratePanes() => Items.OfType<RadPane>();
    }

    public class RadPane : TabItem
    {
        public bool IsHidden { get; set; }

        public bool CanFloat { get; set; }

        public bool CanUserPin { get; set; }

        public bool CanUserClose { get; set; }

        public object Title { get; set; }

        public RadPaneGroup PaneGroup => Parent as RadPaneGroup;

        public void MakeFloatingDockable()
        {
        }

        public void RemoveFromParent() => (Parent as ItemsControl)?.Items.Remove(this);
    }
}

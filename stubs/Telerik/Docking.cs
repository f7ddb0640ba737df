// Plain stand-in for Telerik UI for WPF (RadDocking), not the vendor's code.
using System.IO;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Docking;

namespace Telerik.Windows.Controls.Docking
{
    public enum DockState
    {
        DockedRight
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
    /// <summary>Split containers docked around the document host.</summary>
    public class RadDocking : DockPanel
    {
        private object _documentHost;

        public static readonly DependencyProperty SerializationTagProperty =
            DependencyProperty.RegisterAttached("SerializationTag", typeof(string), typeof(RadDocking));

        public object DocumentHost
        {
            get => _documentHost;
            set
            {
                _documentHost = value;
                Children.Add((UIElement)value);
            }
        }

        public IEnumerable<RadPane> Panes => Descendants(this).OfType<RadPane>();

        /// <summary>
        /// These events are never raised in this stub.
        /// </summary>
        public event EventHandler<PreviewShowCompassEventArgs> PreviewShowCompass;

        public event EventHandler<StateChangeEventArgs> Close;

        public event EventHandler<RadRoutedEventArgs> PaneStateChange;

        public event EventHandler<ElementCreatedEventArgs> PaneGroupCreated;

        public static string GetSerializationTag(DependencyObject obj) => (string)obj.GetValue(SerializationTagProperty);

        public static void SetSerializationTag(DependencyObject obj, string value) => obj.SetValue(SerializationTagProperty, value);

        /// <summary>Adds the saved panes, with their tags and headers, to the first pane group.</summary>
        public void LoadLayout(Stream source)
        {
            // Only panes are restored, all into the first pane group, with no places or states;
            // RadDocking rebuilds the whole saved layout of split containers, groups and panes.
            var group = Descendants(this).OfType<RadPaneGroup>().FirstOrDefault();
            foreach (XElement saved in XElement.Load(source).Elements(nameof(RadPane)))
            {
                var pane = new RadPane { Header = (string)saved.Attribute("Header") };
                SetSerializationTag(pane, (string)saved.Attribute("SerializationTag"));
                group?.Items.Add(pane);
            }
        }

        /// <summary>Writes the panes' tags and headers.</summary>
        public void SaveLayout(Stream destination) =>
            new XElement(nameof(RadDocking), Panes.Select(pane => new XElement(nameof(RadPane),
                GetSerializationTag(pane) is string tag ? new XAttribute("SerializationTag", tag) : null,
                pane.Header is object header ? new XAttribute("Header", header) : null))).Save(destination);

        private static IEnumerable<object> Descendants(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                yield return child;
                if (child is DependencyObject element)
                {
                    foreach (object descendant in Descendants(element))
                    {
                        yield return descendant;
                    }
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
        public bool IsHidden
        {
            get => Visibility != Visibility.Visible;
            set => Visibility = value ? Visibility.Collapsed : Visibility.Visible;
        }

        public bool CanFloat { get; set; }

        public bool CanUserPin { get; set; }

        public bool CanUserClose { get; set; }

        public object Title { get; set; }

        public RadPaneGroup PaneGroup => Parent as RadPaneGroup;

        /// <summary>
        /// Empty in this stub, while RadDocking turns the pane into a floating window that can be
        /// docked again.
        /// </summary>
        public void MakeFloatingDockable()
        {
        }

        public void RemoveFromParent() => (Parent as ItemsControl)?.Items.Remove(this);
    }
}

// Plain stand-in for Telerik UI for WPF (RadDiagram), not the vendor's code.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Diagrams.Core
{
    public interface IDiagramItem
    {
        object Content { get; set; }
    }

    public interface IConnection : IDiagramItem
    {
        Point StartPoint { get; set; }

        Point EndPoint { get; set; }
    }

    public interface IGraph
    {
        IGraphSource GraphSource { get; }
    }

    public interface IGraphSource
    {
        IEnumerable Items { get; }
    }

    internal interface IRemovableGraphSource
    {
        void Remove(object item);
    }

    public class PropertyEventArgs<T> : EventArgs
    {
        public PropertyEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }

    public class PointerArgs
    {
        public Point TransformedPoint { get; set; }
    }

    public class KeyArgs
    {
    }

    public interface ITool
    {
        string Name { get; }

        bool IsActive { get; set; }

        void DeactivateTool();
    }

    public interface IMouseListener
    {
        bool MouseDown(PointerArgs e);

        bool MouseMove(PointerArgs e);

        bool MouseUp(PointerArgs e);

        bool MouseDoubleClick(PointerArgs e);
    }

    public interface IKeyboardListener
    {
        bool KeyDown(KeyArgs key);

        bool KeyUp(KeyArgs key);
    }

    public interface IToolService
    {
        ITool ActiveTool { get; }
    }

    /// <summary>Keeps the tools of a diagram; one of them is active at a time.</summary>
    public class ToolService : IToolService
    {
        private readonly IGraph _graph;

        public ToolService(IGraph graph)
        {
            _graph = graph;
            // Only the pointer tool is listed in this stub, so ActivateTool with any other name
            // deactivates the current tool and returns null; RadDiagram's own tool service also
            // holds panning, connection, text and drawing tools.
            ToolList.Add(new PointerTool());
        }

        public List<ITool> ToolList { get; } = new List<ITool>();

        public ITool ActiveTool { get; private set; }

        public ITool ActivateTool(string name)
        {
            ActiveTool?.DeactivateTool();
            ActiveTool = ToolList.FirstOrDefault(t => t.Name == name);
            if (ActiveTool is ToolBase tool)
            {
                tool.Graph = _graph;
                tool.ToolService = this;
            }
            if (ActiveTool != null)
            {
                ActiveTool.IsActive = true;
            }
            return ActiveTool;
        }
    }

    public class PointerTool : ToolBase
    {
        public PointerTool()
            : base("Pointer Tool")
        {
        }
    }

    public static class DiagramConstants
    {
        public static double MaximumZoom { get; set; } = 5d;
    }

    public abstract class ToolBase : ITool
    {
        private bool _isActive;

        protected ToolBase(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                if (value)
                {
                    OnActivated();
                }
                else
                {
                    OnDeactivated();
                }
            }
        }

        public IGraph Graph { get; set; }

        public IToolService ToolService { get; set; }

        public void DeactivateTool() => IsActive = false;

        protected Point? InitialPoint { get; set; }

        protected virtual void OnActivated()
        {
        }

        protected virtual void OnDeactivated()
        {
        }
    }

    public enum ManipulationPointType
    {
        StartPoint,
        EndPoint,
        Connection,
        First,
        Last,
        Intermediate
    }

    public interface IManipulationPoint
    {
        ManipulationPointType Type { get; }
    }

    public class ManipulationEventArgs : EventArgs
    {
        public IConnection Connection { get; set; }

        public IManipulationPoint ManipulationPoint { get; set; }

        public Point CurrentPosition { get; set; }

        public bool Cancel { get; set; }
    }

    public interface IManipulationPointService
    {
    }

    public class ManipulationPointService : IManipulationPointService
    {
        public int PointIndex { get; set; }

        /// <summary>
        /// This event is never raised in this stub.
        /// </summary>
        public event EventHandler<ManipulationEventArgs> ManipulationCompleted;
    }

    public interface IDraggingService
    {
    }

    public class DraggingService : IDraggingService
    {
        public DraggingService(IGraph graph)
        {
            Graph = graph;
        }

        protected IGraph Graph { get; }
    }

    public static class RadDiagramServices
    {
        // An extension, not a member, so that ServiceLocator inside a derived diagram still names the service locator type.
        extension(Telerik.Windows.Controls.RadDiagram diagram)
        {
            public DiagramServiceLocator ServiceLocator => diagram.Services;
        }
    }

    public static class EnumerableExtensions
    {
        public static void RemoveLast<T>(this IList<T> list) => list.RemoveAt(list.Count - 1);
    }

    /// <summary>Holds the services of one diagram by their interface type.</summary>
    public class DiagramServiceLocator
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public void Register<T>(T service) => _services[typeof(T)] = service;

        public T GetService<T>() => _services.TryGetValue(typeof(T), out var service) ? (T)service : default;
    }
}

namespace Telerik.Windows.Controls.Diagrams
{
    public class RadDiagramItem : ContentControl, IDiagramItem
    {
    }

    public class DiagramItemsEventArgs : RoutedEventArgs
    {
        public IEnumerable<IDiagramItem> Items { get; set; }
    }

    public class ResizeRoutedEventArgs : DiagramItemsEventArgs
    {
    }

    public class RotateRoutedEventArgs : DiagramItemsEventArgs
    {
    }

    public class DragRoutedEventArgs : DiagramItemsEventArgs
    {
    }

    public enum CommonShapeType
    {
        RectangleShape,
        EllipseShape
    }

    public static class ShapeFactory
    {
        /// <summary>
        /// Both shapes are unit size, and every type but the ellipse gives a rectangle; this stub's
        /// enum has only two shape types, far fewer than Telerik's.
        /// </summary>
        public static Geometry GetShapeGeometry(CommonShapeType shapeType) => shapeType == CommonShapeType.EllipseShape
            ? new EllipseGeometry(new Rect(0, 0, 1, 1))
            : new RectangleGeometry(new Rect(0, 0, 1, 1));
    }
}

namespace Telerik.Windows.Controls.Diagrams.Extensions.ViewModels
{
    public class ItemViewModelBase : ViewModelBase
    {
        public Point Position { get; set; }

        public bool IsSelected { get; set; }
    }

    public class NodeViewModelBase : ItemViewModelBase
    {
        public double Width { get; set; }

        public double Height { get; set; }

        public double RotationAngle { get; set; }
    }

    public class LinkViewModelBase<T> : ItemViewModelBase
        where T : NodeViewModelBase
    {
    }

    public class GraphSourceBase<TNode, TLink> : IGraphSource, IRemovableGraphSource
    {
        public ObservableCollection<TNode> InternalItems { get; } = new ObservableCollection<TNode>();

        public ObservableCollection<TLink> InternalLinks { get; } = new ObservableCollection<TLink>();

        public IEnumerable Items => InternalItems;

        public virtual void AddNode(TNode node) => InternalItems.Add(node);

        public virtual void AddLink(TLink link) => InternalLinks.Add(link);

        public virtual bool RemoveItem(TNode node) => InternalItems.Remove(node);

        public virtual bool RemoveLink(TLink link) => InternalLinks.Remove(link);

        void IRemovableGraphSource.Remove(object item) => _ = item is TNode node ? RemoveItem(node) : item is TLink link && RemoveLink(link);
    }

    public class ObservableGraphSourceBase<TNode, TLink> : GraphSourceBase<TNode, TLink>
    {
    }
}

namespace Telerik.Windows.Controls
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);
    }

    public class RadDiagram : ItemsControl, IGraph
    {
        public static readonly DependencyProperty GraphSourceProperty =
            DependencyProperty.Register(nameof(GraphSource), typeof(IGraphSource), typeof(RadDiagram));

        public IGraphSource GraphSource
        {
            get => (IGraphSource)GetValue(GraphSourceProperty);
            set => SetValue(GraphSourceProperty, value);
        }

        public RadDiagram()
        {
            Services.Register<IToolService>(new ToolService(this));
            Services.Register<IManipulationPointService>(new ManipulationPointService());
        }

        internal DiagramServiceLocator Services { get; } = new DiagramServiceLocator();

        /// <summary>
        /// None of the diagram's events is raised in this stub, while RadDiagram raises them as the
        /// viewport, the selection or the items change.
        /// </summary>
        public event EventHandler<PropertyEventArgs<Rect>> ViewportChanged;

        public object SelectedItem { get; set; }

        /// <summary>
        /// Selection holds at most one item in this stub, while RadDiagram lets several items be
        /// selected at once.
        /// </summary>
        public IEnumerable<object> SelectedItems => SelectedItem == null ? Enumerable.Empty<object>() : new[] { SelectedItem };

        public event SelectionChangedEventHandler PreviewSelectionChanged;

        public event SelectionChangedEventHandler SelectionChanged;

        public event EventHandler<ResizeRoutedEventArgs> Resize;

        public event EventHandler<RotateRoutedEventArgs> Rotate;

        public event EventHandler<DragRoutedEventArgs> Drag;

        /// <summary>
        /// Empty in this stub, while RadDiagram scrolls and zooms so that the given bounds come
        /// into view.
        /// </summary>
        public void BringIntoView(Rect bounds, bool animate)
        {
        }

        /// <summary>
        /// Removes only the single selected item from the graph source, while RadDiagram deletes
        /// every selected item.
        /// </summary>
        public void Delete()
        {
            (GraphSource as IRemovableGraphSource)?.Remove(SelectedItem);
            SelectedItem = null;
        }

        /// <summary>
        /// Only left-button down, move and up reach the active tool in this stub; double clicks and
        /// keys are not passed on, unlike RadDiagram.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) => ToTool(e, (tool, args) => tool.MouseDown(args));

        protected override void OnMouseMove(MouseEventArgs e) => ToTool(e, (tool, args) => tool.MouseMove(args));

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) => ToTool(e, (tool, args) => tool.MouseUp(args));

        private void ToTool(MouseEventArgs e, Func<IMouseListener, PointerArgs, bool> send)
        {
            if (Services.GetService<IToolService>()?.ActiveTool is IMouseListener tool)
            {
                e.Handled = send(tool, new PointerArgs { TransformedPoint = e.GetPosition(this) });
            }
        }

    }

    public class RadDiagramConnection : RadDiagramItem, IConnection
    {
        public List<Point> ConnectionPoints { get; } = new List<Point>();

        public void AddConnectionPoint(Point point) => ConnectionPoints.Add(point);

        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }
    }
}

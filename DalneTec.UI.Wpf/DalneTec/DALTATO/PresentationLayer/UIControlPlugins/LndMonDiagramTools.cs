/*
 * Attached properties copy start, end and intermediate points from bindings onto a
 * RadDiagramConnection, and a set of diagram tools turns mouse input into region-of-interest
 * shapes on a diagram whose GraphSource is a RoiGraphSource. The line, rectangle and ellipse tools
 * share one flow: the first MouseDown creates a small shape and hands it to source.AddRoi,
 * MouseMove resizes it, and the next MouseDown adds its region to RoiConfiguration, raises
 * ShapeComplete and clears the pending shape. The point tool finishes in a single click, and the
 * polyline tool collects a bend point per click and finishes on double click. The file also holds
 * display tag constants, a zone brush palette and a property name/value holder.
 */
using DalneTec.Common.Roi;
using DalneTec.UI.Wpf.AOI;
using DalneTec.UI.Wpf.Converters;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// The three attached properties act only on RadDiagramConnection targets; on any other object
    /// the value is stored but the change callbacks do nothing.
    /// </summary>
    public class DiagramUtilities
    {
		#region Angle Connection Point

		/// <summary>
		/// Identifies the ConnectionPoints attached dependency property.
		/// </summary>
		public static readonly DependencyProperty ConnectionPointsProperty = DependencyProperty.RegisterAttached("ConnectionPoints", typeof(ObservableCollection<Point>), typeof(DiagramUtilities), new PropertyMetadata(null, new PropertyChangedCallback(OnConnectionPointsChanged)));


		/// <summary>
		/// The get and set pair lets XAML attach and bind the property; its default is null, so the
		/// callback first runs when a collection is assigned.
		/// </summary>
		public static ObservableCollection<Point> GetConnectionPoints(DependencyObject obj)
		{
			return (ObservableCollection<Point>)obj.GetValue(ConnectionPointsProperty);
		}

		public static void SetConnectionPoints(DependencyObject obj, ObservableCollection<Point> value)
		{
			obj.SetValue(ConnectionPointsProperty, value);
		}

		/// <summary>
		/// Identifies the StartPoint attached dependency property.
		/// </summary>
		public static readonly DependencyProperty StartPointProperty = DependencyProperty.RegisterAttached("StartPoint", typeof(Point), typeof(DiagramUtilities), new PropertyMetadata(default(Point), new PropertyChangedCallback(OnStartPointChanged)));


		public static Point GetStartPoint(DependencyObject obj)
		{
			return (Point)obj.GetValue(StartPointProperty);
		}

		public static void SetStartPoint(DependencyObject obj, Point value)
		{
			obj.SetValue(StartPointProperty, value);
		}

        /// <summary>
        /// Identifies the EndPoint attached dependency property.
        /// </summary>
        public static readonly DependencyProperty EndPointProperty = DependencyProperty.RegisterAttached("EndPoint", typeof(Point), typeof(DiagramUtilities), new PropertyMetadata(default(Point), new PropertyChangedCallback(OnEndPointChanged)));


		public static Point GetEndPoint(DependencyObject obj)
		{
			return (Point)obj.GetValue(EndPointProperty);
		}

		public static void SetEndPoint(DependencyObject obj, Point value)
		{
			obj.SetValue(EndPointProperty, value);
		}

		#endregion

		/// <summary>
		/// Each point of the newly assigned collection is copied onto the connection; changes made
		/// later to that same collection are forwarded by OnCollectionChanged.
		/// </summary>
		private static void OnConnectionPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
             RadDiagramConnection connection = d as RadDiagramConnection;
             ObservableCollection<Point> points = e.NewValue as ObservableCollection<Point>;

             if (connection != null && points != null)
             {
                  foreach (Point point in points)
                  {
                       connection.AddConnectionPoint(point);
                  }

                  // The lambda captures the connection, so the collection keeps it referenced for
                  // as long as this handler stays subscribed.
                  points.CollectionChanged += (s, args) => OnCollectionChanged(connection, args);
             }
		}

		/// <summary>
		/// Only Add and Remove are forwarded; Replace, Move and Reset notifications leave the
		/// connection's points unchanged.
		/// </summary>
		private static void OnCollectionChanged(RadDiagramConnection connection, NotifyCollectionChangedEventArgs args)
		{
             if (args.Action == NotifyCollectionChangedAction.Add)
             {
                  foreach (Point item in args.NewItems)
                  {
                       connection.ConnectionPoints.Add(item);
                  }
             }
             else if (args.Action == NotifyCollectionChangedAction.Remove)
             {
                  foreach (Point item in args.OldItems)
                  {
                       connection.ConnectionPoints.Remove(item);
                  }
             }
		}

        /// <summary>
        /// The default is default(Point), which is (0,0), so assigning (0,0) as the first value is
        /// not a change and does not reach the connection.
        /// </summary>
        private static void OnStartPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
             RadDiagramConnection connection = d as RadDiagramConnection;

             if (connection != null)
             {
                  // The cast cannot fail for a set value because the property is registered with
                  // type Point.
                  connection.StartPoint = (Point)e.NewValue;
             }
        }

        private static void OnEndPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
             RadDiagramConnection connection = d as RadDiagramConnection;

             if (connection != null)
             {
                  connection.EndPoint = (Point)e.NewValue;
             }
        }
    }

	/// <summary>
	/// Draws a straight line in two clicks: the first press creates a zero-length connection, moves
	/// drag its end point, and the second press commits it.
	/// </summary>
	internal class LineShapeTool : ToolBase, IMouseListener
	{
		public LineShapeTool(string name) : base(name)
		{
			this.Name = name;
		}

		public event EventHandler<ShapeCompleteEventArgs> ShapeComplete;

		public bool MouseDoubleClick(PointerArgs e)
		{
			return false;
		}

		public bool MouseDown(PointerArgs e)
		{
			// The tool reacts only while it is active and is also the tool service's current tool.
			if(IsActive && Equals(ToolService.ActiveTool))
			{
				if(_connection == null)
				{
                    // InitialPoint must be set before AddConnection, which reads it to place both
                    // ends.
                    this.InitialPoint = e.TransformedPoint;

					// AddConnection has already assigned _connection before AddRoi reports
					// failure, so it is cleared here to make the next click start over.
					if(!AddConnection(e))
					{
						_connection = null;

						return false;
					}

					return true;
				}

				// A second press while a line is pending commits it: its region goes into the
				// source's configuration and ShapeComplete carries the connection and this tool's
				// name.
				var source = this.Graph.GraphSource as RoiGraphSource;

				source?.RoiConfiguration.AddRoi(_connection.RegionOfInterest);
				ShapeComplete?.Invoke(this, new ShapeCompleteEventArgs(_connection, Name));

				// Clearing the field makes the next press start a new line rather than commit
				// again.
				_connection = null;

				return true;
			}

			return false;
		}

		/// <summary>
		/// With no line pending this returns false, leaving the move unhandled by this tool.
		/// </summary>
		public bool MouseMove(PointerArgs e)
		{
			if((_connection != null) && IsActive)
			{
				_connection.EndPoint = e.TransformedPoint;

				return true;
			}

			return false;
		}

		public bool MouseUp(PointerArgs e)
		{
			return false;
		}

		/// <summary>
		/// Returns the result of source.AddRoi, or true without creating anything when InitialPoint
		/// is empty or the source is not a RoiGraphSource, in which case _connection stays null.
		/// </summary>
		private bool AddConnection(PointerArgs e)
		{
			if(InitialPoint.HasValue)
			{
				if((Graph.GraphSource is RoiGraphSource source))
				{
					var point = new Point(InitialPoint.Value.X, InitialPoint.Value.Y);
                    // Each region gets a new Guid string as its id, plus the source's next ROI
                    // number and device name.
                    var region = new RegionOfInterest(Guid.NewGuid().ToString(), source.NextRoiNumber, source.DeviceName, RoiType.Line);
					_connection = new RegionOfInterestConnection(region) { StartPoint = point, EndPoint = point };

					return source.AddRoi(_connection);
				}
			}

			return true;
		}

		private RegionOfInterestConnection _connection;
	}

	/// <summary>
	/// Places a round point marker with one click and reports it at once; the keyboard handlers
	/// return false, so keys pass through.
	/// </summary>
	internal class PointShapeTool : ToolBase, IMouseListener, IKeyboardListener
	{
		public PointShapeTool(string name) : base(name)
		{
			this.Name = name;
		}

		public event EventHandler<ShapeCompleteEventArgs> ShapeComplete;

		public bool KeyDown(KeyArgs key)
		{
			return false;
		}

		public bool KeyUp(KeyArgs key)
		{
			return false;
		}

		public bool MouseDoubleClick(PointerArgs e)
		{
			return false;
		}

		public bool MouseDown(PointerArgs e)
		{
			if(IsActive && Equals(ToolService.ActiveTool))
			{
				// The press position is kept in a field because AddPoint takes no arguments.
				_lastPoint = e.TransformedPoint;
				AddPoint();

				return true;
			}

			return false;
		}

		protected override void OnActivated()
		{
			base.OnActivated();
		}

		protected override void OnDeactivated()
		{
			base.OnDeactivated();
		}

		public bool MouseMove(PointerArgs e)
		{
			return false;
		}

		public bool MouseUp(PointerArgs e)
		{
			return false;
		}

		private void AddPoint()
		{
			// If the source is not a RoiGraphSource nothing is created, although MouseDown still
			// returns true.
			var source = this.Graph.GraphSource as RoiGraphSource;
			var graph = (RadDiagram)Graph;

			if(source != null)
			{
				// The marker size is taken from the diagram's ActualWidth through the converter
				// with the "pointSize" parameter, and its result is cast to double.
				var size = (double)VideoWidthToROIScaleConverter.Convert(graph.ActualWidth, typeof(PointShapeTool), "pointSize");
				var region = new RegionOfInterest(Guid.NewGuid().ToString(), source.NextRoiNumber, source.DeviceName, RoiType.Point);
				// Width and Height are equal, so the ellipse is a circle; Convert.ToInt32 rounds
				// half to even, so X of 10.5 becomes 10 and 11.5 becomes 12.
				var shape = new RegionOfInterestShape(region) { Width = size, Height = size, Geometry = ShapeFactory.GetShapeGeometry(CommonShapeType.EllipseShape), Position = new Point(Convert.ToInt32(_lastPoint.X), Convert.ToInt32(_lastPoint.Y)) };

				// This tool adds the shape with AddNode and does not add its region to
				// RoiConfiguration here, unlike the drag tools.
				source.AddNode(shape);

				ShapeComplete?.Invoke(this, new ShapeCompleteEventArgs(shape, Name));
			}
		}

		private Point _lastPoint;
	}

    /// <summary>
    /// Draws a rectangle by press, move and press; unlike the line tool it checks only IsActive,
    /// not whether it is the service's current tool.
    /// </summary>
    internal class RectangleShapeTool : ToolBase, IMouseListener
    {
	    public RectangleShapeTool(string name) : base(name)
	    {
		    Name = name;
	    }

	    public event EventHandler<ShapeCompleteEventArgs> ShapeComplete;

        public bool MouseDoubleClick(PointerArgs e)
	    {
		    return false;
	    }

	    public bool MouseDown(PointerArgs e)
	    {
		    if(IsActive)
		    {
			    if(_currentShape == null)
			    {
				    // _canDraw is raised before AddRectangle so the failure branch can lower it
				    // again.
				    _canDraw = true;
				    InitialPoint = e.TransformedPoint;

				    if(!AddRectangle(e))
				    {
					    _canDraw = false;
					    _currentShape = null;

					    return false;
				    }
			    }
			    else
			    {
				    var source = Graph.GraphSource as RoiGraphSource;
				    source?.RoiConfiguration.AddRoi(_currentShape.RegionOfInterest);

				    _canDraw = false;
				    ShapeComplete?.Invoke(this, new ShapeCompleteEventArgs(_currentShape, Name));

				    _currentShape = null;
			    }

			    // Both the starting press and the committing press report the event as handled.
			    return true;
		    }

		    return false;
	    }

	    public bool MouseMove(PointerArgs e)
	    {
		    if(IsActive)
		    {
			    // _canDraw stays false between shapes, so moves without a pending shape are left
			    // unhandled.
			    if(!_canDraw)
			    {
				    return false;
			    }

			    UpdateSize(e);

			    return true;
		    }

		    return false;
	    }

	    public bool MouseUp(PointerArgs e)
	    {
		    return false;
	    }

        protected override void OnActivated()
	    {
		    base.OnActivated();
	    }

        protected override void OnDeactivated()
	    {
		    base.OnDeactivated();
	    }

        private bool AddRectangle(PointerArgs e)
	    {
		    if(InitialPoint.HasValue)
		    {
			    if(Graph.GraphSource is RoiGraphSource source)
			    {
				    var region = new RegionOfInterest(Guid.NewGuid().ToString(), source.NextRoiNumber, source.DeviceName, RoiType.Rectangle);
                    // The starting shape is 5 by 5, placed half a unit up and left of the press: a
                    // press at (100, 40) gives position (99.5, 39.5).
                    _currentShape = new RegionOfInterestShape(region)
					{
						Width = 5,
						Height = 5,
						Position = new Point(InitialPoint.Value.X - 0.5, InitialPoint.Value.Y - 0.5),
						Geometry = ShapeFactory.GetShapeGeometry(CommonShapeType.RectangleShape)
					};

				    return source.AddRoi(_currentShape);
			    }
		    }

		    return true;
	    }

	    /// <summary>
	    /// Allows dragging in any direction: the position becomes the smaller coordinate on each
	    /// axis and the size the absolute difference. From (100, 40) to (60, 90) gives position
	    /// (60, 40), width 40 and height 50. The first move replaces the 0.5 offset and 5 by 5
	    /// size.
	    /// </summary>
	    private void UpdateSize(PointerArgs e)
	    {
		    if(InitialPoint.HasValue && _currentShape != null)
		    {
				var initialX = InitialPoint.Value.X;
				var initialY = InitialPoint.Value.Y;

			    if(e.TransformedPoint.X < initialX)
			    {
				    initialX = e.TransformedPoint.X;
			    }

			    if(e.TransformedPoint.Y < initialY)
			    {
				    initialY = e.TransformedPoint.Y;
			    }

			    _currentShape.Position = new Point(initialX, initialY);

			    _currentShape.Width = Math.Abs(InitialPoint.Value.X - e.TransformedPoint.X);
			    _currentShape.Height = Math.Abs(InitialPoint.Value.Y - e.TransformedPoint.Y);
		    }
	    }

	    private RegionOfInterestShape _currentShape;
	    private bool _canDraw;
    }

	/// <summary>
	/// Same press, move and press flow as the rectangle tool with ellipse geometry, and it also
	/// moves the shape's label point as the size changes.
	/// </summary>
	internal class EllipseShapeTool : ToolBase, IMouseListener
	{
		public EllipseShapeTool(string name) : base(name)
		{
			this.Name = name;
		}

		public event EventHandler<ShapeCompleteEventArgs> ShapeComplete;

		public bool MouseDoubleClick(PointerArgs e)
		{
			return false;
		}

		public bool MouseDown(PointerArgs e)
		{
			if(IsActive)
			{
				if(_currentShape == null)
				{
					_canDraw = true;
					InitialPoint = e.TransformedPoint;

					if(!AddEllipse(e))
					{
						_canDraw = false;
						_currentShape = null;

						return false;
					}

					return true;
				}

				var source = Graph.GraphSource as RoiGraphSource;
				source?.RoiConfiguration.AddRoi(_currentShape.RegionOfInterest);

				_canDraw = false;
				ShapeComplete?.Invoke(this, new ShapeCompleteEventArgs(_currentShape, Name));
				_currentShape = null;

				return true;
			}

			return false;
		}

		public bool MouseMove(PointerArgs e)
		{
			if(IsActive)
			{
				if(!_canDraw)
				{
					return false;
				}

				UpdateSize(e);

				return true;
			}

			return false;
		}

		public bool MouseUp(PointerArgs e)
		{
			return false;
		}

		protected override void OnActivated()
		{
			base.OnActivated();
		}

		protected override void OnDeactivated()
		{
			base.OnDeactivated();
		}

		private bool AddEllipse(PointerArgs e)
		{
			if(InitialPoint.HasValue)
			{
				if(Graph.GraphSource is RoiGraphSource source)
				{
                    var region = new RegionOfInterest(Guid.NewGuid().ToString(), source.NextRoiNumber, source.DeviceName, RoiType.Ellipse);

					_currentShape = new RegionOfInterestShape(region)
					{
						Width = 5,
						Height = 5,
						Position = new Point(InitialPoint.Value.X - 0.5, InitialPoint.Value.Y - 0.5),
						Geometry = ShapeFactory.GetShapeGeometry(CommonShapeType.EllipseShape)
					};

					return source.AddRoi(_currentShape);
				}
			}

			return true;
		}

		private void UpdateSize(PointerArgs e)
		{
			if(InitialPoint.HasValue && _currentShape != null)
			{
				var initialX = InitialPoint.Value.X;
				var initialY = InitialPoint.Value.Y;

				if(e.TransformedPoint.X < initialX)
				{
					initialX = e.TransformedPoint.X;
				}

				if(e.TransformedPoint.Y < initialY)
				{
					initialY = e.TransformedPoint.Y;
				}

				double width = Math.Abs(InitialPoint.Value.X - e.TransformedPoint.X);
				double height = Math.Abs(InitialPoint.Value.Y - e.TransformedPoint.Y);
                double wMidpoint = width / 2;
                double hMidpoint = height / 2 ;
                // The label point depends on size alone, not position; Math.Cos and Math.Sin take
                // radians, giving factors of about 0.6536 and 0.7568. A width of 100 gives 50 -
                // 32.68 - 10 ≈ 7.32, and a height of 60 gives 30 - 22.70 - 23 ≈ -15.70.
                double WidthLabelPoint = wMidpoint - Math.Abs(wMidpoint * Math.Cos(4)) + (-10);
                double HeightLabelPoint = hMidpoint - Math.Abs(hMidpoint * Math.Sin(4)) + (-23);

                _currentShape.LabelPoint = new Point(WidthLabelPoint, HeightLabelPoint);
                _currentShape.Position = new Point(initialX, initialY);
                _currentShape.Width = width;
                _currentShape.Height = height;
            }
		}

		private RegionOfInterestShape _currentShape;
		private bool _canDraw;
	}

    /// <summary>
    /// Draws a polyline: the first press starts a connection, each further press adds a bend point,
    /// moves drag the end point, and a double click finishes. Its mouse handlers are virtual and
    /// may be overridden.
    /// </summary>
    public class PolylineShapeTool : ToolBase, IMouseListener
    {
        public PolylineShapeTool(string name) : base(name)
        {
            Name = name;
        }

        public event EventHandler<ShapeCompleteEventArgs> ShapeComplete;

        public virtual bool MouseDown(PointerArgs e)
        {
            if (IsActive && Equals(ToolService.ActiveTool))
            {
                if (_connection == null)
                {
                    InitialPoint = e.TransformedPoint;

                    if (!AddConnection(e))
                    {
                        _connection = null;
                        return false;
                    }

                    return true;
                }

                // Each press after the first appends the pointer position as an intermediate
                // connection point.
                _connection.ConnectionPoints.Add(e.TransformedPoint);

                return true;
            }

            return false;
        }

        public virtual bool MouseMove(PointerArgs e)
        {
            if (_connection != null && IsActive)
            {
                _connection.EndPoint = e.TransformedPoint;

                return true;
            }

            return false;
        }

        public virtual bool MouseUp(PointerArgs e)
        {
            return false;
        }

        /// <summary>
        /// Finishes the polyline: the last bend point becomes the end point and is removed from the
        /// list, so with points [A, B] the end becomes B and the list becomes [A]; with no bend
        /// points the end moves to the pointer.
        /// </summary>
        public bool MouseDoubleClick(PointerArgs e)
        {
            if (IsActive && _connection != null)
            {
                if (_connection.ConnectionPoints.Count > 0)
                {
                    _connection.EndPoint = _connection.ConnectionPoints[_connection.ConnectionPoints.Count - 1];
                    _connection.ConnectionPoints.RemoveLast();
                }
                else
                {
                    _connection.EndPoint = e.TransformedPoint;
                }

                var source = Graph.GraphSource as RoiGraphSource;
                // As with the other tools, the region goes into RoiConfiguration only once the
                // shape is finished.
                source?.RoiConfiguration.AddRoi(_connection.RegionOfInterest);
                ShapeComplete?.Invoke(this, new ShapeCompleteEventArgs(_connection, Name));

                _connection = null;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Works like the line tool's AddConnection but creates a Polyline region.
        /// </summary>
        private bool AddConnection(PointerArgs e)
        {
            if (InitialPoint.HasValue)
            {
                if (Graph.GraphSource is RoiGraphSource source)
                {
                    var point = new Point(InitialPoint.Value.X, InitialPoint.Value.Y);
                    var region = new RegionOfInterest(Guid.NewGuid().ToString(), source.NextRoiNumber, source.DeviceName, RoiType.Polyline);
                    _connection = new RegionOfInterestConnection(region) { StartPoint = point, EndPoint = point };

                    return source.AddRoi(_connection);
                }
            }

            return true;
        }

        private RegionOfInterestConnection _connection;
    }

	/// <summary>
	/// String tag values for the display control and a palette of 14 zone brushes in which Green
	/// appears twice, at indexes 2 and 8.
	/// </summary>
	public static class DALTATOLsphdDisplayControlConstants
	{
		public const string TagValue_mm = "mm";
		public const string TagValue_inches = "inches";
		public const string TagValue_Off = "Off";
		public const string TagValue_Average = "Average";
		public const string TagValue_PeakPicking = "PeakPicking";
		public const string TagValue_C = "C";
		public const string TagValue_F = "F";
		public const string TagValue_HotEdge = "HotEdge";
		public const string TagValue_Threshold = "Threshold";
		/// <summary>
		/// readonly fixes only the array reference; its elements and the brushes in them can still
		/// be replaced or changed by any caller.
		/// </summary>
		public static readonly System.Windows.Media.SolidColorBrush[] ControlZoneBrushes = 
		{
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Violet),
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Brown),
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green),
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue),
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow),
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Indigo),
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Pink),
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red),
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green),
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.BlueViolet),
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen),
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Magenta),
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Orange),
			new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightSkyBlue)
		};
	}

	/// <summary>
	/// Plain holder for a control property's name and current value; neither setter raises any
	/// change notification, so bindings will not see later updates.
	/// </summary>
	public class ControlPropertyNameAndValue
	{
		#region Variables

		/// <summary>
		/// Backing fields, read and written only through the two properties below.
		/// </summary>
		private string _propertyName;
		private object _propertyValue;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the control property name.
		/// </summary>
		public string PropertyName
		{
			get
			{
				return this._propertyName;
			}
			set
			{
				this._propertyName = value;
			}
		}

		/// <summary>
		/// Gets current value of the control property.
		/// </summary>
		public object PropertyValue
		{
			get
			{
				return this._propertyValue;
			}
			set
			{
				this._propertyValue = value;
			}
		}

		#endregion
	}
}

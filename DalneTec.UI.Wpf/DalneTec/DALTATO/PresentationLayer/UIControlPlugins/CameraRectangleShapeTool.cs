using DalneTec.UI.Wpf;
using DalneTec.UI.Wpf.AOI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;
using RegionOfInterest = DalneTec.Common.Roi.RegionOfInterest;
using RoiType = DalneTec.Common.Roi.RoiType;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    /// <summary>
    /// The CameraRectangleShapeTool class is derived from the ToolBase class and implements rectangle shape drawing.
    /// </summary>.
    internal class CameraRectangleShapeTool : ToolBase, IMouseListener
    {
        /// <summary>
        /// CurrentShape is the instance of RegionOfInterestShape.
        /// </summary>
        private RegionOfInterestShape _currentShape;

        /// <summary>
        /// CanDraw is used to check whether the shapes can be drawn or not.
        /// </summary>
        private bool _canDraw;

        /// <summary>
        /// Raised on the second click with the finished shape and this tool's name.
        /// </summary>
        public event EventHandler<ShapeCompleteEventArgs> ShapeComplete;

        /// <summary>
        /// The CameraRectangleShapeTool is the parameterized constructor of CameraRectangleShapeTool class.
        /// </summary>
        /// <param name="name">The name of class with namespace.</param>
        public CameraRectangleShapeTool(string name) : base(name)
        {
            this.Name = name;
        }

        /// <summary>
        /// The MouseDoubleClick method; double clicks are not handled by this tool.
        /// </summary>
        /// <param name="args">The PointerArgs to be used to locate the position of graph.</param>
        /// <returns>Always false.</returns>
        public bool MouseDoubleClick(PointerArgs args)
        {
            return false;
        }

        /// <summary>
        /// The MouseDown method is to handle the MouseDown event to check when user clicks the mouse.
        /// </summary>
        /// <param name="args">The PointerArgs to be used to locate the position of graph.</param>
        /// <returns>The bool value (True) if the event is handled.</returns>
        public bool MouseDown(PointerArgs args)
        {
            // Drawing takes two clicks: the first creates the shape, moves resize it, and the
            // second commits it.
            if (this.IsActive)
            {
                if (_currentShape == null)
                {
                    //Need to store the first event position in the InitialPoint property which is a pre-defined property of ToolBase class
                    //User can draw if this is true
                    _canDraw = true;
                    this.InitialPoint = args.TransformedPoint;
                    // If the graph source refuses the shape, the state is reset so the next click
                    // starts over, and the click is reported as unhandled.
                    if (!AddRectangle(args))
                    {
                        _canDraw = false;
                        _currentShape = null;
                        return false;
                    }
                }
                else
                {
                    // If the graph source is not a RoiGraphSource, the region is not stored, but
                    // the event is still raised.
                    var rs = Graph.GraphSource as RoiGraphSource;
                    rs?.RoiConfiguration.AddRoi(_currentShape.RegionOfInterest);
                    _canDraw = false;
                    ShapeComplete?.Invoke(this, new ShapeCompleteEventArgs(_currentShape, this.Name));
                    // Clearing the shape makes the next click start a new one.
                    _currentShape = null;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The MouseMove method to handle the MouseMove event to check when user drags the mouse.
        /// </summary>
        /// <param name="args">The PointerArgs to be used to locate the position of graph.</param>
        /// <returns>The bool value (True) if the event is handled.</returns>
        public bool MouseMove(PointerArgs args)
        {
            if (IsActive)
            {
                // Moves are only handled between the first and the second click.
                if (!_canDraw) return false;
                UpdateSize(args);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The MouseUp method to handle the MouseUp event.
        /// </summary>
        /// <param name="args">The PointerArgs to be used to locate the position of graph</param>
        public bool MouseUp(PointerArgs args)
        {
            // Not handled, because a shape is finished by a second click, not by releasing the
            // button.
            return false;
        }

        /// <summary>
        /// The OnActivated method that runs base class methods and base class OnActivated() method.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
        }

        /// <summary>
        /// The OnDeactivated method that runs base class methods and base class OnDeactivated() method.
        /// </summary>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
        }

        /// <summary>
        /// This method creates a new rectangle.
        /// </summary>
        /// <param name="args">The PointerArgs to be used to locate the position of graph.</param>
        private bool AddRectangle(PointerArgs args)
        {
            if (this.InitialPoint != null)
            {
                var rs = Graph.GraphSource as RoiGraphSource;

                if (rs != null)
                {
                    var roi = new RegionOfInterest(Guid.NewGuid().ToString(), rs.NextRoiNumber, rs.DeviceName, RoiType.Rectangle);
                    // Starts as a 5 by 5 shape at the click point so it is visible before the
                    // first move.
                    _currentShape = new RegionOfInterestShape(roi)
                    {
                        Width = 5,
                        Height = 5,
                        Geometry = ShapeFactory.GetShapeGeometry(CommonShapeType.RectangleShape),
                        Position = new Point(InitialPoint.Value.X - 0.5, InitialPoint.Value.Y - 0.5)
                    };
                    // The result decides whether MouseDown keeps drawing or resets.
                    return rs.AddRoi(_currentShape);
                }
            }

            // Returns true with no shape when there is no RoiGraphSource. UpdateSize then does
            // nothing, and the next click tries again.
            return true;

        }

        public void UpdateSize(PointerArgs args)
        {
            if (this.InitialPoint != null && _currentShape != null)
            {
                // The corner is the smaller of each coordinate, so dragging up or left works. For
                // example, a start of (100,50) and a pointer at (40,80) give position (40,50),
                // width 60 and height 30.
                var left = this.InitialPoint.Value.X;
                var top = this.InitialPoint.Value.Y;
                if (args.TransformedPoint.X < left)
                {
                    left = args.TransformedPoint.X;
                }
                if (args.TransformedPoint.Y < top)
                {
                    top = args.TransformedPoint.Y;
                }
                _currentShape.Position = new Point(left, top);
                _currentShape.Width = Math.Abs(this.InitialPoint.Value.X - args.TransformedPoint.X);
                _currentShape.Height = Math.Abs(this.InitialPoint.Value.Y - args.TransformedPoint.Y);
            }
        }
    }
}

/*
 * A RectangleShapeTool whose first click creates a detector region instead, tagged with the SDS
 * application type and given a prefixed display name; resizing and completion stay in the base
 * class.
 */
using System.Windows;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;

namespace DalneTec.UI.Wpf.AOI;

/// <summary>
/// This class is a detector tool for ROI.
/// </summary>
internal class DetectorShapeTool : RectangleShapeTool
{
    private const string DetectorShapePrefix = "SDS";
    
    public DetectorShapeTool(string name) : base(name)
    {
        Name = name;
    }
    
    protected override bool AddRectangle(PointerArgs e)
    {
        if (InitialPoint != null)
        {
            if (Graph.GraphSource is RoiGraphSource roiGraphSource)
            {
                var newRoi = new RegionOfInterest(Guid.NewGuid().ToString(), 
                    roiGraphSource.NextRoiNumber, roiGraphSource.DeviceName, RoiType.Rectangle);

                // Detector Roi must be prefixed with "SDS".
                newRoi.DisplayName = DetectorShapePrefix + newRoi.DisplayName;

                // Starts as a 5 by 5 placeholder whose top-left sits 0.5 up and left of the click;
                // the base UpdateSize stretches it as the mouse moves.
                _currentShape = new RegionOfInterestShape(newRoi)
                {
                    Width = 5.0, Height = 5.0,
                    Position = new Point(InitialPoint.Value.X - 0.5, InitialPoint.Value.Y - 0.5),
                    Geometry = ShapeFactory.GetShapeGeometry((CommonShapeType)4),
                    RoiApplicationType = RoiApplicationType.SDS
                };
            
                // _currentShape is set before AddRoi because the base MouseDown clears it again
                // when this returns false.
                return roiGraphSource.AddRoi(_currentShape);
            }
        }

        return true;
    }
}

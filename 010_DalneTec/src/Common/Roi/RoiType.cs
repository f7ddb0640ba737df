namespace DalneTec.Common.Roi;

/// <summary>
/// Shapes an ROI can take.
/// </summary>
public enum RoiType
{
    Point,
    Line,
    Rectangle,
    Ellipse,
    Polyline,
    FreeForm,
    Circular
}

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
    Circular,

    /// <summary>
    /// A region the histogram never offers for selection.
    /// </summary>
    NoFreeze
}

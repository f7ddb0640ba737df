/*
 * Orientations: Landscape is pinned at 0 and Portrait is 1.
 */
namespace DalneTec.Common.Enumerations;

public enum Orientation
{
    Landscape = 0,
    Portrait
}

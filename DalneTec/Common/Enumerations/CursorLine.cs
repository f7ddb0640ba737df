/*
 * Cursor line direction, with Horizontal as 0 and Vertical as 1.
 */
namespace DalneTec.Common.Enumerations;

public enum CursorLine
{
    Horizontal = 0,
    Vertical = 1
}

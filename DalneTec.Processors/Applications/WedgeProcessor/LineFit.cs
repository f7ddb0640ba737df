/*
 * Stores a straight line's gradient and offset, printable as its equation.
 */
namespace DalneTec.Processors.Applications.WedgeProcessor;

internal readonly record struct LineFit(double Gradient, double Offset)
{
    /// <summary>
    /// G5 keeps five significant digits: 1.234567 prints as 1.2346.
    /// </summary>
    public override string ToString() => $"y = {Gradient:G5}x + {Offset:G5}";
}

namespace DalneTec.Processors.Applications.ASPS
{
    /// <summary>
    /// The straight line y = Gradient * x + Offset fitted through the wedge peaks; null when no
    /// line could be fitted.
    /// </summary>
    public class LineFit
    {
        public LineFit(double gradient, double offset)
        {
            Gradient = gradient;
            Offset = offset;
        }

        public double Gradient { get; }

        public double Offset { get; }
    }
}

using System.Windows.Media;

namespace DalneTec.Common
{
    public static class ColorExtensions
    {
        /// <summary>
        /// The colour as one 32-bit ARGB value, alpha in the top byte, as palette tables hold it.
        /// </summary>
        public static int ToArgb(this Color color)
        {
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DalneTec.Common.TemperatureProcessing
{
    /// <summary>
    /// Geometry of the furnace walls seen by the glass camera: the batch area is a trapezium whose
    /// first edge (its first two points) lies at the charging end, and distances along the furnace
    /// are measured from that edge.
    /// </summary>
    public class WallTemperatureCalculations
    {
        private List<PointF> _trapezium = new List<PointF>();

        /// <summary>
        /// Takes the trapezium in image pixels, each corner kept inside the width by height image.
        /// </summary>
        public void Initialize(double width, double height, List<PointF> trapezium)
        {
            _trapezium = trapezium.Select(p => new PointF(
                (float)Math.Clamp(p.X, 0, Math.Max(0, width - 1)),
                (float)Math.Clamp(p.Y, 0, Math.Max(0, height - 1)))).ToList();
        }

        /// <summary>
        /// The longest distance from the charging-end edge to a corner of the trapezium, in pixels;
        /// 0 while the trapezium has fewer than three corners.
        /// </summary>
        public float FindMaxDistanceFromTrapezium()
        {
            if (_trapezium.Count < 3)
            {
                return 0;
            }

            PointF a = _trapezium[0];
            PointF b = _trapezium[1];
            double length = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            if (length == 0)
            {
                return 0;
            }

            return (float)_trapezium.Max(p => Math.Abs((b.X - a.X) * (a.Y - p.Y) - (a.X - p.X) * (b.Y - a.Y)) / length);
        }
    }
}

/*
 * Holds transformed coordinates: a four-point trapezium, a two-point batchline and target
 * batchline, and marker lines as point arrays; the constructor sizes each array, filled with zero
 * points, and starts an empty collection.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using OpenCvSharp;

namespace DalneTec.Processors.Applications.Glass
{
    public class TransformedDistanceCoordinates
    {
        public TransformedDistanceCoordinates()
        {
            TrapeziumCoordinates = new System.Drawing.PointF[4];
            Batchline = new Point2f[2];
            TargetBatchline = new Point2f[2];
            Markerlines = new ObservableCollection<Point2f[]>();
        }
        public System.Drawing.PointF[] TrapeziumCoordinates { get; set; }
        public Point2f[] Batchline { get; set; }
        public Point2f[] TargetBatchline { get; set; }
        public ObservableCollection<Point2f[]> Markerlines { get; set; }
    }
}

/*
 * Holds one named, coloured trend series as lists of time and value points, fixed after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    /// <summary>
    /// Immutable snapshot of a trend series.
    /// </summary>
    public sealed class TrendSeriesSnapshot
    {
        public string Name { get; }
        public Color Color { get; }

        public IReadOnlyList<DateTime> XValues { get; }
        public IReadOnlyList<float> YValues { get; }

        public TrendSeriesSnapshot(string name, Color color,
            IReadOnlyList<DateTime> xValues, IReadOnlyList<float> yValues)
        {
            Name = name;
            Color = color;
            // The lists are stored as passed in, so the snapshot is only as fixed as the lists
            // given.
            XValues = xValues;
            YValues = yValues;
        }
    }
}

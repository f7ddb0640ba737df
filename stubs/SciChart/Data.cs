// Stand-in for SciChart WPF (SciChart.Data, SciChart.Charting.Model.DataSeries); not the vendor's code.
// Ranges and data series that hold their values in memory; nothing is drawn.
using SciChart.Data.Model;

namespace SciChart.Data.Model
{
    public interface IRange
    {
        object Min { get; }
        object Max { get; }
    }

    public abstract class Range<T>(T min, T max) : IRange
    {
        public T Min { get; set; } = min;

        public T Max { get; set; } = max;

        object IRange.Min => Min;

        object IRange.Max => Max;

        public Range<T> SetMinMax(T min, T max)
        {
            Min = min;
            Max = max;
            return this;
        }
    }

    public class DoubleRange(double min, double max) : Range<double>(min, max)
    {
    }

    public class DateRange(DateTime min, DateTime max) : Range<DateTime>(min, max)
    {
    }
}

namespace SciChart.Charting.Model.DataSeries
{
    public enum RangeMode { None, ZoomToFit }

    public interface IDataSeries
    {
        string SeriesName { get; set; }
        int Count { get; }
        IRange XRange { get; }
        void Clear();
        IDisposable SuspendUpdates();
    }

    /// <summary>
    /// A list whose backing array is ItemsArray.
    /// </summary>
    public class UltraList<T> : List<T>
    {
        public T[] ItemsArray => (T[])typeof(List<T>).GetField("_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(this);
    }

    public interface IPointMetadata
    {
        bool IsSelected { get; set; }
    }

    public abstract class DataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        private readonly object _syncRoot = new();

        public string SeriesName { get; set; }

        public UltraList<TX> XValues { get; } = new();

        public UltraList<TY> YValues { get; } = new();

        public int Count => XValues.Count;

        public IRange XRange => Count == 0 ? null : new Range(XValues.Min(), XValues.Max());

        public void Clear()
        {
            XValues.Clear();
            YValues.Clear();
        }

        public void RemoveAt(int index)
        {
            XValues.RemoveAt(index);
            YValues.RemoveAt(index);
        }

        public IDisposable SuspendUpdates()
        {
            Monitor.Enter(_syncRoot);
            return new Suspender(() => Monitor.Exit(_syncRoot));
        }

        private sealed class Range(TX min, TX max) : Range<TX>(min, max);

        private sealed class Suspender(Action resume) : IDisposable
        {
            public void Dispose() => resume();
        }
    }

    public class XyDataSeries<TX, TY> : DataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        public void Append(TX x, TY y)
        {
            XValues.Add(x);
            YValues.Add(y);
        }

        /// <summary>
        /// The metadata argument is dropped in this stub, while SciChart keeps it with the point it
        /// appends.
        /// </summary>
        public void Append(TX x, TY y, IPointMetadata metadata) => Append(x, y);

        public void Update(int index, TY y) => YValues[index] = y;

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            XValues.AddRange(x);
            YValues.AddRange(y);
        }
    }

    public class XyDataSeries<T> : XyDataSeries<double, T>
        where T : IComparable
    {
    }
}

namespace SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries
{
    public class UniformHeatmapDataSeries<TX, TY, TZ> : IDataSeries
        where TX : IComparable
        where TY : IComparable
        where TZ : IComparable
    {
        public UniformHeatmapDataSeries(TZ[,] zValues, TX xStart, TX xStep, TY yStart, TY yStep)
        {
            ZValues = zValues;
            XStart = xStart;
            XStep = xStep;
            YStart = yStart;
            YStep = yStep;
        }

        public TZ[,] ZValues { get; }
        public TX XStart { get; }
        public TX XStep { get; }
        public TY YStart { get; }
        public TY YStep { get; }
        public string SeriesName { get; set; }
        public int Count => ZValues.Length;
        /// <summary>
        /// Null in this stub; SciChart gives the X range the heatmap spans.
        /// </summary>
        public IRange XRange => null;
        public void Clear() { }
        /// <summary>
        /// Null here, where SciChart returns an object that resumes updates when disposed; a using
        /// block takes the null without error.
        /// </summary>
        public IDisposable SuspendUpdates() => null;
        /// <summary>
        /// Does nothing in this stub; SciChart redraws the surface that shows the series.
        /// </summary>
        public void InvalidateParentSurface(RangeMode rangeMode, bool hasDataChanged) { }
    }
}

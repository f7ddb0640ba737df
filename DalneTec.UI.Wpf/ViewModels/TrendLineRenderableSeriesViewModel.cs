/*
 * Wraps one tag's trend line for a SciChart chart and keeps its visibility and colour in step with
 * the shared TrendControlSettings, writing each change back through the property setters. The
 * constructor reads the colour and visibility from those settings and gives the line an empty
 * DateTime/float data series named after the tag. CalculateAnalysisValues scans that series to
 * produce minimum, maximum, mean and rate-of-change strings for binding, and stores the raw
 * extremes in SeriesMin and SeriesMax. It reads the series' backing array through reflection and
 * reduces it with AVX or SSE vectors, falling back to LINQ over the Y values when that access
 * throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using System.Windows.Media;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.DisplaySettings;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class TrendLineRenderableSeriesViewModel : LineRenderableSeriesViewModel
    {
        protected TagId _tagId;
        private string _minimumValue;
        private string _maximumValue;
        private string _meanValue;
        private string _rateOfChangeValue;
        /// <summary>
        /// Counts down on each failed array access; starting at zero, the first failure logs and
        /// resets it to 100, so afterwards only every hundredth failure is logged.
        /// </summary>
        private int _errorCounter;
        /// <summary>
        /// The IsVisible and SeriesColor setters write into this object, so changes made here are
        /// recorded per tag in the shared settings.
        /// </summary>
        internal TrendControlSettings _displaySettings;

        public TrendLineRenderableSeriesViewModel(TagId tagId, TrendControlSettings displaySettings)
        {
            // Assigned before IsVisible is set below, because the overridden IsVisible setter
            // writes through _displaySettings.
            _displaySettings = displaySettings;
            _tagId = tagId;
            Stroke = displaySettings.GetSeriesColor(tagId);
            StrokeThickness = 2;
            AntiAliasing = false;
            DataSeries = new XyDataSeries<DateTime, float>();
            DataSeries.SeriesName = tagId.ToString();
            // Goes through the override, so the value just read from the settings is also written
            // back to them via SetIsShowing.
            IsVisible = displaySettings.GetIsShowing(tagId);
        }

        public TagId TagId => _tagId;

        public override bool IsVisible
        {
            get => base.IsVisible;
            set
            {
                base.IsVisible = value;
                // Each visibility change, including the one made by the constructor, is stored for
                // this tag.
                _displaySettings.SetIsShowing(_tagId, value);
            }
        }

        public string SeriesName => DataSeries.SeriesName;

        public Color SeriesColor
        {
            // Black is reported when no stroke colour is set.
            get => Stroke != null ? Stroke.Value : Colors.Black;
            set
            {
                Stroke = value;
                _displaySettings.SetSeriesColor(_tagId, value);
                OnPropertyChanged("SeriesColor");
                // Hook for subclasses, called after the colour is stored and the change raised;
                // the base version does nothing.
                UpdateSettings(_tagId, value);
            }
        }

        public string MinimumValue
        {
            get => _minimumValue;
            set
            {
                _minimumValue = value;
                OnPropertyChanged("MinimumValue");
            }
        }

        public string MaximumValue
        {
            get => _maximumValue;
            set
            {
                _maximumValue = value;
                OnPropertyChanged("MaximumValue");
            }
        }

        public string MeanValue
        {
            get => _meanValue;
            set
            {
                _meanValue = value;
                OnPropertyChanged("MeanValue");
            }
        }

        public string RateOfChangeValue
        {
            get => _rateOfChangeValue;
            set
            {
                _rateOfChangeValue = value;
                OnPropertyChanged("RateOfChangeValue");
            }
        }

        public TimeSpan DisplayPeriod
        {
            get => _displaySettings.DisplayPeriod;
            set { OnPropertyChanged("DisplayPeriod"); }
        }

        /// <summary>
        /// Raw extremes from the last CalculateAnalysisValues run; the vector path stores them
        /// unrounded, the fallback path stores the values already rounded to one decimal.
        /// </summary>
        internal float SeriesMin { get; set; }

        internal float SeriesMax { get; set; }

        /// <summary>
        /// Leaves all four display strings as "-" when the series is not a DateTime/float series or
        /// has no points. Otherwise min, max and mean come from one pass over the first Count
        /// entries of the backing array, each rounded to one decimal, and the rate is the absolute
        /// change between the first and last Y value divided by the seconds spanned by the X range.
        /// </summary>
        public unsafe void CalculateAnalysisValues()
        {
            double? minimum = null, maximum = null, average = null, rate = null;
            if (DataSeries is DataSeries<DateTime, float> doubleSeries && doubleSeries.Count > 0)
            {
                var yValues = doubleSeries.YValues;
                float sum = 0;
                var min = float.MaxValue;
                var max = float.MinValue;
                try
                {
                    // The backing array is read by reflection so it can be pinned and loaded as
                    // vectors; it may hold more slots than Count, so only length = Count entries
                    // are read. Any failure here, such as the property being absent, lands in the
                    // catch below.
                    var items = (float[])yValues.GetType().GetProperty("ItemsArray")!.GetValue(yValues);
                    int length = doubleSeries.Count;

                    if (Avx.IsSupported)
                    {
                        // Number of whole 8-float blocks; e.g. 19 points gives 2 blocks (16
                        // values) and a tail of 3 handled by the scalar loop below.
                        int vectorEnd = length / 8;
                        // Pins the array so the garbage collector cannot move it while raw
                        // pointers are in use.
                        fixed (float* pSrc = items)
                        {
                            // Each of the 8 lanes keeps its own running min, max and sum; starting
                            // at MaxValue, MinValue and 0 means lanes that never see a value
                            // (fewer than 8 points) do not change the combined result.
                            Vector256<float> vMin = Vector256.Create(float.MaxValue);
                            Vector256<float> vMax = Vector256.Create(float.MinValue);
                            Vector256<float> vSum = Vector256.Create(0f);

                            float* ptr = pSrc;
                            for (var i = 0; i < vectorEnd; i++)
                            {
                                var vec = Avx.LoadVector256(ptr);
                                vMin = Avx.Min(vMin, vec);
                                vMax = Avx.Max(vMax, vec);
                                vSum = Avx.Add(vSum, vec);
                                ptr += 8;
                            }

                            // Folds the 8 lanes into the scalar min, max and sum.
                            for (var i = 0; i < 8; i++)
                            {
                                if (vMin.GetElement(i) < min)
                                {
                                    min = vMin.GetElement(i);
                                }

                                if (vMax.GetElement(i) > max)
                                {
                                    max = vMax.GetElement(i);
                                }

                                sum += vSum.GetElement(i);
                            }

                            // ptr now points just past the last full block, so ptr[i] walks the
                            // leftover elements.
                            var remainingElements = length - (vectorEnd * 8);
                            for (var i = 0; i < remainingElements; i++)
                            {
                                if (ptr[i] < min)
                                {
                                    min = ptr[i];
                                }
                                if (ptr[i] > max)
                                {
                                    max = ptr[i];
                                }

                                sum += ptr[i];
                            }

                            minimum = Math.Round(min, 1);
                            maximum = Math.Round(max, 1);
                            // The sum is accumulated in float, then divided by the point count;
                            // e.g. values 1.0, 2.0 and 4.0 give 7/3, shown as 2.3.
                            average = Math.Round(sum / length, 1);
                        }
                    }
                    else if (Sse41.IsSupported)
                    {
                        // Same scheme as the AVX branch with 4-float blocks; e.g. 10 points gives
                        // 2 blocks and a tail of 2.
                        int vectorEnd = length / 4;
                        fixed (float* pSrc = items)
                        {
                            Vector128<float> vMin = Vector128.Create(float.MaxValue);
                            Vector128<float> vMax = Vector128.Create(float.MinValue);
                            Vector128<float> vSum = Vector128.Create(0f);

                            float* ptr = pSrc;
                            for (var i = 0; i < vectorEnd; i++)
                            {
                                var vec = Sse.LoadVector128(ptr);
                                vMin = Sse.Min(vMin, vec);
                                vMax = Sse.Max(vMax, vec);
                                vSum = Sse.Add(vSum, vec);
                                ptr += 4;
                            }

                            for (var i = 0; i < 4; i++)
                            {
                                if (vMin.GetElement(i) < min)
                                {
                                    min = vMin.GetElement(i);
                                }

                                if (vMax.GetElement(i) > max)
                                {
                                    max = vMax.GetElement(i);
                                }

                                sum += vSum.GetElement(i);
                            }

                            var remainingElements = length - (vectorEnd * 4);
                            for (var i = 0; i < remainingElements; i++)
                            {
                                if (ptr[i] < min)
                                {
                                    min = ptr[i];
                                }
                                if (ptr[i] > max)
                                {
                                    max = ptr[i];
                                }

                                sum += ptr[i];
                            }

                            minimum = Math.Round(min, 1);
                            maximum = Math.Round(max, 1);
                            average = Math.Round(sum / length, 1);
                        }
                    }

                    // Stored unrounded, unlike the display strings.
                    SeriesMin = min;
                    SeriesMax = max;
                }
                catch (Exception)
                {
                    _errorCounter--;
                    if (_errorCounter <= 0)
                    {
                        // Throttled by _errorCounter so a series that keeps failing does not log
                        // on every call.
                        ErrorLogService.Error(GetType(), "Unable to access chart series data", nameof(CalculateAnalysisValues));
                        _errorCounter = 100;
                    }


                    // Fallback when ItemsArray is inaccessible
                    minimum = Math.Round(yValues.Min(), 1);
                    maximum = Math.Round(yValues.Max(), 1);
                    // The sum is converted to double before dividing by Count for the mean.
                    var total = (double) yValues.Sum();
                    average = Math.Round(total / doubleSeries.Count, 1);
                    SeriesMin = (float)minimum.Value;
                    SeriesMax = (float)maximum.Value;
                }
            
                // The rate uses only the first and last points, not the whole series; e.g. first
                // 10 and last 40 over a 60 s X range gives |10 - 40| / 60 = 0.5 per second.
                var difference = Math.Abs(yValues[0] - yValues[yValues.Count - 1]);
                // Both bounds are cast with as, so a range whose bounds are not DateTime yields
                // null and the rate stays "-".
                var duration = (doubleSeries.XRange.Max as DateTime?) - (doubleSeries.XRange.Min as DateTime?);
                if (duration != null)
                {
                    rate = Math.Round(difference / duration.Value.TotalSeconds, 1);
                }
            }

            // Values are formatted with the current culture's decimal separator; any value not
            // computed shows as "-".
            RateOfChangeValue = (rate == null) ? "-" : rate.Value.ToString(CultureInfo.CurrentCulture);
            MeanValue = (average == null) ? "-" : average.Value.ToString(CultureInfo.CurrentCulture);
            MinimumValue = (minimum == null) ? "-" : minimum.Value.ToString(CultureInfo.CurrentCulture);
            MaximumValue = (maximum == null) ? "-" : maximum.Value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Extension point called from the SeriesColor setter with this series' tag and the new
        /// colour.
        /// </summary>
        public virtual void UpdateSettings(TagId tagId, Color color)
        {
            // Virtual method
        }
    }
}

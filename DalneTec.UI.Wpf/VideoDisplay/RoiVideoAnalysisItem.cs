/*
 * Wraps one region of interest as a row for the video analysis display, turning its metadata into
 * min, mean and max text and a level percentage. It also exposes paired Visibility properties that
 * show either a value or a dash, depending on the region's modes. The constructor fills the values
 * from the region's current metadata. Later, UpdateAnalysisItem refreshes the text without raising
 * change notifications, so RaisePropertiesChanged must follow for bindings to see the new values.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.Interfaces;
using DalneTec.UI.Wpf.ViewModels;
using Prism.Mvvm;
using System;
using System.Windows;

namespace DalneTec.UI.Wpf.VideoDisplay
{
	public class RoiVideoAnalysisItem : BindableBase, IVideoAnalysisItem
    {
        private readonly RegionOfInterest _roi;
        private readonly TagDataContext _tagDataContext;
        public string Name => _roi.Name;
        public string DisplayName => _roi.DisplayName;

        public string Max { get; private set; }

        public string Mean { get; private set; }

        public string Min { get; private set; }

        public double ROILevelTemperaturePercentage { get; set; }

        public Visibility ShowLevelTemperaturePercentage
        {
            // This property and its Dash partner return opposite values, so exactly one of the
            // percentage and the dash is visible.
            get { return _roi.IsLevelTemperatureEnabled == false? Visibility.Hidden : Visibility.Visible; }
        }

        public Visibility ShowLevelTemperaturePercentageDash
        {
            get {  return _roi.IsLevelTemperatureEnabled == false? Visibility.Visible : Visibility.Hidden; }
        }

        public double Emissivity => _roi.MetaData.Emissivity;

        public Visibility ShowEmissivity
        {
            // The enum's default value counts as having no emissivity mode, which hides the number
            // and shows the dash instead.
            get { return _roi.RoiEmissivityMode != default(RoiEmissivityMode) ? Visibility.Visible: Visibility.Hidden; }
        }

        public Visibility ShowEmissivityDash
        {
            get { return _roi.RoiEmissivityMode != default(RoiEmissivityMode) ? Visibility.Hidden : Visibility.Visible; }
        }

        /// <summary>
        /// The background temperature is read in Celsius and converted with the same tag context as
        /// the min, mean and max text.
        /// </summary>
        public double BackgroundTemperature => MetricToDisplayUnitConverter.Convert((double)_roi.MetaData.BgTempC,_tagDataContext);

        public Visibility ShowBackgroundTemp
        {
            get { return _roi.RoiBackgroundMode != default(RoiBackgroundMode) ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility ShowBackgroundTempDash
        {
            get { return _roi.RoiBackgroundMode != default(RoiBackgroundMode) ? Visibility.Hidden : Visibility.Visible; }
        }

        public AlarmStatus AlarmStatus => _roi.MetaData.Alarm.Status;

        public RoiVideoAnalysisItem(RegionOfInterest roi)
        {
            _roi = roi;
            // Every conversion in this class uses this one context.
            _tagDataContext = TagDataContext.TemperatureC;
            // The strings are filled here so that they are set before the first binding reads
            // them.
            UpdateAnalysisItem(_roi.MetaData);
        }

        public void UpdateAnalysisItem(RoiMetaData roi)
        {
            Max = GetTemperatureValue(roi.MaxTempC, roi.CameraMinTempC, roi.CameraMaxTempC);
            Mean = GetTemperatureValue(roi.MeanTempC, roi.CameraMinTempC, roi.CameraMaxTempC);
            Min = GetTemperatureValue(roi.MinTempC, roi.CameraMinTempC, roi.CameraMaxTempC);

            // The level type is read from the passed metadata's own Roi rather than from _roi, so
            // the argument decides whether the above or below percentage is used.
            ROILevelTemperaturePercentage = roi.Roi.LevelTemperatureType == ROILevelTemperatureType.Above ? roi.ROILevelTemperatureAbove : roi.ROILevelTemperatureBelow;
        }

        private string GetTemperatureValue(double value, double min, double max)
        {
            // Equals is used because NaN == NaN is false, whereas NaN.Equals(NaN) is true, so a
            // NaN reading becomes "-".
            if (value.Equals(double.NaN))
            {
                return "-";
            }
            // Readings outside the camera range show the bound instead; for example, with a range
            // of -20 to 150, a reading of 200 gives ">" followed by the converted 150.
            if (value > max)
            {
                return $">{MetricToDisplayUnitConverter.Convert(max, _tagDataContext)}";
            }
            if (value < min)
            {
                return $"<{MetricToDisplayUnitConverter.Convert(min, _tagDataContext)}";
            }
            return $"{MetricToDisplayUnitConverter.Convert(value, _tagDataContext)}";
        }

        public void RaisePropertiesChanged()
        {
            // An empty property name tells WPF bindings that every property changed, which picks
            // up Max, Mean and Min, whose setters do not notify.
            RaisePropertyChanged(string.Empty);
        }
    }
}

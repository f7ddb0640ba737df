/*
 * A data-bound row for one region of interest. UpdateAnalysisItem stores the max, mean and min as
 * strings clamped to the camera range, and stores the level-temperature percentage. Emissivity,
 * background temperature, alarm status and every visibility flag are computed on each read from
 * the held RegionOfInterest and its MetaData. That makes them follow the ROI's current settings,
 * but bindings only re-read them when RaisePropertiesChanged is called. The notification also
 * covers DisplayName, which reads through to the ROI.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.UI.Wpf.Converters;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Windows;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class RoiVideoAnalysisItem : BindableBase, IVideoAnalysisItem
    {
        private RegionOfInterest _roi;
        private TagDataContext _tagDataContext;

        /// <summary>
        /// The ROI must not be null: its MetaData is read here, and most getters dereference it.
        /// </summary>
        public RoiVideoAnalysisItem(RegionOfInterest roi )
        {
            _roi = roi;
            _tagDataContext = TagDataContext.TemperatureC;
            // The first update uses the ROI's own metadata. Later calls may pass other metadata,
            // but the getters below still read _roi.MetaData.
            UpdateAnalysisItem(_roi.MetaData);
        }

        public void UpdateAnalysisItem(RoiMetaData roi)
        {
            // Null metadata leaves the previous strings and percentage unchanged.
            if (roi != null)
            {
                    Max = GetTemperatureValue(roi.MaxTempC, roi.CameraMinTempC, roi.CameraMaxTempC);
                    Mean = GetTemperatureValue(roi.MeanTempC, roi.CameraMinTempC, roi.CameraMaxTempC);
                    Min = GetTemperatureValue(roi.MinTempC, roi.CameraMinTempC, roi.CameraMaxTempC);
                    // Above selects the above-level percentage; any other level type selects the
                    // below-level one.
                    ROILevelTemperaturePercentage = roi.Roi.LevelTemperatureType == ROILevelTemperatureType.Above ? roi.ROILevelTemperatureAbove : roi.ROILevelTemperatureBelow;
            }
        }

        /// <summary>
        /// There is no relative mode here, so ROI values are always clamped to the camera range.
        /// </summary>
        private string GetTemperatureValue(double value, double min, double max)
        {
            // Equals is used because NaN == NaN is false, while double.Equals treats two NaNs as
            // equal. A NaN value therefore shows as "-".
            if (value.Equals(double.NaN))
            {
                return "-";
            }
            // Example: with a camera range of -20 to 600, a value of 700 gives ">" followed by the
            // converted 600, and -30 gives "<" followed by the converted -20.
            if (value > max)
            {
                return $">{MetricToDisplayUnitConverter.Convert(max, _tagDataContext)}";
            }
            if (value < min)
            {
                return $"<{MetricToDisplayUnitConverter.Convert(min, _tagDataContext)}";
            }
            return MetricToDisplayUnitConverter.Convert(value, _tagDataContext).ToString();
        }

        /// <summary>
        /// Raise this after the metadata changes and also after the ROI's modes or names change,
        /// because those getters compute their values on read.
        /// </summary>
        public void RaisePropertiesChanged()
        {
            RaisePropertyChanged(nameof(DisplayName));
            RaisePropertyChanged(nameof(Max));
            RaisePropertyChanged(nameof(Mean));
            RaisePropertyChanged(nameof(Min));
            RaisePropertyChanged(nameof(AlarmStatus));
            RaisePropertyChanged(nameof(Emissivity));
            RaisePropertyChanged(nameof(BackgroundTemperature));
            RaisePropertyChanged(nameof(ShowBackgroundTemp));
            RaisePropertyChanged(nameof(ShowBackgroundTempDash));
            RaisePropertyChanged(nameof(ShowEmissivity));
            RaisePropertyChanged(nameof(ShowEmissivityDash));
            RaisePropertyChanged(nameof(ShowLevelTemperaturePercentage));
            RaisePropertyChanged(nameof(ShowLevelTemperaturePercentageDash));
            RaisePropertyChanged(nameof(ROILevelTemperaturePercentage));
        }

        public string Name => _roi.Name;
        public string DisplayName => _roi.DisplayName;
        public string Max { get; private set; }
        public string Mean { get; private set; }
        public string Min { get; private set; }
        /// <summary>
        /// It is set by UpdateAnalysisItem or from outside without notification; only the call
        /// above publishes it.
        /// </summary>
        public double ROILevelTemperaturePercentage { get; set; }
        /// <summary>
        /// The level percentage is shown only when level temperature is enabled on the ROI;
        /// otherwise its dash is shown.
        /// </summary>
        public Visibility ShowLevelTemperaturePercentage
        {
            get
            {
                if (!_roi.IsLevelTemperatureEnabled)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }
        public Visibility ShowLevelTemperaturePercentageDash
        {
            get
            {
                if (!_roi.IsLevelTemperatureEnabled)
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }
        }
        public double Emissivity => _roi.MetaData.Emissivity;
        public Visibility ShowEmissivity
        {
            get
            {
                // Any emissivity mode other than Off shows the value; Off shows the dash instead.
                if (_roi.RoiEmissivityMode != RoiEmissivityMode.Off)
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;

            }
        }
        public Visibility ShowEmissivityDash
        {
            get
            {
                if (_roi.RoiEmissivityMode != RoiEmissivityMode.Off)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;

            }
        }
        /// <summary>
        /// The value is converted on every read with the same unit context as the min/max strings.
        /// </summary>
        public double BackgroundTemperature => MetricToDisplayUnitConverter.Convert(_roi.MetaData.BgTempC, _tagDataContext);
        public Visibility ShowBackgroundTemp
        {
            get
            {
                // Any background mode other than Off shows the value, and the dash getter below
                // mirrors this.
                if (_roi.RoiBackgroundMode != RoiBackgroundMode.Off)
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;

            }
        }
        public Visibility ShowBackgroundTempDash
        {
            get
            {
                if (_roi.RoiBackgroundMode != RoiBackgroundMode.Off)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;

            }
        }
        public AlarmStatus AlarmStatus => _roi.MetaData.Alarm.Status;
    }
}

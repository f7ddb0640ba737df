/*
 * A data-bound row that turns one image frame's metadata into display values. UpdateAnalysisItem
 * formats the max, mean and min temperatures as strings, clamped to the camera's range unless the
 * frame is offset, and copies the alarm status, emissivity and converted background temperature.
 * It also sets paired value/dash visibility flags. The properties have private setters that raise
 * no notifications, so the caller must call RaisePropertiesChanged after an update before bound
 * views show the new values.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.UI.Wpf.Converters;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Windows;
using Unity.Injection;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class FrameVideoAnalysisItem : BindableBase, IVideoAnalysisItem
    {
        /// <summary>
        /// Unit context passed to every conversion; it is fixed to TemperatureC in the constructor
        /// and never changed here.
        /// </summary>
        private TagDataContext _tagDataContext;

        public FrameVideoAnalysisItem(string name, ImageFrame frame, bool showBgTemp)
        {
            Name = name;
            DisplayName = name;
            // Must be set before the update below, because temperature formatting and background
            // conversion both read it.
            _tagDataContext = TagDataContext.TemperatureC;
            // With a null frame the update returns early, so the strings stay null and the numbers
            // stay zero.
            UpdateAnalysisItem(frame, showBgTemp);
        }

        public void UpdateAnalysisItem(ImageFrame frame, bool showBgTemp)
        {
            // A null frame leaves the previous values in place rather than clearing them.
            if (frame == null)
            {
                return;
            }
                UpdateTemperatureValues(frame);
                AlarmStatus = frame.MetaData.Alarm.Status;
                Emissivity = frame.MetaData.Emissivity;
                BackgroundTemperature = MetricToDisplayUnitConverter.Convert(frame.MetaData.BgTempC, _tagDataContext);
                // Each value has a dash partner whose visibility is always the opposite, so one of
                // the two fills the column.
                ShowBackgroundTemp = showBgTemp ? Visibility.Visible : Visibility.Hidden;
            ShowBackgroundTempDash = showBgTemp ? Visibility.Hidden : Visibility.Visible;
            // A frame always shows emissivity, and the level-temperature percentage always shows
            // its dash.
            ShowEmissivity = Visibility.Visible;
                ShowEmissivityDash = Visibility.Hidden;
                ShowLevelTemperaturePercentage = Visibility.Hidden;
                ShowLevelTemperaturePercentageDash = Visibility.Visible;
        }

        private void UpdateTemperatureValues(ImageFrame frame)
        {
            // IsOffset is passed as isRelative, so offset frames skip the out-of-range markers and
            // are converted as they are.
            Max = GetTemperatureValue(frame.MetaData.MaxTempC, frame.MetaData.CameraMinTempC, frame.MetaData.CameraMaxTempC, frame.IsOffset);
            Mean = GetTemperatureValue(frame.MetaData.MeanTempC, frame.MetaData.CameraMinTempC, frame.MetaData.CameraMaxTempC, frame.IsOffset);
            Min = GetTemperatureValue(frame.MetaData.MinTempC, frame.MetaData.CameraMinTempC, frame.MetaData.CameraMaxTempC, frame.IsOffset);
        }

        /// <summary>
        /// Example: with a camera range of -20 to 600 and isRelative false, a value of 650 gives
        /// "&gt;" followed by the converted 600. A value of -30 gives "&lt;" followed by the
        /// converted -20. Values in range are converted as they are. NaN fails both comparisons, so
        /// it reaches the conversion.
        /// </summary>
        private string GetTemperatureValue(double value, double min, double max, bool isRelative = false)
        {
            if (!isRelative)
            {
                if (value > max)
                {
                    return $">{MetricToDisplayUnitConverter.Convert(max, _tagDataContext)}";
                }
                if (value < min)
                {
                    return $"<{MetricToDisplayUnitConverter.Convert(min, _tagDataContext)}";
                }
            }
            return MetricToDisplayUnitConverter.Convert(value, _tagDataContext).ToString();
        }

        /// <summary>
        /// This is the only place change notification is raised for these properties, so call it
        /// after each UpdateAnalysisItem. Name and DisplayName are fixed at construction and are
        /// not raised.
        /// </summary>
        public void RaisePropertiesChanged()
        {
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
        }

        public string Name { get; }
        public string DisplayName { get; }
        public string Min { get; private set; }
        public string Mean { get; private set; }
        public string Max { get; private set; }
        public double Emissivity { get; private set; }
        public double ROILevelTemperaturePercentage { get; set; }
        public Visibility ShowEmissivity { get; private set; }
        public Visibility ShowEmissivityDash { get; private set; }
        public double BackgroundTemperature { get; private set; }
        public Visibility ShowBackgroundTemp { get; private set; }
        public Visibility ShowBackgroundTempDash { get; private set; }
        public AlarmStatus AlarmStatus { get; private set; }
        public Visibility ShowLevelTemperaturePercentage { get; private set; }
        public Visibility ShowLevelTemperaturePercentageDash { get; private set; }
    }
}

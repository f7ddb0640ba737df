/*
 * Wraps one region of interest as a SciChart line series whose colour and visibility are read
 * from, and written back to, shared profile display settings. The constructor builds a tag from
 * the ROI's device name and name. That tag is the key for every settings lookup and update made by
 * IsVisible and SeriesColor, so changing either property through this view model also stores it in
 * the settings.
 */
using DalneTec.Common.Roi;
using DalneTec.UI.Wpf.DisplaySettings;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class ProfileLineRenderableSeriesViewModel : LineRenderableSeriesViewModel
    {
        private readonly RegionOfInterest _roi;
        private readonly Common.TagId _tagId;
        private readonly ProfileLineControlSettings _displaySettings;
        private string _displayName;

        public ProfileLineRenderableSeriesViewModel(RegionOfInterest roi, ProfileLineControlSettings displaySettings)
        {
            _roi = roi;
            // Built once from the ROI's device name and Name, so later changes to the Name or
            // DisplayName properties do not change which settings entry is used.
            _tagId = new Common.TagId(_roi.DeviceName, _roi.Name);
            _displaySettings = displaySettings;
            Stroke = displaySettings.GetSeriesColor(_tagId);
            StrokeThickness = 1;
            AntiAliasing = false;
            // X values are integers and Y values doubles; the series name starts as the device
            // name, a space, then the ROI display name.
            DataSeries = new XyDataSeries<int, double>();
            DataSeries.SeriesName = _roi.DeviceName + " " + _roi.DisplayName;
            DeviceName = _roi.DeviceName;
            Name = _roi.Name;
            DisplayName = _roi.DisplayName;
            // This goes through the IsVisible override below, so the value just read from the
            // settings is also written back to them.
            IsVisible = displaySettings.GetIsShowing(_tagId);
        }

        public RegionOfInterest Roi => _roi;

        public override bool IsVisible
        {
            get { return base.IsVisible; }
            set 
            { 
                base.IsVisible = value; 
                _displaySettings.SetIsShowing(_tagId, value); 
            }
        }

        public Color SeriesColor
        {
            // Stroke is nullable, and an unset stroke reads as black.
            get => Stroke ?? Colors.Black;
            set
            {
                Stroke = value;
                _displaySettings.SetSeriesColor(_tagId, value);
                OnPropertyChanged(nameof(SeriesColor));
            }
        }

        public string SeriesName
        {
            get { return this.DataSeries.SeriesName; }
            set { this.DataSeries.SeriesName = value; OnPropertyChanged(nameof(SeriesName)); }
        }

        public string DeviceName { get; }
        public string Name { get; set; }
        public UInt16 MinTempDK { get; set; }
        public UInt16 MaxTempDK { get; set; }

        public string DisplayName
        {
            get => _displayName; 
            set
            {
                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }
    }
}

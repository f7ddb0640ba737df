/*
 * Copies the tracking options of a SlagSettings into four bindable properties, each raising a
 * change notification when set.
 */
using DalneTec.Common.Settings.SlagDetection;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    /// <summary>
    /// Edits the stream tracking options of the given SlagSettings.
    /// </summary>
    public class SlagTrackingViewModel : BindableBase
    {
        private bool _isAutoTrack;
        private int _minStreamWidth;
        private int _streamBoundary;
        private bool _disableShutter;

        public SlagTrackingViewModel(SlagSettings settings)
        {
            // Loading through the properties raises a change notification for each value.
            LoadSettings(settings);
        }

        public bool IsAutoTrack
        {
            get => _isAutoTrack;
            set
            {
                // There is no equality check, so setting an unchanged value still raises the
                // notification.
                _isAutoTrack = value;
                RaisePropertyChanged(nameof(IsAutoTrack));
            }
        }

        public int MinStreamWidth
        {
            get => _minStreamWidth;
            set
            {
                _minStreamWidth = value;
                RaisePropertyChanged(nameof(MinStreamWidth));
            }
        }

        public int StreamBoundary
        {
            get => _streamBoundary;
            set
            {
                _streamBoundary = value;
                RaisePropertyChanged(nameof(StreamBoundary));
            }
        }

        public bool DisableShutter
        {
            get => _disableShutter;
            set
            {
                _disableShutter = value;
                RaisePropertyChanged(nameof(DisableShutter));
            }
        }

        /// <summary>
        /// Can be called again to reload, replacing all four values when tracking settings exist.
        /// </summary>
        public void LoadSettings(SlagSettings slagSettings)
        {
            var trackingSettings = slagSettings.TrackingSettings;
            // Without tracking settings the current values stay, which after construction are
            // false and 0.
            if (trackingSettings != null)
            {
                IsAutoTrack = trackingSettings.IsAutoTrack;
                MinStreamWidth = trackingSettings.MinStreamWidth;
                StreamBoundary = trackingSettings.StreamBoundary;
                DisableShutter = trackingSettings.DisableShutter;
            }
        }
    }
}

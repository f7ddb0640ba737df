/*
 * Holds the editable profile chart settings for binding: Y-axis auto-scaling and range, marker
 * count and annotation visibility. ReadAsSettings and UpdateFromSettings convert to and from
 * ProfileLineControlSettings. The five marker X positions live only in private fields, so they are
 * kept only by passing through that round trip.
 */
using Prism.Mvvm;
using DalneTec.UI.Wpf.DisplaySettings;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class ProfileSettingsViewModel : BindableBase
    {
        #region backing vars

        private bool _autoScaleY = true;
        private double _minY;
        private double _maxY;
        /// <summary>
        /// The marker positions are not exposed as properties; UpdateFromSettings sets them and
        /// ReadAsSettings reads them.
        /// </summary>
        private int _marker1XAxis;
        private int _marker2XAxis;
        private int _marker3XAxis;
        private int _marker4XAxis;
        private int _marker5XAxis;
        private int _markerCount;
        private bool _showAnnotation = true;

        #endregion

        public ProfileSettingsViewModel()
        {
        }
        #region Properties
        public bool AutoScaleY
        {
            get => _autoScaleY;
            set
            {
                _autoScaleY = value;
                RaisePropertyChanged(nameof(AutoScaleY));
            }
        }

        public double MinY
        {
            get => _minY;
            set
            {
                // A minimum that is not below the current maximum is dropped silently, with no
                // notification. Both bounds start at 0, so on a fresh instance MinY = 5 is ignored
                // until MaxY has been raised above 5.
                if (value < _maxY)
                {
                    _minY = value;
                    RaisePropertyChanged(nameof(MinY));
                }
            }
        }

        public double MaxY
        {
            get => _maxY;
            set
            {
                // Mirrors MinY: a maximum that is not above the current minimum is dropped
                // silently.
                if (value > _minY)
                {
                    _maxY = value;
                    RaisePropertyChanged(nameof(MaxY));
                }
            }
        }

        public int MarkerCount
        {
            get => _markerCount;
            set
            {
                _markerCount = value;
                RaisePropertyChanged(nameof(MarkerCount));
            }
        }

        public bool ShowAnnotation
        {
            get => _showAnnotation;
            set
            {
                _showAnnotation = value;
                RaisePropertyChanged(nameof(ShowAnnotation));
            }
        }

        #endregion

        #region Implementation
        internal ProfileLineControlSettings ReadAsSettings()
        {
            // The public properties feed the constructor, and the private marker positions are
            // copied through initializers.
            return new ProfileLineControlSettings(AutoScaleY, MinY, MaxY, MarkerCount, ShowAnnotation)
            {
                // internal values
                Marker1XAxis = _marker1XAxis,
                Marker2XAxis = _marker2XAxis,
                Marker3XAxis = _marker3XAxis,
                Marker4XAxis = _marker4XAxis,
                Marker5XAxis = _marker5XAxis,
            };
        }

        internal void UpdateFromSettings(ProfileLineControlSettings settings)
        {
            // AutoScaleY is copied on its own, and MinY and MaxY are still stored while
            // auto-scaling is on.
            this.AutoScaleY = settings.AutoScaleY;
            // The maximum is set before the minimum so that a range moving upward is kept. For
            // example, going from 0–10 to 20–30, setting max 30 then min 20 both succeed. A range
            // moving downward, such as 20–30 to 0–10, has its minimum set first instead, because
            // 10 is not above the old minimum of 20.
            if (settings.MaxY > _minY)
            {
                this.MaxY = settings.MaxY;
                this.MinY = settings.MinY;
            }
            else
            {
                this.MinY = settings.MinY;
                this.MaxY = settings.MaxY;
            }
            // Marker count and annotation flag have no guard, so they are always assigned and
            // their change is raised.
            this.MarkerCount = settings.MarkerCount;
            this.ShowAnnotation = settings.ShowAnnotation;

            // internal values
            _marker1XAxis = settings.Marker1XAxis;
            _marker2XAxis = settings.Marker2XAxis;
            _marker3XAxis = settings.Marker3XAxis;
            _marker4XAxis = settings.Marker4XAxis;
            _marker5XAxis = settings.Marker5XAxis;
        }

        #endregion
    }
}

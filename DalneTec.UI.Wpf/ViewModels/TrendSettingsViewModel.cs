/*
 * Holds the editable trend settings (display period, Y auto-scaling, a fixed Y range and the
 * checked tags) for a settings view, loading them from a TrendControlSettings with
 * UpdateFromSettings and packing them into a new one with ReadAsSettings. The MinY and MaxY
 * setters only accept values that keep MinY below MaxY, which is why loading orders the two
 * writes.
 */
using System;
using DalneTec.Common;
using DalneTec.Tags;
using DalneTec.UI.Wpf.DisplaySettings;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class TrendSettingsViewModel : BindableBase
    {
        TimeSpan _displayPeriod;
        bool _autoScaleY;
        double _minY;
        double _maxY;

        public TrendSettingsViewModel()
        {
            SelectDataTagVM = new SelectDataTagControlViewModel(true, false);
        }

        public SelectDataTagControlViewModel SelectDataTagVM { get; }

        public TimeSpan DisplayPeriod
        {
            get => _displayPeriod;
            set
            {
                _displayPeriod = value;
                RaisePropertyChanged("DisplayPeriod");
            }
        }

        public bool AutoScaleY
        {
            get => _autoScaleY;
            set
            {
                _autoScaleY = value;
                RaisePropertyChanged("AutoScaleY");
            }
        }

        public double MinY
        {
            get => _minY;
            set
            {
                // A value not below the current MaxY is ignored silently, with no change
                // notification; e.g. with range 0..100, setting MinY to 100 or 150 leaves it at 0.
                if (value < _maxY)
                {
                    _minY = value;
                    RaisePropertyChanged("MinY");
                }
            }
        }

        public double MaxY
        {
            get => _maxY;
            set
            {
                // Mirror of MinY: only values above the current MinY are kept.
                if (value > _minY)
                {
                    _maxY = value;
                    RaisePropertyChanged("MaxY");
                }
            }
        }

        internal void UpdateFromSettings(TrendControlSettings settings)
        {
            DisplayPeriod = settings.DisplayPeriod;
            AutoScaleY = settings.AutoScaleY;
            // The bound that the current range accepts is set first, so a stored range above or
            // below the current one is not refused by the old bounds.
            if (settings.MaxY > _minY)
            {
                // E.g. current 0..100 and stored 200..300: MaxY 300 is accepted first, then MinY
                // 200 is below it.
                MaxY = settings.MaxY;
                MinY = settings.MinY;
            }
            else
            {
                // E.g. current 0..100 and stored -50..-10: MinY -50 goes first, then MaxY -10 is
                // above it.
                MinY = settings.MinY;
                MaxY = settings.MaxY;
            }
            SelectDataTagVM.SetCheckedTags(settings.SelectedTagIds);
        }

        internal TrendControlSettings ReadAsSettings()
        {
            // Builds a new settings object from the current values.
            return new TrendControlSettings(DisplayPeriod, AutoScaleY, MinY, MaxY, SelectDataTagVM.CheckedTags);
        }

    }
}

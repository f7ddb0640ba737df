/*
 * Backs a dialog that edits slag playback display settings. The constructor copies a
 * SlagPlaybackDisplaySettings into bindable properties, whose setters store the field and raise
 * PropertyChanged. ReadAsSettings builds a new settings object from whatever the properties then
 * hold. The save and cancel commands only ask for the window to close, passing true or false to
 * OnCloseRequest. Neither command writes settings, so edited values leave this class only through
 * ReadAsSettings.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using DalneTec.UI.Wpf.DisplaySettings;
using Prism.Commands;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagPlaybackSettingsWindowViewModel: MessageViewModel, IDisposable
    {
        private bool _useColorSettings;
        private bool _usePaletteRange;
        private int _paletteMin;
        private int _paletteMax;
        private bool _useSlagColor;
        private Color _slagColor;
        private bool _useSteelColor;
        private Color _steelColor;
        private Color _detectionColor;
        private Color _thresholdIndicatorColor;
        private Color _warningThresholdIndicatorColor;
        private Color _playbackSliderColor;

        /// <summary>
        /// displaySettings and its PaletteSettings must be non-null, because LoadDisplaySettings
        /// reads both without checks.
        /// </summary>
        public SlagPlaybackSettingsWindowViewModel(SlagPlaybackDisplaySettings displaySettings)
        {
            LoadDisplaySettings(displaySettings);
            // The two commands differ only in the flag passed to OnCloseRequest: true for save,
            // false for cancel.
            SaveSettingsCommand = new DelegateCommand(() =>
            {
                OnCloseRequest(true);
            });
            CancelCommand = new DelegateCommand(() =>
            {
                OnCloseRequest(false);
            });
        }

        public ICommand SaveSettingsCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public bool UseColorSettings
        {
            get { return _useColorSettings; }
            set
            {
                _useColorSettings = value;
                RaisePropertyChanged("UseColorSettings");
            }
        }

        public bool UsePaletteRange
        {
            get { return _usePaletteRange; }
            set
            {
                _usePaletteRange = value;
                RaisePropertyChanged("UsePaletteRange");
            }
        }

        /// <summary>
        /// Loaded from PaletteSettings.PaletteRangeMin and written back there by ReadAsSettings;
        /// PaletteMax pairs with PaletteRangeMax the same way.
        /// </summary>
        public int PaletteMin
        {
            get { return _paletteMin; }
            set
            {
                _paletteMin = value;
                RaisePropertyChanged("PaletteMin");
            }
        }

        public int PaletteMax
        {
            get { return _paletteMax; }
            set
            {
                _paletteMax = value;
                RaisePropertyChanged("PaletteMax");
            }
        }

        public bool UseSlagColor
        {
            get { return _useSlagColor; }
            set
            {
                _useSlagColor = value;
                RaisePropertyChanged("UseSlagColor");
            }
        }

        public Color SlagColor
        {
            get { return _slagColor; }
            set
            {
                _slagColor = value;
                RaisePropertyChanged("SlagColor");
            }
        }

        public bool UseSteelColor
        {
            get { return _useSteelColor; }
            set
            {
                _useSteelColor = value;
                RaisePropertyChanged("UseSteelColor");
            }
        }
        public Color SteelColor
        {
            get { return _steelColor; }
            set
            {
                _steelColor = value;
                RaisePropertyChanged("SteelColor");
            }
        }

        public Color DetectionColor
        {
            get { return _detectionColor; }
            set
            {
                _detectionColor = value;
                RaisePropertyChanged("DetectionColor");
            }
        }

        public Color ThresholdIndicatorColor
        {
            get { return _thresholdIndicatorColor; }
            set
            {
                _thresholdIndicatorColor = value;
                RaisePropertyChanged("ThresholdIndicatorColor");
            }
        }
        public Color WarningThresholdIndicatorColor
        {
            get { return _warningThresholdIndicatorColor; }
            set
            {
                _warningThresholdIndicatorColor = value;
                RaisePropertyChanged("WarningThresholdIndicatorColor");
            }
        }

        public Color PlaybackSliderColor
        {
            get { return _playbackSliderColor; }
            set
            {
                _playbackSliderColor = value;
                RaisePropertyChanged("PlaybackSliderColor");
            }
        }

        /// <summary>
        /// Read afresh from the application display settings on each get. This class raises no
        /// notification for it, so a binding shows the unit as of its last read.
        /// </summary>
        public string TemperatureUnit
        {
            get
            {
                return ApplicationSettings.DisplaySettings.TemperatureUnits.ToString();
            }
        }

        /// <summary>
        /// Builds a fresh settings object. The ten flag and color values go to the constructor,
        /// then the palette bounds are set afterwards.
        /// </summary>
        internal SlagPlaybackDisplaySettings ReadAsSettings()
        {
            // The constructor takes six Color values in a row, so swapping two of them would still
            // compile but exchange those colors. The nested "PaletteSettings = { ... }"
            // initializer sets properties on the instance the constructor already created rather
            // than assigning a new one, so it throws if that instance is null.
            var returnVal = new SlagPlaybackDisplaySettings(UseColorSettings, UsePaletteRange,
                                                            UseSlagColor, SlagColor,
                                                            UseSteelColor, SteelColor,
                                                            DetectionColor, ThresholdIndicatorColor,
                                                            WarningThresholdIndicatorColor,
                                                            PlaybackSliderColor)
            {
                PaletteSettings = {PaletteRangeMax = PaletteMax, PaletteRangeMin = PaletteMin}
            };
            return returnVal;
        }

        /// <summary>
        /// Copies each value, including both palette bounds from PaletteSettings; each assignment
        /// goes through a setter and raises PropertyChanged.
        /// </summary>
        private void LoadDisplaySettings(SlagPlaybackDisplaySettings displaySettings)
        {
            UseColorSettings = displaySettings.UseColorSettings;
            UsePaletteRange = displaySettings.UsePaletteRange;
            PaletteMin = displaySettings.PaletteSettings.PaletteRangeMin;
            PaletteMax = displaySettings.PaletteSettings.PaletteRangeMax;
            UseSlagColor = displaySettings.UseSlagColor;
            SlagColor = displaySettings.SlagColor;
            UseSteelColor = displaySettings.UseSteelColor;
            SteelColor = displaySettings.SteelColor;
            DetectionColor = displaySettings.DetectionColor;
            ThresholdIndicatorColor = displaySettings.ThresholdIndicatorColor;
            WarningThresholdIndicatorColor = displaySettings.WarningThresholdIndicatorColor;
            PlaybackSliderColor = displaySettings.PlaybackSliderColor;
        }
    }
}

/*
 * Bindable copy of a PlaybackSettings value for the playback settings dialog. The constructor
 * copies every setting that ReadAsSettings writes back, plus the product code and temperature unit
 * from SettingsBase, into properties whose setters raise PropertyChanged on every assignment, even
 * when the value is unchanged. The view edits those properties, and ReadAsSettings then builds a
 * fresh PlaybackSettings from their current values, so this class never writes to the instance
 * passed in.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Licensing;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using Prism.Mvvm;
using System;
using System.Collections.Generic;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    internal class PlayBackSettingsViewModel : BindableBase
    {
        /// <summary>
        /// Choices offered for the integration frame count, each a power of two from 2 to 32;
        /// IntegrationFrames is copied from the settings without being checked against this list,
        /// so a stored value such as 3 is kept as is.
        /// </summary>
        ushort[] _integrationFramesList = { 2, 4, 8, 16, 32 };

        /// <summary>
        /// Captured in the constructor and exposed only as text through Units.
        /// </summary>
        private readonly TemperatureUnits _displayUnits;

        /// <summary>
        /// Pairs each DisplayTime value with its label from StringResources for the combo box; it
        /// is replaced only in InitialiseComboBoxes and raises no change notification, so it has to
        /// be filled before the view binds to it.
        /// </summary>
        public List<System.Tuple<DisplayTime, string>> AvailableDisplayTime { get; private set; } = new();

        public PlayBackSettingsViewModel(PlaybackSettings playbackSettings, SettingsBase settingsBase)
        {
            ProductCode = settingsBase.ProductCode;
            _displayUnits = settingsBase.DisplaySettings.TemperatureUnits;
            IsImageIntegrated = playbackSettings.IsImageIntegrated;
            IntegrationFrames = playbackSettings.IntegrationFrames;
            IsFilterAbove = playbackSettings.IsFilterAbove;
            FilterAbove = playbackSettings.FilterAbove;
            IsFilterBelow = playbackSettings.IsFilterBelow;
            FilterBelow = playbackSettings.FilterBelow;
            LoadFileRoiSettings = playbackSettings.LoadFileRoiSettings;
            LoadFilePaletteSettings = playbackSettings.LoadFilePaletteSettings;
            AdjustFrameRate = playbackSettings.AdjustFrameRate;
            FrameRate = playbackSettings.FrameRate;
            AdjustEmissivity = playbackSettings.AdjustEmissivity;
            Emissivity = playbackSettings.Emissivity;
            AdjustBgTemp = playbackSettings.AdjustBgTemp;
            BackgroundTemp = playbackSettings.BackgroundTemp;
            // The option list is built before SelectedDisplayTime is assigned, so a bound combo
            // box already holds the entry matching the stored value when the selection
            // notification arrives.
            InitialiseComboBoxes();
            SelectedDisplayTime = playbackSettings.DisplayTime;
            LoadSteelSlagResults = playbackSettings.LoadSteelSlagResults;
            
        }
        public ProductCode ProductCode { get; }

        /// <summary>
        /// Text of the captured temperature unit as produced by ToString; it has no setter and
        /// raises no change notification.
        /// </summary>
        public string Units
        {
            get { return _displayUnits.ToString(); }
        }

        private bool _isImageIntegrated;
        private ushort _integrationFrames;
        public bool IsImageIntegrated
        {
            get { return _isImageIntegrated; }
            set
            {
                _isImageIntegrated = value;
                RaisePropertyChanged(nameof(IsImageIntegrated));
            }
        }
        public ushort IntegrationFrames
        {
            get { return _integrationFrames; }
            set
            {
                _integrationFrames = value;
                RaisePropertyChanged(nameof(IntegrationFrames));
            }
        }

        /// <summary>
        /// Settable so the view can be given other choices; replacing it raises PropertyChanged so
        /// a bound list refreshes, but IntegrationFrames is not adjusted to match.
        /// </summary>
        public ushort[] IntegrationFramesList
        {
            get { return _integrationFramesList; }
            set
            {
                _integrationFramesList = value;
                RaisePropertyChanged(nameof(IntegrationFramesList));
            }
        }

        private bool _isFilterAbove;
        private int _filterAbove;
        /// <summary>
        /// Each filter keeps its flag and its int value separately; the value is copied in and
        /// written back even while its flag is off, so a disabled value survives a round trip.
        /// </summary>
        public bool IsFilterAbove
        {
            get { return _isFilterAbove; }
            set
            {
                _isFilterAbove = value;
                RaisePropertyChanged(nameof(IsFilterAbove));
            }
        }
        public int FilterAbove
        {
            get { return _filterAbove; }
            set
            {
                _filterAbove = value;
                RaisePropertyChanged(nameof(FilterAbove));
            }
        }
        private bool _isFilterBelow;
        private int _filterBelow;
        public bool IsFilterBelow
        {
            get { return _isFilterBelow; }
            set
            {
                _isFilterBelow = value;
                RaisePropertyChanged(nameof(IsFilterBelow));
            }
        }
        public int FilterBelow
        {
            get { return _filterBelow; }
            set
            {
                _filterBelow = value;
                RaisePropertyChanged(nameof(FilterBelow));
            }
        }

        private bool _loadFileRoiSettings;
        public bool LoadFileRoiSettings
        {
            get { return _loadFileRoiSettings; }
            set
            {
                _loadFileRoiSettings = value;
                RaisePropertyChanged(nameof(LoadFileRoiSettings));
            }
        }

        private bool _loadFilePaletteSettings;
        public bool LoadFilePaletteSettings
        {
            get { return _loadFilePaletteSettings; }
            set
            {
                _loadFilePaletteSettings = value;
                RaisePropertyChanged(nameof(LoadFilePaletteSettings));
            }
        }

        /// <summary>
        /// As with the filters, FrameRate, Emissivity and BackgroundTemp are stored and returned
        /// whatever their Adjust flags say, and no range check is made here, so for example an
        /// emissivity of 1.5 passes straight through to ReadAsSettings.
        /// </summary>
        private bool _adjustFrameRate;
        public bool AdjustFrameRate
        {
            get { return _adjustFrameRate; }
            set
            {
                _adjustFrameRate = value;
                RaisePropertyChanged(nameof(AdjustFrameRate));
            }
        }
        private double _frameRate;
        public double FrameRate
        {
            get { return _frameRate; }
            set
            {
                _frameRate = value;
                RaisePropertyChanged(nameof(FrameRate));
            }
        }

        private bool _adjustEmissivity;
        public bool AdjustEmissivity
        {
            get { return _adjustEmissivity; }
            set
            {
                _adjustEmissivity = value;
                RaisePropertyChanged(nameof(AdjustEmissivity));
            }
        }
        private double _emissivity;
        public double Emissivity
        {
            get { return _emissivity; }
            set
            {
                _emissivity = value;
                RaisePropertyChanged(nameof(Emissivity));
            }
        }

        private bool _adjustBgTemp;
        public bool AdjustBgTemp
        {
            get { return _adjustBgTemp; }
            set
            {
                _adjustBgTemp = value;
                RaisePropertyChanged(nameof(AdjustBgTemp));
            }
        }
        private float _backgroundTemp;
        public float BackgroundTemp
        {
            get { return _backgroundTemp; }
            set
            {
                _backgroundTemp = value;
                RaisePropertyChanged(nameof(BackgroundTemp));
            }
        }

        private DisplayTime _selectedDisplayTime;
        public DisplayTime SelectedDisplayTime
        {
            get { return _selectedDisplayTime; }
            set
            {
                _selectedDisplayTime = value;
                RaisePropertyChanged(nameof(SelectedDisplayTime));
            }
        }

        /// <summary>
        /// IsErfxSlicingEnabled and ShowSlagSettings are not set by the constructor and not passed
        /// to ReadAsSettings, so they start false and their values stay inside this view model.
        /// </summary>
        private bool _isErfxSlicingEnabled;
        public bool IsErfxSlicingEnabled
        {
            get { return _isErfxSlicingEnabled; }
            set
            {
                _isErfxSlicingEnabled = value;
                RaisePropertyChanged(nameof(IsErfxSlicingEnabled));
            }
        }

        private bool _loadSteelSlagResults;
        public bool LoadSteelSlagResults
        {
            get { return _loadSteelSlagResults; }
            set
            {
                _loadSteelSlagResults = value;
                RaisePropertyChanged(nameof(LoadSteelSlagResults));
            }
        }

        private bool _showSlagSettings;
        public bool ShowSlagSettings
        {
            get { return _showSlagSettings; }
            set
            {
                _showSlagSettings = value;
                RaisePropertyChanged(nameof(ShowSlagSettings));
            }
        }

        /// <summary>
        /// Builds the two display-time options, File then Real, in the order a bound list shows
        /// them.
        /// </summary>
        private void InitialiseComboBoxes()
        {
            AvailableDisplayTime = new List<Tuple<DisplayTime, string>>()
            {
                new (DisplayTime.File,StringResources.PlaybackSettings_DisplayTime_File),
                new (DisplayTime.Real,StringResources.PlaybackSettings_DisplayTime_Real),
            };
        }

        /// <summary>
        /// Arguments are positional and several share a type, so swapping two bools or two doubles
        /// here still compiles but silently mixes up settings; keep this order in step with the
        /// PlaybackSettings constructor.
        /// </summary>
        public PlaybackSettings ReadAsSettings()
        {
            return new PlaybackSettings(IsImageIntegrated, IntegrationFrames, IsFilterAbove, FilterAbove, IsFilterBelow, FilterBelow, LoadFileRoiSettings, LoadFilePaletteSettings, AdjustFrameRate, FrameRate, AdjustEmissivity, Emissivity, AdjustBgTemp, BackgroundTemp, SelectedDisplayTime, LoadSteelSlagResults);
        }
    }
}

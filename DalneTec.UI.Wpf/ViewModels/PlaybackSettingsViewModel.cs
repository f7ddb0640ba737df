/*
 * Holds the editable playback options of a settings dialog, with each one exposed as a bindable
 * property. The constructor reads the product code and temperature units from the SettingsBase
 * resolved through the service locator. It then copies each value of the given PlaybackSettings
 * into the matching property and builds the display time choices. ReadAsSettings goes the other
 * way, building a new PlaybackSettings from the current property values, so the edited result is
 * available only by calling it. IsErfxSlicingEnabled and ShowSlagSettings are neither filled from
 * the settings nor written back, and they start as false.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Licensing;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using Prism.Mvvm;
using System;
using System.Collections.Generic;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class PlaybackSettingsViewModel : BindableBase
    {
        /// <summary>
        /// Captured once at construction, so Units does not follow later changes to the display
        /// settings.
        /// </summary>
        private TemperatureUnits _displayUnits;
        private bool _isImageIntegrated;
        private UInt16 _integrationFrames;
        /// <summary>
        /// Choices offered for IntegrationFrames, each double the one before. The value copied from
        /// the settings is not checked against this list.
        /// </summary>
        private ushort[] _integrationFramesList = { 2, 4, 8, 16, 32 };
        private bool _isFilterAbove;
        private int _filterAbove;
        private bool _isFilterBelow;
        private int _filterBelow;
        private bool _loadFileRoiSettings;
        private bool _loadFilePaletteSettings;
        private bool _adjustFrameRate;
        private double _frameRate;
        private bool _adjustEmissivity;
        private double _emissivity;
        private bool _adjustBgTemp;
        private float _backgroundTemp;
        private DisplayTime _selectedDisplayTime;
        private bool _isErfxSlicingEnabled;

        private bool _loadSteelSlagResults;
        private bool _showSlagSettings;

        public PlaybackSettingsViewModel(PlaybackSettings settings)
        {
            // GetInstance throws if the service locator has no SettingsBase registered, so
            // registration must happen before this view model is built.
            var settingsBase = ServiceLocator.Current.GetInstance<SettingsBase>();
            ProductCode = settingsBase.ProductCode;
            _displayUnits = settingsBase.DisplaySettings.TemperatureUnits;

            // Values go through the property setters, so each one raises a change notification
            // even before any view is bound. The setters never compare the old and new values.
            IsImageIntegrated = settings.IsImageIntegrated;
            IntegrationFrames = settings.IntegrationFrames;
            IsFilterAbove = settings.IsFilterAbove;
            FilterAbove = settings.FilterAbove;
            IsFilterBelow = settings.IsFilterBelow;
            FilterBelow = settings.FilterBelow;
            LoadFileRoiSettings = settings.LoadFileRoiSettings;
            LoadFilePaletteSettings = settings.LoadFilePaletteSettings;
            AdjustFrameRate = settings.AdjustFrameRate;
            FrameRate = settings.FrameRate;
            AdjustEmissivity = settings.AdjustEmissivity;
            Emissivity = settings.Emissivity;
            AdjustBgTemp = settings.AdjustBgTemp;
            BackgroundTemp = settings.BackgroundTemp;
            // The display time choices are built before SelectedDisplayTime is assigned, so the
            // list that holds the selected value already exists when the selection is set.
            InitialiseComboBoxes();
            SelectedDisplayTime = settings.DisplayTime;
            LoadSteelSlagResults = settings.LoadSteelSlagResults;
        }

        public ProductCode ProductCode { get; }

        /// <summary>
        /// The text is the enum member name as produced by ToString, not a localized label.
        /// </summary>
        public string Units => _displayUnits.ToString();

        public bool IsImageIntegrated
        {
            get { return _isImageIntegrated; }
            set { _isImageIntegrated = value; RaisePropertyChanged(nameof(IsImageIntegrated)); }
        }

        public UInt16 IntegrationFrames
        {
            get { return _integrationFrames; }
            set { _integrationFrames = value; RaisePropertyChanged(nameof(IntegrationFrames)); }
        }

        public UInt16[] IntegrationFramesList
        {
            get { return _integrationFramesList; }
            set { _integrationFramesList = value; RaisePropertyChanged(nameof(IntegrationFramesList)); }
        }

        public bool IsFilterAbove
        {
            get { return _isFilterAbove; }
            set { _isFilterAbove = value; RaisePropertyChanged(nameof(IsFilterAbove)); }
        }

        public int FilterAbove
        {
            get { return _filterAbove; }
            set { _filterAbove = value; RaisePropertyChanged(nameof(FilterAbove)); }
        }

        public bool IsFilterBelow
        {
            get { return _isFilterBelow; }
            set { _isFilterBelow = value; RaisePropertyChanged(nameof(IsFilterBelow)); }
        }

        public int FilterBelow
        {
            get { return _filterBelow; }
            set { _filterBelow = value; RaisePropertyChanged(nameof(FilterBelow)); }
        }

        public bool LoadFileRoiSettings
        {
            get { return _loadFileRoiSettings; }
            set { _loadFileRoiSettings = value; RaisePropertyChanged(nameof(LoadFileRoiSettings)); }
        }

        public bool LoadFilePaletteSettings
        {
            get { return _loadFilePaletteSettings; }
            set { _loadFilePaletteSettings = value; RaisePropertyChanged(nameof(LoadFilePaletteSettings)); }
        }


        public bool AdjustFrameRate
        {
            get { return _adjustFrameRate; }
            set { _adjustFrameRate = value; RaisePropertyChanged(nameof(AdjustFrameRate)); }
        }

        /// <summary>
        /// No range is enforced here, so a zero or negative rate is stored and passed unchanged to
        /// ReadAsSettings.
        /// </summary>
        public double FrameRate
        {
            get { return _frameRate; }
            set { _frameRate = value; RaisePropertyChanged(nameof(FrameRate)); }
        }

        public bool AdjustEmissivity
        {
            get { return _adjustEmissivity; }
            set { _adjustEmissivity = value; RaisePropertyChanged(nameof(AdjustEmissivity)); }
        }

        /// <summary>
        /// Not clamped, so any double, including one outside 0 to 1, is stored and written back as
        /// it is.
        /// </summary>
        public double Emissivity
        {
            get { return _emissivity; }
            set { _emissivity = value; RaisePropertyChanged(nameof(Emissivity)); }
        }

        public bool AdjustBgTemp
        {
            get { return _adjustBgTemp; }
            set { _adjustBgTemp = value; RaisePropertyChanged(nameof(AdjustBgTemp)); }
        }

        /// <summary>
        /// A float, unlike FrameRate and Emissivity which are doubles, and it is passed to
        /// PlaybackSettings as a float.
        /// </summary>
        public float BackgroundTemp
        {
            get { return _backgroundTemp; }
            set { _backgroundTemp = value; RaisePropertyChanged(nameof(BackgroundTemp)); }
        }

        public DisplayTime SelectedDisplayTime
        {
            get { return _selectedDisplayTime; }
            set { _selectedDisplayTime = value; RaisePropertyChanged(nameof(SelectedDisplayTime)); }
        }

        public bool IsErfxSlicingEnabled
        {
            get { return _isErfxSlicingEnabled; }
            set { _isErfxSlicingEnabled = value; RaisePropertyChanged(nameof(IsErfxSlicingEnabled)); }
        }

        public bool LoadSteelSlagResults
        {
            get { return _loadSteelSlagResults; }
            set { _loadSteelSlagResults = value; RaisePropertyChanged(nameof(LoadSteelSlagResults)); }
        }

        public bool ShowSlagSettings
        {
            get { return _showSlagSettings; }
            set
            {
                _showSlagSettings = value;
                RaisePropertyChanged(nameof(ShowSlagSettings));
            }
        }

        // used for the UI combo box
        public List<Tuple<DisplayTime, string>> AvailableDisplayTime { get; private set; }

        /// <summary>
        /// Each tuple pairs a DisplayTime value with its localized label from StringResources. Only
        /// File and Real are offered, in that order.
        /// </summary>
        private void InitialiseComboBoxes()
        {
            AvailableDisplayTime = new List<Tuple<DisplayTime, string>>();
            AvailableDisplayTime.Add(new Tuple<DisplayTime, string>(DisplayTime.File, StringResources.PlaybackSettings_DisplayTime_File));
            AvailableDisplayTime.Add(new Tuple<DisplayTime, string>(DisplayTime.Real, StringResources.PlaybackSettings_DisplayTime_Real));
        }

        /// <summary>
        /// Every call builds a fresh instance from the current property values, so later edits do
        /// not change an object already returned. ProductCode, the units and the choice lists are
        /// not part of the result.
        /// </summary>
        public PlaybackSettings ReadAsSettings() => new PlaybackSettings(
            isImageIntegrated: IsImageIntegrated,
            integrationFrames: IntegrationFrames,
            isFilterAbove: IsFilterAbove,
            filterAbove: FilterAbove,
            isFilterBelow: IsFilterBelow,
            filterBelow: FilterBelow,
            loadFileRoiSettings: LoadFileRoiSettings,
            loadFilePaletteSettings: LoadFilePaletteSettings,
            adjustFrameRate: AdjustFrameRate,
            frameRate: FrameRate,
            adjustEmissivity: AdjustEmissivity,
            emissivity: Emissivity,
            adjustBgTemp: AdjustBgTemp,
            backgroundTemp: BackgroundTemp,
            displayTime: SelectedDisplayTime,
            loadSteelSlagResults: LoadSteelSlagResults);
    }
}

/*
 * Holds the palette state for a temperature image view and turns it into colour tables. Every
 * setter writes to one shared PaletteSettings object: the selected palette, inversion, split
 * levels, temperature range and five isotherm colour bands. UpdateBasePalette builds the base
 * colour table and a reversed Color[] copy for display, and UpdateImagePalette then has
 * ImageHelper fill the lookup table that GetFramePalette hands out for colouring frames. An
 * IsothermPaletteEditorViewModel edits the isotherm bands, and its IsothermChanged event copies
 * them back into the settings. PaletteChanged tells listeners to redraw, and _inhibitEvent batches
 * range updates so the event and the table rebuild happen once. Settings can be exported to and
 * imported from .paletteconfig XML files, either picked by the user or found by ID in a
 * user-defined configuration list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Prism.Commands;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using IDialogService = DalneTec.Common.IDialogService;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Dispose must be called to detach the handlers this class attaches in its constructor and to
    /// dispose the isotherm editor it creates.
    /// </summary>
    public class PaletteControlViewModel : MessageViewModel, IDisposable
    {
        /// <summary>
        /// While true, the range setters skip rebuilding the lookup table and OnPaletteChanged
        /// raises nothing. The range setters save and restore the previous value, so a nested call
        /// cannot clear a flag that an outer caller set.
        /// </summary>
        private bool _inhibitEvent;
        /// <summary>
        /// The settings instance given to the constructor and returned by PaletteSettings.
        /// ImportPaletteSettings copies values into it member by member instead of replacing the
        /// field.
        /// </summary>
        private PaletteSettings _paletteSettings;

        /// <summary>
        /// Built once by the static constructor and shared by every instance. OnShowPalettes hands
        /// the list itself to the view, not a copy, so the view must not modify it.
        /// </summary>
        private static List<Color[]> _availablePalettes;
        private static List<Color[]> _availablePalettesInverted;
        private readonly ImageHelper _imageHelper = new ImageHelper();
        /// <summary>
        /// The colour table for the current palette, inversion and split choice, rebuilt by
        /// UpdateBasePalette. It stays null until the constructor's first UpdateBasePalette call,
        /// and its length scales the raw split values in TemperatureTopLevel and
        /// TemperatureMidLevel.
        /// </summary>
        internal int[] BasePalette { get; private set; }      
        /// <summary>
        /// The lookup table used to colour frames. It is passed by ref to GeneratePaletteLUT, which
        /// may fill this array or swap in another, so readers should go through FullPalette or
        /// GetFramePalette each time instead of keeping an old reference.
        /// </summary>
        private int[] _fullPalette = new int[65536];
        private UserDefinedConfigurationList _userDefinedConfigurationList;
        private bool _isSimplePaletteDisplay;
        private bool _hideIsothermPanel;
        private bool _isCalculatedImagePalette;
        private bool _showIsothermEditor;
        private bool _isSettingButtonAvailable;

        private bool _isSplitPaletteEnabled;
        private Brush _foregroundMidSplit;
        private Brush _foregroundTopSplit;
        private List<Color[]> _availableDisplayPalettes = new List<Color[]>();
        /// <summary>
        /// A non-zero offset makes IsRelativeTemperatures true, which switches the range setters
        /// into mirrored mode and lets AutoTemperatureMinC go below zero.
        /// </summary>
        private ushort _offsetDk;
        private int _autoTemperatureMaxC;
        private int _autoTemperatureMinC;
        /// <summary>
        /// Raw split positions on the scale of BasePalette.Length, not temperatures; the
        /// TemperatureTopLevel and TemperatureMidLevel getters convert them.
        /// </summary>
        private double _temperatureTopLevel;
        private double _temperatureMidLevel;
        /// <summary>
        /// Reversed ARGB form of BasePalette produced by CalculateDisplayPalette; its setter also
        /// pushes it into the isotherm editor.
        /// </summary>
        private Color[] _displayPalette;
        private bool _showAvailablePalettes;
        private IsothermPaletteEditorViewModel _isothermVM;
        private bool _isPaletteEnabled;

        public event EventHandler PaletteChanged;

        /// <summary>
        /// Converts all six stock palettes, normal and inverted, once per process. The two lists
        /// keep the same order, so an index picked in either list means the same palette.
        /// </summary>
        static PaletteControlViewModel()
        {
            _availablePalettes = new List<Color[]>();
            _availablePalettes.Add(CalculateDisplayPalette(ColorTable.CreatePalette1(false)));
            _availablePalettes.Add(CalculateDisplayPalette(ColorTable.CreatePalette2(false)));
            _availablePalettes.Add(CalculateDisplayPalette(ColorTable.CreatePalette3(false)));
            _availablePalettes.Add(CalculateDisplayPalette(ColorTable.CreatePalette4(false)));
            _availablePalettes.Add(CalculateDisplayPalette(ColorTable.CreatePalette5(false)));
            _availablePalettes.Add(CalculateDisplayPalette(ColorTable.CreatePalette6(false, 256, 64)));
            _availablePalettesInverted = new List<Color[]>();
            _availablePalettesInverted.Add(CalculateDisplayPalette(ColorTable.CreatePalette1(true)));
            _availablePalettesInverted.Add(CalculateDisplayPalette(ColorTable.CreatePalette2(true)));
            _availablePalettesInverted.Add(CalculateDisplayPalette(ColorTable.CreatePalette3(true)));
            _availablePalettesInverted.Add(CalculateDisplayPalette(ColorTable.CreatePalette4(true)));
            _availablePalettesInverted.Add(CalculateDisplayPalette(ColorTable.CreatePalette5(true)));
            _availablePalettesInverted.Add(CalculateDisplayPalette(ColorTable.CreatePalette6(true, 256, 64)));
        }

        /// <summary>
        /// Order matters here: the isotherm editor must exist before UpdateBasePalette runs,
        /// because setting DisplayPalette writes into it. The stored isotherm bands are then loaded
        /// into the editor only after the colour tables exist.
        /// </summary>
        public PaletteControlViewModel(PaletteSettings paletteSettings, UserDefinedConfigurationList userDefinedConfigurationList = null)
        {
            IsSettingsButtonAvailable = false;

            _paletteSettings = paletteSettings;
            // The offset is still zero at this point, so IsRelativeTemperatures is false and a
            // negative stored minimum is clamped to 0 in the auto value. PaletteRangeMinC itself
            // is not changed.
            AutoTemperatureMinC = _paletteSettings.PaletteRangeMinC;
            AutoTemperatureMaxC = _paletteSettings.PaletteRangeMaxC;
            // The split controls apply only when palette value 5 is selected. The same test is
            // repeated in SelectedPalette, the split setters and ImportPaletteSettings.
            IsSplitPaletteEnabled = _paletteSettings.SelectedPalette == 5;
            if (_paletteSettings.IsPaletteInverted)
            {
                ForegroundTopSplit = Brushes.White;
                ForegroundMidSplit = Brushes.Black;
            }
            else
            {
                ForegroundTopSplit = Brushes.Black;
                ForegroundMidSplit = Brushes.White;
            }

            _isothermVM = new IsothermPaletteEditorViewModel();
            _isothermVM.IsothermChanged += IsothermVM_IsothermChanged;

            AutoSetCommand = new DelegateCommand(OnAutoSet);
            ShowPalettesCommands = new DelegateCommand(OnShowPalettes);
            SelectPaletteCommand = new DelegateCommand<int?>(OnSelectPalette);
            CloseIsothermCommand = new DelegateCommand(OnCloseIsothermPalette);
            ImportCommand = new DelegateCommand(OnImport);
            ExportCommand = new DelegateCommand(OnExport);
            SettingsCommand = new DelegateCommand(OnSettings);

            ru.DisplaySettings.DisplayUnitsChanged += DisplaySettings_DisplayUnitsChanged;          
            _userDefinedConfigurationList = userDefinedConfigurationList;
            // The settings button is offered only when a list was supplied. OnSettings and
            // ApplyUserDefinedConfigurations dereference the list without a null check.
            if(_userDefinedConfigurationList != null)
            {
                IsSettingsButtonAvailable = true;
            }

            // Builds BasePalette, DisplayPalette and the lookup table, and raises PaletteChanged,
            // before anything reads TemperatureTopLevel or GetFramePalette.
            UpdateBasePalette();
            UpdateIsothermSettings();
        }

        public PaletteSettings PaletteSettings => _paletteSettings;

        public ICommand AutoSetCommand
        {
            get;
            set;
        }

        public ICommand ShowPalettesCommands
        {
            get;
            set;
        }

        public ICommand SelectPaletteCommand
        {
            get;
            set;
        }

        public ICommand CloseIsothermCommand
        {
            get;
            set;
        }

        public ICommand ImportCommand
        {
            get;
            set;
        }

        public ICommand ExportCommand
        {
            get;
            set;
        }

        public ICommand SettingsCommand
        {
            get;
            set;
        }

        public bool IsSimplePaletteDisplay
        {
            get { return _isSimplePaletteDisplay; }
            set
            {
                _isSimplePaletteDisplay = value;
                // Simple display always hides the isotherm panel, and turning simple display off
                // shows it again, overriding any separate HideIsothermPanel value.
                HideIsothermPanel = value;
                RaisePropertyChanged(nameof(IsSimplePaletteDisplay));
            }
        }

        public bool HideIsothermPanel
        {
            get { return _hideIsothermPanel; }
            set
            {
                _hideIsothermPanel = value;
                RaisePropertyChanged(nameof(HideIsothermPanel));
            }
        }

        public bool IsCalculatedImagePalette
        {
            get { return _isCalculatedImagePalette; }
            set
            {
                _isCalculatedImagePalette = value;
                RaisePropertyChanged(nameof(IsCalculatedImagePalette));
            }
        }

        /// <summary>
        /// Any PaletteState other than ContinousAuto reads as false, and writing false always
        /// selects Manual. The split level temperatures are re-announced because their bindings may
        /// depend on the mode.
        /// </summary>
        public bool IsContinuousAuto
        {
            get { return PaletteState == PaletteState.ContinousAuto; }
            set
            {
                PaletteState = value ? PaletteState.ContinousAuto : PaletteState.Manual;
                RaisePropertyChanged(nameof(IsContinuousAuto));
                RaisePropertyChanged(nameof(TemperatureTopLevel));
                RaisePropertyChanged(nameof(TemperatureMidLevel));
            }
        }

        public bool ShowIsothermEditor
        {
            get { return _showIsothermEditor; }
            set
            {
                _showIsothermEditor = value;
                RaisePropertyChanged(nameof(ShowIsothermEditor));
            }
        }

        public bool IsSettingsButtonAvailable
        {
            get { return _isSettingButtonAvailable; }
            set
            {
                _isSettingButtonAvailable = value;
                RaisePropertyChanged(nameof(IsSettingsButtonAvailable));
            }
        }

        public int SelectedPalette
        {
            get { return _paletteSettings.SelectedPalette; }
            // There is no equality check, so reselecting the current palette still rebuilds every
            // table and raises PaletteChanged.
            set
            {
                _paletteSettings.SelectedPalette = value;
                IsSplitPaletteEnabled = value == 5;
                UpdateBasePalette();
                RaisePropertyChanged(nameof(SelectedPalette));
            }
        }

        public bool IsSplitPaletteEnabled
        {
            get { return _isSplitPaletteEnabled; }
            set
            {
                _isSplitPaletteEnabled = value;
                RaisePropertyChanged(nameof(IsSplitPaletteEnabled));
            }
        }

        public Brush ForegroundMidSplit
        {
            get { return _foregroundMidSplit; }
            set
            {
                _foregroundMidSplit = value;
                RaisePropertyChanged(nameof(ForegroundMidSplit));
            }
        }
        public Brush ForegroundTopSplit
        {
            get { return _foregroundTopSplit; }
            set
            {
                _foregroundTopSplit = value;
                RaisePropertyChanged(nameof(ForegroundTopSplit));
            }
        }

        /// <summary>
        /// Writes are ignored without notification unless palette 5 is selected and the value
        /// actually differs; an accepted value rebuilds the base palette.
        /// </summary>
        public int PaletteSplitTop
        {
            get { return _paletteSettings.SplitTopLevel; }
            set
            {
                if (_paletteSettings.SelectedPalette == 5 && _paletteSettings.SplitTopLevel != value)
                {
                    _paletteSettings.SplitTopLevel = value;
                    UpdateBasePalette();
                    RaisePropertyChanged(nameof(PaletteSplitTop));
                }
            }
        }

        public int PaletteSplitMid
        {
            get { return _paletteSettings.SplitMidLevel; }
            set
            {
                if (_paletteSettings.SelectedPalette == 5 && _paletteSettings.SplitMidLevel != value)
                {
                    _paletteSettings.SplitMidLevel = value;
                    UpdateBasePalette();
                    RaisePropertyChanged(nameof(PaletteSplitMid));
                }
            }
        }

        /// <summary>
        /// Setting either value rebuilds the base palette. The text brushes swap white and black
        /// here exactly as in the constructor and ImportPaletteSettings, so all three places must
        /// stay in step.
        /// </summary>
        public bool IsPaletteInverted
        {
            get { return _paletteSettings.IsPaletteInverted; }
            set
            {
                _paletteSettings.IsPaletteInverted = value;
                if (value)
                {
                    ForegroundTopSplit = Brushes.White;
                    ForegroundMidSplit = Brushes.Black;
                }
                else
                {
                    ForegroundTopSplit = Brushes.Black;
                    ForegroundMidSplit = Brushes.White;
                }
                UpdateBasePalette();
                RaisePropertyChanged(nameof(IsPaletteInverted));
            }
        }

        public bool IsOffSetAvailable => OffSet != 0;

        public bool IsRelativeTemperatures => IsOffSetAvailable;

        /// <summary>
        /// Also records in the settings whether values are relative (offset non-zero). No change
        /// notification is raised, so bound views do not see a new offset until something else
        /// refreshes them.
        /// </summary>
        public ushort OffSet
        {
            get { return _offsetDk; }
            set
            {
                _offsetDk = value;
                _paletteSettings.RangeOffsetdK = _offsetDk;
                _paletteSettings.RangeRelativeValues = IsRelativeTemperatures;
            }
        }
        /// <summary>
        /// Rejects values equal to the current minimum or not below the current maximum. With
        /// relative temperatures the maximum is mirrored: starting from -10..10, setting -20 stores
        /// -20, then PaletteRangeMax = 20 runs with events inhibited. That nested call stores 20
        /// and its own mirror call PaletteRangeMin = -20 is a no-op because the value is unchanged.
        /// Afterwards the outer call rebuilds the table once and raises PaletteChanged once.
        /// </summary>
        public int PaletteRangeMin
        {
            get
            {
                return _paletteSettings.PaletteRangeMinC;
            }
            set
            {
                if (value != _paletteSettings.PaletteRangeMinC && value < _paletteSettings.PaletteRangeMaxC)
                {
                    _paletteSettings.PaletteRangeMinC = value;
                    if (IsRelativeTemperatures)
                    {
                        var inhibitEvent = _inhibitEvent;
                        _inhibitEvent = true;
                        PaletteRangeMax = -value;
                        _inhibitEvent = inhibitEvent;

                    }
                    // Skipped inside a batch such as the mirror step or SetContinuousAutoRange,
                    // whose caller rebuilds the table once at the end.
                    if (!_inhibitEvent)
                    {
                        UpdateImagePalette();
                    }
                    RaisePropertyChanged(nameof(PaletteRangeMin));
                    RaisePropertyChanged(nameof(TemperatureTopLevel));
                    RaisePropertyChanged(nameof(TemperatureMidLevel));
                    OnPaletteChanged();
                }
            }
        }

        /// <summary>
        /// Same rules as PaletteRangeMin, mirrored. It rejects values equal to the current maximum
        /// or not above the current minimum, and in relative mode it sets the minimum to the
        /// negated value with events inhibited.
        /// </summary>
        public int PaletteRangeMax
        {
            get
            {
                return _paletteSettings.PaletteRangeMaxC;
            }
            set
            {
                if (value != _paletteSettings.PaletteRangeMaxC && value > _paletteSettings.PaletteRangeMinC)
                {
                    _paletteSettings.PaletteRangeMaxC = value;
                    if (IsRelativeTemperatures)
                    {
                        var inhibitEvent = _inhibitEvent;
                        _inhibitEvent = true;
                        PaletteRangeMin = -value;
                        _inhibitEvent = inhibitEvent;
                    }
                    if (!_inhibitEvent)
                    {
                        UpdateImagePalette();
                    }
                    RaisePropertyChanged(nameof(PaletteRangeMax));
                    RaisePropertyChanged(nameof(TemperatureTopLevel));
                    RaisePropertyChanged(nameof(TemperatureMidLevel));
                    OnPaletteChanged();
                }
            }
        }
      
        /// <summary>
        /// Computed on each read; the setters of the two properties it depends on do not announce a
        /// change to it.
        /// </summary>
        public bool IsInvertPaletteVisible => !IsCalculatedImagePalette && !IsSimplePaletteDisplay;

        public PaletteState PaletteState
        {
            get
            {
                return _paletteSettings.PaletteState;
            }
            set
            {
                _paletteSettings.PaletteState = value;
                RaisePropertyChanged(nameof(PaletteState));
                RaisePropertyChanged(nameof(IsContinuousAuto));
            }
        }

        /// <summary>
        /// Plain stored values that nothing here reads or notifies about.
        /// </summary>
        public double TemperatureRangeMin
        {
            get; set;
        }

        public double TemperatureRangeMax
        {
            get; set;
        }

        public int AutoTemperatureMaxC
        {
            get { return _autoTemperatureMaxC; }
            set
            {
                _autoTemperatureMaxC = value;
                RaisePropertyChanged(nameof(TemperatureTopLevel));
                RaisePropertyChanged(nameof(TemperatureMidLevel));
            }
        }

        /// <summary>
        /// Outside relative mode, negative values are clamped to 0: -5 is stored as 0, while in
        /// relative mode -5 is stored as given.
        /// </summary>
        public int AutoTemperatureMinC
        {
            get { return _autoTemperatureMinC; }
            set
            {
                if (!IsRelativeTemperatures && value < 0)
                {
                    _autoTemperatureMinC = 0;
                }
                else
                {
                    _autoTemperatureMinC = value;
                }
                RaisePropertyChanged(nameof(TemperatureTopLevel));
                RaisePropertyChanged(nameof(TemperatureMidLevel));
            }
        }

        /// <summary>
        /// Scales the raw split position into the current range. For example, with a 256-entry
        /// BasePalette, a raw value of 128 and a range of 0..100, the result is 0 + 128 / 256 * 100
        /// = 50. The setter stores the raw value, not a temperature, and the getter needs
        /// BasePalette to be built.
        /// </summary>
        public double TemperatureTopLevel
        {
            get { return PaletteRangeMin + _temperatureTopLevel / BasePalette.Length * (PaletteRangeMax - PaletteRangeMin); }
            set
            {
                _temperatureTopLevel = value;
                RaisePropertyChanged(nameof(TemperatureTopLevel));
            }
        } 

        public double TemperatureMidLevel
        {
            // Same scaling as TemperatureTopLevel, applied to the raw mid split value.
            get { return PaletteRangeMin + _temperatureMidLevel / BasePalette.Length * (PaletteRangeMax - PaletteRangeMin); }
            set
            {
                _temperatureMidLevel = value;
                RaisePropertyChanged(nameof(TemperatureMidLevel));
            }
        }

        public int[] FullPalette
        {
            get { return _fullPalette; }
            set
            {
                _fullPalette = value;
                RaisePropertyChanged(nameof(FullPalette));
            }
        }

        /// <summary>
        /// Kept in step with the isotherm editor, which receives the same array on every
        /// assignment.
        /// </summary>
        public Color[] DisplayPalette
        {
            get { return _displayPalette; }
            set
            {
                _displayPalette = value;
                _isothermVM.DisplayPalette = _displayPalette;
                RaisePropertyChanged(nameof(DisplayPalette));
            }
        }

        public List<Color[]> AvailableDisplayPalettes
        {
            get { return _availableDisplayPalettes; }
            set
            {
                _availableDisplayPalettes = value;
                RaisePropertyChanged(nameof(AvailableDisplayPalettes));
            }
        }

        public bool ShowAvailablePalettes
        {
            get { return _showAvailablePalettes; }
            set
            {
                _showAvailablePalettes = value;
                RaisePropertyChanged(nameof(ShowAvailablePalettes));
            }
        }

        public IsothermPaletteEditorViewModel IsothermVM
        {
            get { return _isothermVM; }
            set
            {
                _isothermVM = value;
                RaisePropertyChanged(nameof(IsothermVM));
            }
        }

        public bool IsPaletteEnabled
        {
            get { return _isPaletteEnabled; }
            set
            {
                _isPaletteEnabled = value;
                RaisePropertyChanged(nameof(IsPaletteEnabled));
            }
        }

        /// <summary>
        /// Only re-announces IsothermVM so bindings re-read the editor; nothing is recalculated.
        /// </summary>
        public void UpdateIsotherm()
        {
            RaisePropertyChanged(nameof(IsothermVM));
        }

        /// <summary>
        /// The frame's bounds are compared with the current range converted to deci-Kelvin
        /// (relative or absolute as the offset dictates). Any mismatch triggers a rebuild from the
        /// current settings before the table is returned; otherwise the existing table is returned
        /// as is.
        /// </summary>
        public int[] GetFramePalette(int tempDKMin, int tempDKMax)
        {
            if(tempDKMin != TemperatureConverter.ConvertCelsiusToDeciKelvin(_paletteSettings.PaletteRangeMinC, IsRelativeTemperatures) || 
                tempDKMax != TemperatureConverter.ConvertCelsiusToDeciKelvin(_paletteSettings.PaletteRangeMaxC, IsRelativeTemperatures)) 
            {
                UpdateImagePalette();
            }
            return _fullPalette;
        }

        /// <summary>
        /// Touches only the enabled flags of the first two colour groups. Groups 3 to 5 are left as
        /// they are.
        /// </summary>
        internal void UpdateIsothermPalette(bool isIsotherm1Checked, bool isIsotherm2Checked)
        {
            IsothermVM.ColorGroup1.IsEnabled = isIsotherm1Checked;
            IsothermVM.ColorGroup2.IsEnabled = isIsotherm2Checked;
        }

        public IDialogService PaletteSettingsDialog { get; set; }

        public IDialogService ExceptionWindowDialog { get; set; }


        private void OnAutoSet()
        {
            // The maximum is applied before the minimum so that a new range lying wholly above the
            // old one is not rejected by the minimum's upper-bound check. A range lying wholly
            // below the old one applies the minimum first, so the maximum is not rejected by the
            // maximum's lower-bound check.
            try
            {
                if (_autoTemperatureMaxC <= PaletteRangeMin)
                {
                    PaletteRangeMin = _autoTemperatureMinC;
                }
                PaletteRangeMax = _autoTemperatureMaxC;
                PaletteRangeMin = _autoTemperatureMinC;
            }
            catch (Exception ex)
            {
                // Errors are logged and shown through ExceptionWindowDialog, which must be
                // assigned before the command can run, or the handler itself will throw.
                ErrorLogService.Error(GetType(), "Unable auto set the palette", ex, nameof(OnAutoSet));

                var viewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(viewModel);
            }
           
        }

        private void OnShowPalettes()
        {
            try
            {
                // Hands the view one of the shared static lists, chosen by the current inversion,
                // so the previews match how the selected palette will look.
                AvailableDisplayPalettes = IsPaletteInverted ? _availablePalettesInverted : _availablePalettes;
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to show available palettes", ex, nameof(OnShowPalettes));

                var viewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(viewModel);
            }

        }

        private void OnSelectPalette(int? paletteIndex)
        {
            try
            {
                // A null index makes no selection change, but the palette picker still closes.
                if (paletteIndex.HasValue)
                {
                    SelectedPalette = paletteIndex.Value;
                }
                ShowAvailablePalettes = false;
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), $"Unable to select the chosen palette at index {paletteIndex}", ex, nameof(OnSelectPalette));

                var viewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(viewModel);
            }
        }

        private void OnCloseIsothermPalette()
        {
            ShowIsothermEditor = false;
        }

        private void OnExport()
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    DefaultExt = ".paletteconfig",
                    FileName = "Palette",
                    Filter = StringResources.Palette_Filter + "(*.paletteconfig)|*.paletteconfig",
                    Title = StringResources.Palette_ExportPaletteConfig
                };

                // ShowDialog returns bool?, so comparing with true treats both cancel and null as
                // "do nothing".
                if (saveFileDialog.ShowDialog() == true)
                {
                    var fileName = saveFileDialog.FileName;
                    // Writes the whole settings object as produced by AsXml. Import reads the same
                    // file format through PaletteSettings.FromXml.
                    var file = new System.Xml.Linq.XDocument(_paletteSettings.AsXml());
                    file.Save(fileName);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while exporting Palette settings", ex, nameof(OnExport));

                var viewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(viewModel);
            }
        }

        private void OnSettings()
        {
            // No try/catch here. Both PaletteSettingsDialog and _userDefinedConfigurationList must
            // be non-null, which the constructor signals through IsSettingsButtonAvailable. The
            // edited configurations are copied back only when the dialog returns true.
            var viewModel = new PaletteSettingsWindowViewModel(_userDefinedConfigurationList.UserDefinedConfigurations);

            if (PaletteSettingsDialog.ShowNewDialog(viewModel) == true)
            {
                _userDefinedConfigurationList.UserDefinedConfigurations = viewModel.UserDefinedConfigurations;
            }
        }

        private void OnImport()
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    DefaultExt = ".paletteconfig",
                    Filter = StringResources.Palette_Filter + "(*.paletteconfig)|*.paletteconfig",
                    Title = StringResources.Palette_ImportPaletteConfig
                };

                if (openFileDialog.ShowDialog() == true)
                {
                    var fileName = openFileDialog.FileName;
                    // A missing file is turned into an exception so that it reaches the same catch
                    // block and message as an unreadable or malformed file.
                    if (!System.IO.File.Exists(fileName))
                    {
                        throw new System.IO.FileNotFoundException(StringResources.Roi_ImportFileException, fileName);
                    }
                    var file = System.Xml.Linq.XDocument.Load(fileName);
                    var importpaletteSettings = PaletteSettings.FromXml(file.Root);
                    ImportPaletteSettings(importpaletteSettings);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while importing Palette settings", ex, nameof(OnImport));

                // Import failures, including XML parse errors from FromXml, are shown in a message
                // box with no cancel button instead of the exception window the other commands
                // use.
                var radMessageBox = new RadMessageBox() { CancelButtonVisibility = Visibility.Collapsed, WindowStartupLocation = WindowStartupLocation.CenterOwner, CanClose = false };
                radMessageBox.DisplayDialog(StringResources.Palette_ImportPaletteError);
            }
        }

        /// <summary>
        /// Writes straight to the settings fields, bypassing the property setters. The
        /// min-below-max check, relative mirroring and per-change events do not run here, so an
        /// imported range is taken as stored. The offset and relative-value fields are not copied
        /// and keep their current values. Derived state, tables and UI notifications are refreshed
        /// once at the end.
        /// </summary>
        internal void ImportPaletteSettings(PaletteSettings importpaletteSettings)
        {
            //Update palettesettings value
            _paletteSettings.PaletteState = importpaletteSettings.PaletteState;
            _paletteSettings.PaletteRangeMinC = importpaletteSettings.PaletteRangeMinC;
            _paletteSettings.PaletteRangeMaxC = importpaletteSettings.PaletteRangeMaxC;
            _paletteSettings.SelectedPalette = importpaletteSettings.SelectedPalette;
            _paletteSettings.IsPaletteInverted = importpaletteSettings.IsPaletteInverted;
            _paletteSettings.SplitTopLevel = importpaletteSettings.SplitTopLevel;
            _paletteSettings.SplitMidLevel = importpaletteSettings.SplitMidLevel;

            // Isotherm bands are copied into the existing band objects, while
            // SetPaletteFromIsotherm replaces them with new IsothermColorSettings instances.
            _paletteSettings.IsothermColor1.IsEnabled = importpaletteSettings.IsothermColor1.IsEnabled;
            _paletteSettings.IsothermColor1.Color = importpaletteSettings.IsothermColor1.Color;
            _paletteSettings.IsothermColor1.Min = importpaletteSettings.IsothermColor1.Min;
            _paletteSettings.IsothermColor1.Max = importpaletteSettings.IsothermColor1.Max;

            _paletteSettings.IsothermColor2.IsEnabled = importpaletteSettings.IsothermColor2.IsEnabled;
            _paletteSettings.IsothermColor2.Color = importpaletteSettings.IsothermColor2.Color;
            _paletteSettings.IsothermColor2.Min = importpaletteSettings.IsothermColor2.Min;
            _paletteSettings.IsothermColor2.Max = importpaletteSettings.IsothermColor2.Max;

            _paletteSettings.IsothermColor3.IsEnabled = importpaletteSettings.IsothermColor3.IsEnabled;
            _paletteSettings.IsothermColor3.Color = importpaletteSettings.IsothermColor3.Color;
            _paletteSettings.IsothermColor3.Min = importpaletteSettings.IsothermColor3.Min;
            _paletteSettings.IsothermColor3.Max = importpaletteSettings.IsothermColor3.Max;

            _paletteSettings.IsothermColor4.IsEnabled = importpaletteSettings.IsothermColor4.IsEnabled;
            _paletteSettings.IsothermColor4.Color = importpaletteSettings.IsothermColor4.Color;
            _paletteSettings.IsothermColor4.Min = importpaletteSettings.IsothermColor4.Min;
            _paletteSettings.IsothermColor4.Max = importpaletteSettings.IsothermColor4.Max;

            _paletteSettings.IsothermColor5.IsEnabled = importpaletteSettings.IsothermColor5.IsEnabled;
            _paletteSettings.IsothermColor5.Color = importpaletteSettings.IsothermColor5.Color;
            _paletteSettings.IsothermColor5.Min = importpaletteSettings.IsothermColor5.Min;
            _paletteSettings.IsothermColor5.Max = importpaletteSettings.IsothermColor5.Max;

            // The auto range restarts from the imported range, and a negative minimum is clamped
            // to 0 unless an offset is set.
            AutoTemperatureMinC = _paletteSettings.PaletteRangeMinC;
            AutoTemperatureMaxC = _paletteSettings.PaletteRangeMaxC;
            
            IsSplitPaletteEnabled = _paletteSettings.SelectedPalette == 5;
            ForegroundTopSplit = _paletteSettings.IsPaletteInverted ? Brushes.White : Brushes.Black;
            ForegroundMidSplit = _paletteSettings.IsPaletteInverted ? Brushes.Black : Brushes.White;

            // UpdateBasePalette must come first so the lookup table and DisplayPalette reflect the
            // imported choice. The editor is then reloaded from the new bands, and UpdateUI
            // announces the properties that the direct field writes skipped.
            UpdateBasePalette();
            UpdateIsothermSettings();
            UpdateUI();
        }

        /// <summary>
        /// Needed after ImportPaletteSettings because its direct field writes raise no change
        /// notifications of their own.
        /// </summary>
        private void UpdateUI()
        {
            RaisePropertyChanged(nameof(PaletteRangeMin));
            RaisePropertyChanged(nameof(PaletteRangeMax));
            RaisePropertyChanged(nameof(IsContinuousAuto));
            RaisePropertyChanged(nameof(IsPaletteInverted));
            RaisePropertyChanged(nameof(SelectedPalette));
            RaisePropertyChanged(nameof(IsSplitPaletteEnabled));
            RaisePropertyChanged(nameof(ForegroundTopSplit));
            RaisePropertyChanged(nameof(ForegroundMidSplit));
        }

        /// <summary>
        /// Copies the settings into the editor (settings to editor). SetPaletteFromIsotherm does
        /// the reverse.
        /// </summary>
        private void UpdateIsothermSettings()
        {
            _isothermVM.ColorGroup1.SetGroup(_paletteSettings.IsothermColor1.IsEnabled, _paletteSettings.IsothermColor1.Color, _paletteSettings.IsothermColor1.Min, _paletteSettings.IsothermColor1.Max);
            _isothermVM.ColorGroup2.SetGroup(_paletteSettings.IsothermColor2.IsEnabled, _paletteSettings.IsothermColor2.Color, _paletteSettings.IsothermColor2.Min, _paletteSettings.IsothermColor2.Max);
            _isothermVM.ColorGroup3.SetGroup(_paletteSettings.IsothermColor3.IsEnabled, _paletteSettings.IsothermColor3.Color, _paletteSettings.IsothermColor3.Min, _paletteSettings.IsothermColor3.Max);
            _isothermVM.ColorGroup4.SetGroup(_paletteSettings.IsothermColor4.IsEnabled, _paletteSettings.IsothermColor4.Color, _paletteSettings.IsothermColor4.Min, _paletteSettings.IsothermColor4.Max);
            _isothermVM.ColorGroup5.SetGroup(_paletteSettings.IsothermColor5.IsEnabled, _paletteSettings.IsothermColor5.Color, _paletteSettings.IsothermColor5.Min, _paletteSettings.IsothermColor5.Max);
        }

        /// <summary>
        /// Runs on every isotherm edit: it copies the editor's bands into the settings, rebuilds
        /// the lookup table and raises PaletteChanged unless a batch is in progress.
        /// </summary>
        private void IsothermVM_IsothermChanged(object sender, EventArgs e)
        {
            SetPaletteFromIsotherm();
            OnPaletteChanged();
        }

        private void SetPaletteFromIsotherm()
        {
            // Each band is replaced with a new IsothermColorSettings built from the editor group,
            // reading ColorMin and ColorMax as the band bounds.
            _paletteSettings.IsothermColor1 = new IsothermColorSettings(_isothermVM.ColorGroup1.IsEnabled, _isothermVM.ColorGroup1.Color, _isothermVM.ColorGroup1.ColorMin, _isothermVM.ColorGroup1.ColorMax);
            _paletteSettings.IsothermColor2 = new IsothermColorSettings(_isothermVM.ColorGroup2.IsEnabled, _isothermVM.ColorGroup2.Color, _isothermVM.ColorGroup2.ColorMin, _isothermVM.ColorGroup2.ColorMax);
            _paletteSettings.IsothermColor3 = new IsothermColorSettings(_isothermVM.ColorGroup3.IsEnabled, _isothermVM.ColorGroup3.Color, _isothermVM.ColorGroup3.ColorMin, _isothermVM.ColorGroup3.ColorMax);
            _paletteSettings.IsothermColor4 = new IsothermColorSettings(_isothermVM.ColorGroup4.IsEnabled, _isothermVM.ColorGroup4.Color, _isothermVM.ColorGroup4.ColorMin, _isothermVM.ColorGroup4.ColorMax);
            _paletteSettings.IsothermColor5 = new IsothermColorSettings(_isothermVM.ColorGroup5.IsEnabled, _isothermVM.ColorGroup5.Color, _isothermVM.ColorGroup5.ColorMin, _isothermVM.ColorGroup5.ColorMax);
            UpdateImagePalette();
        }

        /// <summary>
        /// Fills the lookup table from the current settings and BasePalette. It needs BasePalette
        /// to be built, so it must not run before the first UpdateBasePalette.
        /// </summary>
        internal void UpdateImagePalette()
        {
            _imageHelper.GeneratePaletteLUT(ref _fullPalette, _paletteSettings, BasePalette);
        }

        /// <summary>
        /// The full rebuild, in order: base colour table, display copy (which also updates the
        /// isotherm editor), lookup table, then the PaletteChanged event.
        /// </summary>
        private void UpdateBasePalette()
        {
            BasePalette = ColorTable.CreatePalette(_paletteSettings.SelectedPalette, _paletteSettings.IsPaletteInverted, _paletteSettings.SplitTopLevel, _paletteSettings.SplitMidLevel);
            DisplayPalette = CalculateDisplayPalette(BasePalette);
            UpdateImagePalette();
            OnPaletteChanged();
        }

        /// <summary>
        /// The stored Celsius values are unchanged; re-announcing them only makes bound views
        /// re-read them under the new units.
        /// </summary>
        private void DisplaySettings_DisplayUnitsChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(PaletteRangeMin));
            RaisePropertyChanged(nameof(PaletteRangeMax));
        }

        /// <summary>
        /// Unpacks each packed ARGB int into a Color and reverses the order, so output index 0
        /// holds the last table entry. For example, 0xFF102030 gives A=0xFF, R=0x10, G=0x20,
        /// B=0x30; each byte cast keeps only the low 8 bits of the shifted value.
        /// </summary>
        private static Color[] CalculateDisplayPalette(int[] colorTable)
        {
            var displayPalette = new Color[colorTable.Length];
            int cntIn = colorTable.Length - 1;
            int cntOut = 0;
            while (cntIn >= 0)
            {
                //ARGB int to ARGB byte and add to display array
                var value = colorTable[cntIn];
                var alpha = (byte)(value >> 24);
                var red = (byte)(value >> 16);
                var green = (byte)(value >> 8);
                var blue = (byte)(value);
                displayPalette[cntOut] = Color.FromArgb(alpha, red, green, blue);
                cntIn--;
                cntOut++;
            }
            return displayPalette;
        }

        /// <summary>
        /// Suppressed while _inhibitEvent is set, so batched range changes produce no event;
        /// callers that need one after a batch must raise it themselves.
        /// </summary>
        private void OnPaletteChanged()
        {
            if (!_inhibitEvent)
            {
                PaletteChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Applies the auto range only when either bound differs from the current range by more
        /// than 1 degree, or always in relative mode. For example, current 0..30 with auto 20..40
        /// differs by 10 at the top, so it applies. The same order as OnAutoSet avoids rejections:
        /// from 50..80 to 20..40, 40 &lt;= 50, so the minimum 20 is set first, then the maximum 40.
        /// PaletteChanged is not raised, and the flag is reset to false rather than restored, so
        /// this must not run inside another batch.
        /// </summary>
        public void SetContinuousAutoRange()
        {
            if (Math.Abs(AutoTemperatureMaxC - PaletteRangeMax) > 1 || Math.Abs(AutoTemperatureMinC - PaletteRangeMin) > 1 || IsRelativeTemperatures)
            {
                _inhibitEvent = true;
                if (AutoTemperatureMaxC <= PaletteRangeMin)
                {
                    PaletteRangeMin = AutoTemperatureMinC;
                }
                PaletteRangeMax = AutoTemperatureMaxC;
                PaletteRangeMin = AutoTemperatureMinC;
                _inhibitEvent = false;
                // Rebuilds the table once, because the range setters skipped their own rebuilds
                // while the flag was set.
                UpdateImagePalette();
            }
        }

        /// <summary>
        /// Detaches the editor handler before disposing the editor, so a late IsothermChanged
        /// cannot reach this instance, then unhooks the display-units handler and calls the base
        /// Dispose.
        /// </summary>
        public override void Dispose()
        {
            if(_isothermVM != null)
            {
                _isothermVM.IsothermChanged -= IsothermVM_IsothermChanged;
                _isothermVM.Dispose();
            }            
            if(ru != null)
            {
                ru.DisplaySettings.DisplayUnitsChanged -= DisplaySettings_DisplayUnitsChanged;
            }
            base.Dispose();
        }

        /// <summary>
        /// Loads the palette file of the first configuration whose ID matches, through the same
        /// path as a manual import. An unknown ID, a null list of configurations or a missing file
        /// does nothing. The configuration list itself must have been supplied to the constructor.
        /// </summary>
        internal void ApplyUserDefinedConfigurations(int id)
        {
            if (_userDefinedConfigurationList.UserDefinedConfigurations != null)
            {
                var userDefinedConfiguration = _userDefinedConfigurationList.UserDefinedConfigurations.FirstOrDefault(item => item.ID == id);

                if (userDefinedConfiguration != null)
                {
                    string filePath = userDefinedConfiguration.PaletteConfigurationPath;

                    if (System.IO.File.Exists(filePath))
                    {
                        // Unlike OnImport there is no try/catch here, so XML load or parse errors
                        // propagate to the caller.
                        var file = System.Xml.Linq.XDocument.Load(filePath);
                        var importPaletteSettings = PaletteSettings.FromXml(file.Root);
                        ImportPaletteSettings(importPaletteSettings);
                    }
                }
            }
        }
    }
}

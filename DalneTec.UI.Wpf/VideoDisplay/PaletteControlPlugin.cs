/*
 * Drives the thermal palette panel of a video display. It keeps the palette choice, inversion,
 * split levels, Celsius range, auto state and five isotherm bands in a PaletteSettings object
 * shared with the display settings. From these it builds a 65536-entry lookup table that maps each
 * deci-Kelvin value to a packed ARGB color. Setters store into the settings, rebuild the base
 * color table and the lookup table, then re-push the host's current frame so it is redrawn. Once
 * PluginHost is set, the table is the host ThermalImageLayer's own PaletteLUT array, so rebuilds
 * write straight into what the layer reads. In continuous auto mode each incoming frame sets the
 * range, and the table is rebuilt once per frame.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf.D2D;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Interfaces;
using DalneTec.UI.Wpf.ViewModels;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.VideoDisplay;
/// <summary>
/// Exposed to the host through IVideoDisplayPlugin: the host reads ToolbarIcon, PluginContent,
/// ContentLocation and Visibility, assigns PluginHost and feeds frames to OnNewFrame, while the
/// panel view created here uses this object as its DataContext.
/// </summary>
public class PaletteControlPlugin : MessageViewModel, IVideoDisplayPlugin
{
    #region Fields

    /// <summary>
    /// Toolbar glyph and panel view; both stay null when the constructor is called with utFlag
    /// false, since only InitializePluginContent creates them.
    /// </summary>
    private System.Windows.Media.Visual _iconVisual;
    private System.Windows.Controls.Control _content;
    /// <summary>
    /// Deci-Kelvin bounds the lookup table was last built for; GetFramePalette compares requested
    /// bounds against them to decide whether to rebuild.
    /// </summary>
    private ushort _calcPalMinDK;
    private ushort _calcPalMaxDK;

    private ThermalImageLayer _thermalImageLayer;

    private readonly PaletteSettings _paletteSettings;
    private readonly VideoDisplayControlSettingsBase _displaySettings;
    /// <summary>
    /// Five scale labels in display units, index 0 at the range maximum and index 4 at the minimum;
    /// UpdateScaleValues mutates this same array and PaletteRangeScale exposes it.
    /// </summary>
    private readonly int[] _paletteScalePoints = new int[5];
    /// <summary>
    /// One entry per ushort value 0 to 65535. The fill code uses fixed offsets up to 65535, so any
    /// array held here must have at least that many entries; the PluginHost setter swaps this one
    /// for the layer's table.
    /// </summary>
    private int[] _fullPalette = new int[65536];
    private System.Windows.Visibility _visibility = System.Windows.Visibility.Collapsed;

    /// <summary>
    /// Swatch arrays for the six palettes, built once for all instances through
    /// CalculateDisplayPalette; OnShowPalettes publishes this list or the inverted one below,
    /// depending on IsPaletteInverted.
    /// </summary>
    private static readonly List<System.Windows.Media.Color[]> _availablePalettes = new(new[] {
                CalculateDisplayPalette(ColorTable.CreatePalette1(false)), 
                CalculateDisplayPalette(ColorTable.CreatePalette2(false)),
                CalculateDisplayPalette(ColorTable.CreatePalette3(false)),
                CalculateDisplayPalette(ColorTable.CreatePalette4(false)), 
                CalculateDisplayPalette(ColorTable.CreatePalette5(false)),
                CalculateDisplayPalette(ColorTable.CreatePalette6(false, 256, 64))
                });
    private static readonly List<System.Windows.Media.Color[]> _availablePalettesInverted = new(new[] {
                CalculateDisplayPalette(ColorTable.CreatePalette1(true)),
                CalculateDisplayPalette(ColorTable.CreatePalette2(true)),
                CalculateDisplayPalette(ColorTable.CreatePalette3(true)), 
                CalculateDisplayPalette(ColorTable.CreatePalette4(true)),
                CalculateDisplayPalette(ColorTable.CreatePalette5(true)),
                CalculateDisplayPalette(ColorTable.CreatePalette6(true, 256, 64)),
                });
    /// <summary>
    /// Empty until OnShowPalettes first assigns one of the two static lists.
    /// </summary>
    private List<System.Windows.Media.Color[]> _availableDisplayPalettes = new List<System.Windows.Media.Color[]>();

    /// <summary>
    /// Null when the display settings carry no user configurations, in which case the settings
    /// button is left unavailable.
    /// </summary>
    private readonly UserDefinedConfigurationList _userDefinedConfigurationList;
    private TemperatureUnits _displayTemperature;
    private bool _isSimplePaletteDisplay;
    private bool _hideIsothermPanel;
    private bool _showIsothermEditor;
    private bool _isSettingButtonAvailable;
    private bool _isSplitPaletteEnabled;
    private System.Windows.Media.Brush _foregroundMidSplit;
    private System.Windows.Media.Brush _foregroundTopSplit;
    private int _autoTemperatureMaxC;
    private int _autoTemperatureMinC;
    /// <summary>
    /// Raw split positions in base palette index units; the TemperatureTopLevel and
    /// TemperatureMidLevel getters turn them into Celsius.
    /// </summary>
    private double _temperatureTopLevel;
    private double _temperatureMidLevel;
    private System.Windows.Media.Color[] _displayPalette;
    private bool _showAvailablePalettes;
    private IsothermPaletteEditorViewModel _isothermVM;
    private bool _isPaletteEnabled;
    /// <summary>
    /// Null until PluginHost is assigned; OnAutoSet and OnPaletteChanged check for that.
    /// </summary>
    private IVideoDisplayPluginHost _pluginHost;

    #endregion

    #region Events

    public event EventHandler PaletteChanged;

    #endregion

    #region Constructor

    /// <summary>
    /// Order matters here. The isotherm editor must exist before UpdateBasePalette, because setting
    /// DisplayPalette forwards to it. The display units must be read before UpdateScaleValues
    /// converts the labels. Pass utFlag false to build the view model without creating any WPF
    /// content.
    /// </summary>
    public PaletteControlPlugin(VideoDisplayControlSettingsBase DisplaySettings, bool utFlag = true) : base(true)
    {
        IsSettingsButtonAvailable = false;

        this._paletteSettings = DisplaySettings.PaletteSettings;
        this._displaySettings = DisplaySettings;
        // A negative stored minimum reads back as -20 here, because the AutoTemperatureMinC setter
        // replaces any negative value.
        AutoTemperatureMinC = _paletteSettings.PaletteRangeMinC;
        AutoTemperatureMaxC = _paletteSettings.PaletteRangeMaxC;

        // Palette index 5 is the split palette; only then do the split level setters take effect.
        IsSplitPaletteEnabled = _paletteSettings.SelectedPalette == 5;
        UpdateSplitLabelBrushes();

        this._isothermVM = new IsothermPaletteEditorViewModel();
        _isothermVM.IsothermChanged += IsothermVM_IsothermChanged;

        this.AutoSetCommand = new DelegateCommand(OnAutoSet);
        this.ShowPalettesCommands = new DelegateCommand(OnShowPalettes);
        this.SelectPaletteCommand = new DelegateCommand<int?>(OnSelectPalette);
        this.CloseIsothermCommand = new DelegateCommand(() => ShowIsothermEditor = false);
        this.SettingsCommand = new DelegateCommand(OnSettings);

        ru.DisplaySettings.DisplayUnitsChanged += DisplaySettings_DisplayUnitsChanged;
        // Scale labels are converted into these units; the handler subscribed above keeps the
        // field current.
        _displayTemperature = ru.DisplaySettings.TemperatureUnits;

        _userDefinedConfigurationList = _displaySettings.UserDefinedConfigurations;
        if (_userDefinedConfigurationList != null)
        {
            this.IsSettingsButtonAvailable = true;
        }

        // Builds BasePalette, DisplayPalette and the lookup table. The level getters divide by
        // BasePalette.Length, so they cannot be read before this runs.
        UpdateBasePalette();
        UpdateScaleValues();
        UpdateIsothermSettings();
        if (utFlag)
        {
            InitializePluginContent();
        }
   }
    #endregion

    #region Properties

    /// <summary>
    /// Color table from ColorTable.CreatePalette for the current index, inversion and split levels.
    /// Entry 0 fills everything below the range and the last entry everything above it.
    /// </summary>
    internal int[] BasePalette { get; private set; }

    public bool IsIconEnabled { get; set; } = true;

    public PaletteSettings PaletteSettings { get { return _paletteSettings; } }

    /// <summary>
    /// Setting this also sets HideIsothermPanel to the same value, so turning on the simple display
    /// hides the isotherm panel; HideIsothermPanel can still be changed on its own afterwards.
    /// </summary>
    public bool IsSimplePaletteDisplay
    {
        get { return _isSimplePaletteDisplay; }
        set
        {
            _isSimplePaletteDisplay = value;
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

    /// <summary>
    /// True only for ContinousAuto; assigning false always selects Manual, whatever state was set
    /// before.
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

    /// <summary>
    /// Evaluated on every read and raises no change notification of its own.
    /// </summary>
    public bool IsAdvancedPaletteFeaturesEnabled => ru.ApplicationSettings.IsBasicMode == false;

    /// <summary>
    /// No range check and no equality check: assigning the current index again still rebuilds the
    /// base palette and the lookup table and re-pushes the current frame.
    /// </summary>
    public int SelectedPalette
    {
        get { return _paletteSettings.SelectedPalette; }
        set
        {
            _paletteSettings.SelectedPalette = value;
            IsSplitPaletteEnabled = (value == 5);
            UpdateBasePalette();

            RaisePropertyChanged(nameof(SelectedPalette));
            OnPaletteChanged();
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

    /// <summary>
    /// Top split label gets black text and mid label white for a normal palette; both are swapped
    /// when the palette is inverted.
    /// </summary>
    private void UpdateSplitLabelBrushes()
    {
        ForegroundTopSplit = _paletteSettings.IsPaletteInverted ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Black;
        ForegroundMidSplit = _paletteSettings.IsPaletteInverted ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.White;
    }

    public System.Windows.Media.Brush ForegroundMidSplit
    {
        get { return _foregroundMidSplit; }
        set
        {
            _foregroundMidSplit = value;
            RaisePropertyChanged(nameof(ForegroundMidSplit));
        }
    }

    public System.Windows.Media.Brush ForegroundTopSplit
    {
        get { return _foregroundTopSplit; }
        set
        {
            _foregroundTopSplit = value;
            RaisePropertyChanged(nameof(ForegroundTopSplit));
        }
    }

    /// <summary>
    /// Writes are ignored unless the split palette (index 5) is selected and the value differs. An
    /// accepted value rebuilds the palette and redraws the frame.
    /// </summary>
    public int PaletteSplitTop
    {
        get { return _paletteSettings.SplitTopLevel; }
        set
        {
            if (_paletteSettings.SelectedPalette == 5 &&
                _paletteSettings.SplitTopLevel != value)
            {
                _paletteSettings.SplitTopLevel = value;
                UpdateBasePalette();
                RaisePropertyChanged(nameof(PaletteSplitTop));
                OnPaletteChanged();
            }
        }
    }

    /// <summary>
    /// Same rules as PaletteSplitTop, applied to the mid level.
    /// </summary>
    public int PaletteSplitMid
    {
        get { return _paletteSettings.SplitMidLevel; }
        set
        {
            if (_paletteSettings.SelectedPalette == 5 &&
                _paletteSettings.SplitMidLevel != value)
            {
                _paletteSettings.SplitMidLevel = value;
                UpdateBasePalette();
                RaisePropertyChanged(nameof(PaletteSplitMid));
                OnPaletteChanged();
            }
        }
    }

    /// <summary>
    /// Refreshes the label brushes before rebuilding. It always re-pushes the frame, even when the
    /// value is unchanged.
    /// </summary>
    public bool IsPaletteInverted
    {
        get { return _paletteSettings.IsPaletteInverted; }
        set
        {
            _paletteSettings.IsPaletteInverted = value;

            UpdateSplitLabelBrushes();

            UpdateBasePalette();
            RaisePropertyChanged(nameof(IsPaletteInverted));
            OnPaletteChanged();
        }
    }

    /// <summary>
    /// Accepts only a new value strictly below the current maximum: with a range of 20 to 100, 100
    /// or 120 is ignored and 99 is taken. In continuous auto mode the table is not rebuilt here;
    /// OnNewFrame rebuilds it once both bounds are in place.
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

                if (PaletteState != PaletteState.ContinousAuto)
                {
                    UpdateImagePalette();
                    OnPaletteChanged();
                }

                // Scale labels and level notifications update in every state, unlike the table
                // rebuild above.
                RaisePropertyChanged(nameof(PaletteRangeMin));
                RaisePropertyChanged(nameof(TemperatureTopLevel));
                RaisePropertyChanged(nameof(TemperatureMidLevel));
                UpdateScaleValues();
            }
        }
    }

    /// <summary>
    /// Mirror of PaletteRangeMin: accepts only a value strictly above the current minimum, so with
    /// 20 to 100, 20 or 10 is ignored and 21 is taken.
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

                if (PaletteState != PaletteState.ContinousAuto)
                {
                    UpdateImagePalette();
                    OnPaletteChanged();
                }

                RaisePropertyChanged(nameof(PaletteRangeMax));
                RaisePropertyChanged(nameof(TemperatureTopLevel));
                RaisePropertyChanged(nameof(TemperatureMidLevel));
                UpdateScaleValues();
            }
        }
    }

    /// <summary>
    /// Always the same array instance; bindings see new values only through the notification raised
    /// by UpdateScaleValues.
    /// </summary>
    public int[] PaletteRangeScale
    {
        get { return _paletteScalePoints; }
    }

    /// <summary>
    /// Stored in the shared settings. It also notifies IsContinuousAuto, because that property is
    /// derived from this one.
    /// </summary>
    public PaletteState PaletteState
    {
        get { return _paletteSettings.PaletteState; }
        set
        {
            _paletteSettings.PaletteState = value;
            RaisePropertyChanged(nameof(PaletteState));
            RaisePropertyChanged(nameof(IsContinuousAuto));
        }
    }

    public double TemperatureRangeMin { get; set; }

    public double TemperatureRangeMax { get; set; }

    /// <summary>
    /// Stores the value unchecked; OnNewFrame and OnAutoSet then copy it into PaletteRangeMax.
    /// </summary>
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
    /// Any negative value becomes -20 rather than being kept or clamped to zero: -3 and -45 both
    /// become -20, while 0 stays 0. The result then becomes the range minimum in OnNewFrame and
    /// OnAutoSet.
    /// </summary>
    public int AutoTemperatureMinC
    {
        get { return _autoTemperatureMinC; }
        set
        {
            if (value < 0)
            {
                _autoTemperatureMinC = -20;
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
    /// The setter takes a position in base palette index units and the getter returns Celsius, so a
    /// read does not return what was written. With 256 palette entries, a range of 20 to 120 and a
    /// stored position of 128, the getter gives 20 + 128 / 256 * 100 = 70.
    /// </summary>
    public double TemperatureTopLevel
    {
        get
        {
            return PaletteRangeMin + ((_temperatureTopLevel / (BasePalette.Length) * (PaletteRangeMax - PaletteRangeMin)));
        }
        set
        {
            _temperatureTopLevel = value;
            RaisePropertyChanged(nameof(TemperatureTopLevel));
        }
    }

    /// <summary>
    /// Same conversion as TemperatureTopLevel, applied to the mid split position.
    /// </summary>
    public double TemperatureMidLevel
    {
        get
        {
            return PaletteRangeMin + ((_temperatureMidLevel / (BasePalette.Length) * (PaletteRangeMax - PaletteRangeMin)));
        }
        set
        {
            _temperatureMidLevel = value;
            RaisePropertyChanged(nameof(TemperatureMidLevel));
        }
    }

    /// <summary>
    /// Replacing the array changes which table later rebuilds write into; GetFramePalette returns
    /// whatever array is held here.
    /// </summary>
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
    /// Swatch colors in display order. They are forwarded to the isotherm editor so it shows the
    /// same palette, which is why the editor must exist before the first assignment.
    /// </summary>
    public System.Windows.Media.Color[] DisplayPalette
    {
        get { return _displayPalette; }
        set
        {
            _displayPalette = value;

            _isothermVM.DisplayPalette = _displayPalette;
            RaisePropertyChanged(nameof(DisplayPalette));
        }
    }

    public List<System.Windows.Media.Color[]> AvailableDisplayPalettes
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
    public IDialogService PaletteSettingsDialog { get; set; }

    public IDialogService ExceptionWindowDialog { get; set; }

    #region IVideoDisplayPlugin Implementation

    public System.Windows.Media.Visual ToolbarIcon { get { return _iconVisual; } }

    public PluginContentLocation ContentLocation { get { return PluginContentLocation.RightFullHeight; } }

    public System.Windows.Controls.Control PluginContent { get { return _content; } }

    /// <summary>
    /// Read from ShowPalettePanel in the display settings, so the panel state travels with them;
    /// the setter writes that flag as well as the local field.
    /// </summary>
    public System.Windows.Visibility Visibility
    {
        get
        {
            return _displaySettings.ShowPalettePanel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
        set
        {
            _visibility = value;
            _displaySettings.ShowPalettePanel = (value == System.Windows.Visibility.Visible);
            RaisePropertyChanged(nameof(Visibility));
        }
    }

    /// <summary>
    /// Always visible; writes are ignored.
    /// </summary>
    public bool IsIconVisible 
    { 
        get { return true; } 
        set { } 
    }

    /// <summary>
    /// Writes ShowPalettePanel, then goes through Visibility, which writes it again and raises its
    /// own notification.
    /// </summary>
    public bool IsIconChecked
    {
        get { return _displaySettings.ShowPalettePanel; }
        set
        {
            _displaySettings.ShowPalettePanel = value;
            Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            RaisePropertyChanged(nameof(IsIconChecked));
        }
    }

    public string IconToolTip
    {
        get { return Wpf.Resources.StringResources.VideoControl_PaletteTooltip; }
    }

    /// <summary>
    /// The host must expose a ThermalImageLayer or this setter throws. Afterwards the lookup table
    /// field refers to the layer's PaletteLUT array, so every later rebuild updates what the layer
    /// renders with. The table itself is not rebuilt during this assignment.
    /// </summary>
    public IVideoDisplayPluginHost PluginHost
    {
        get { return _pluginHost; }
        set
        {
            _pluginHost = value;
            _thermalImageLayer = _pluginHost.DisplayLayers.GetLayer<ThermalImageLayer>();
            if (_thermalImageLayer == null)
            {
                throw new Exception("PaletteControlPlugin Requires host with ThermalImageLayer");
            }

            _fullPalette = _thermalImageLayer.PaletteLUT;
        }
    }

    /// <summary>
    /// In continuous mode each frame supplies its own range. The maximum is set before the minimum,
    /// unless the new maximum is not above the old minimum, because each setter checks against the
    /// other bound's current value.
    /// </summary>
    public void OnNewFrame(ImageFrame frame)
    {
        // Frames are ignored outside continuous auto mode.
        if (this.PaletteState == PaletteState.ContinousAuto)
        {
            AutoTemperatureMaxC = (int)frame.MetaData.AutoPaletteMaxC;
            AutoTemperatureMinC = (int)frame.MetaData.AutoPaletteMinC;

            // Example: range 50 to 100 and a frame reporting 10 to 40. Since 40 is not above 50,
            // the minimum drops to 10 first (accepted, as 10 is below 100). Then the maximum 40 is
            // accepted, and the final assignment of 10 changes nothing. Without this step, 40
            // would be rejected and the range would end up as 10 to 100.
            if (AutoTemperatureMaxC <= this.PaletteRangeMin)
            {
                this.PaletteRangeMin = AutoTemperatureMinC;
            }
            this.PaletteRangeMax = AutoTemperatureMaxC;
            this.PaletteRangeMin = AutoTemperatureMinC;

            // The range setters skip the rebuild in this state, so the table is rebuilt once here
            // after both bounds are final.
            UpdateImagePalette();
        }
    }
    #endregion
    #endregion

    #region Commands

    public System.Windows.Input.ICommand AutoSetCommand { get; set; }
    public System.Windows.Input.ICommand ShowPalettesCommands { get; set; }
    public System.Windows.Input.ICommand SelectPaletteCommand { get; set; }
    public System.Windows.Input.ICommand CloseIsothermCommand { get; set; }
    public System.Windows.Input.ICommand SettingsCommand { get; set; }

    #endregion

    #region Command Methods

    /// <summary>
    /// One-shot form of the continuous update, using the auto range reported by the host's current
    /// frame. In manual state the range setters rebuild the table and redraw; in continuous state
    /// the next frame does so. Errors are logged and shown through ExceptionWindowDialog, which
    /// must have been assigned.
    /// </summary>
    private void OnAutoSet()
    {
        try
        {
            // Nothing happens without a host or a current frame.
            if (_pluginHost?.CurrentFrame == null)
            {
                return;
            }
            AutoTemperatureMaxC = (int)_pluginHost.CurrentFrame.MetaData.AutoPaletteMaxC;
            AutoTemperatureMinC = (int)_pluginHost.CurrentFrame.MetaData.AutoPaletteMinC;

            // Lowers the minimum first when needed, for the same reason as in OnNewFrame.
            if (AutoTemperatureMaxC <= this.PaletteRangeMin)
            {
                this.PaletteRangeMin = AutoTemperatureMinC;
            }
            this.PaletteRangeMax = AutoTemperatureMaxC;
            this.PaletteRangeMin = AutoTemperatureMinC;
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Unable auto set the palette", ex, "OnAutoSet");
            var dialogViewmodel = new ExceptionWindowViewModel(ex);
            this.ExceptionWindowDialog.ShowDialog(dialogViewmodel);
        }
    }

    /// <summary>
    /// The ends are converted from Celsius into display units and truncated to int; the three inner
    /// labels are spaced evenly and rounded half to even. With 0 to 10 °C the step is 2.5, giving
    /// 10, 8, 5, 2, 0. With 20 to 100 °C shown in Fahrenheit the step is 36, giving 212, 176, 140,
    /// 104, 68.
    /// </summary>
    private void UpdateScaleValues()
    {
        _paletteScalePoints[0] = (int)TemperatureConverter.ConvertValue(PaletteRangeMax, TemperatureUnits.C, _displayTemperature, false);
        _paletteScalePoints[4] = (int)TemperatureConverter.ConvertValue(PaletteRangeMin, TemperatureUnits.C, _displayTemperature, false);

        float totalDiff = (_paletteScalePoints[0] - _paletteScalePoints[4]) / 4f;
        for (int i = 1; i < 4; i++)
        {
            _paletteScalePoints[i] = (int)MathF.Round(_paletteScalePoints[0] - (i * totalDiff));
        }
        RaisePropertyChanged(nameof(PaletteRangeScale));
    }

    /// <summary>
    /// Chooses the swatch list that matches the current inversion; it does not change
    /// ShowAvailablePalettes.
    /// </summary>
    private void OnShowPalettes()
    {
        try
        {
            AvailableDisplayPalettes = IsPaletteInverted ? _availablePalettesInverted : _availablePalettes;
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Unable to show available palettes", ex, "OnShowPalettes");
            var dialogViewmodel = new ExceptionWindowViewModel(ex);
            this.ExceptionWindowDialog.ShowDialog(dialogViewmodel);
        }
    }

    /// <summary>
    /// A null index only closes the chooser. A value goes through SelectedPalette, and any
    /// exception from the rebuild is logged and shown in the exception dialog.
    /// </summary>
    private void OnSelectPalette(int? paletteIndex)
    {
        try
        {
            if (paletteIndex.HasValue)
            {
                SelectedPalette = paletteIndex.Value;
            }
            ShowAvailablePalettes = false;
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), $"Unable to select the chosen palette at index {paletteIndex}", ex, "OnSelectPalette");
            var dialogViewmodel = new ExceptionWindowViewModel(ex);
            this.ExceptionWindowDialog.ShowDialog(dialogViewmodel);
        }
    }

    /// <summary>
    /// Opens the settings dialog on the live PaletteSettings object and the configuration list.
    /// Nothing is applied unless the dialog returns true. Inversion goes through IsPaletteInverted,
    /// so brushes, table and frame all update. An imported settings set replaces everything via
    /// ImportPaletteSettings. The dialog view model is disposed in both outcomes.
    /// </summary>
    private void OnSettings()
    {
        var settingsDialog = new DialogService<PaletteSettingContent>();

        var viewModel = new PaletteSettingVM(this._userDefinedConfigurationList.UserDefinedConfigurations, this._paletteSettings, this.IsPaletteInverted);

        var result = settingsDialog.ShowNewDialog(viewModel);
        if (result == true)
        {
            this._userDefinedConfigurationList.UserDefinedConfigurations = viewModel.UserDefinedConfigurations;
            if(IsPaletteInverted!= viewModel.IsPaletteInverted)
            {
                IsPaletteInverted = viewModel.IsPaletteInverted;
            }

            if (viewModel._importPaletteSettingChanged)
            {
                this.ImportPaletteSettings(viewModel._paletteSettings);
            }
        }

        viewModel.Dispose();
    }

    /// <summary>
    /// The arguments serve only as a cache key. When they differ from the bounds of the last build,
    /// the table is rebuilt from PaletteRangeMin and PaletteRangeMax. The same array instance is
    /// returned each time.
    /// </summary>
    public int[] GetFramePalette(ushort tempDKMin, int tempDKMax)
    { 
        if (tempDKMin != _calcPalMinDK || tempDKMax != _calcPalMaxDK)
        {
            UpdateImagePalette();
        }
        return _fullPalette;
    }

    /// <summary>
    /// Only raises a notification; no settings or table values change.
    /// </summary>
    public void UpdateIsotherm()
    {
        RaisePropertyChanged(nameof(IsothermVM));
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Copies each value into the existing settings object, member by member for every isotherm, so
    /// references held elsewhere to it and to its isotherm objects stay current. Afterwards it
    /// resyncs the auto temperatures and rebuilds the base palette and table, which already sees
    /// the copied isotherms. It then refreshes the editor, split flag, brushes and scale, and
    /// notifies the bound properties.
    /// </summary>
    internal void ImportPaletteSettings(PaletteSettings importPaletteSettings)
    {
        _paletteSettings.PaletteState = importPaletteSettings.PaletteState;
        _paletteSettings.PaletteRangeMinC = importPaletteSettings.PaletteRangeMinC;
        _paletteSettings.PaletteRangeMaxC = importPaletteSettings.PaletteRangeMaxC;
        _paletteSettings.SelectedPalette = importPaletteSettings.SelectedPalette;
        _paletteSettings.IsPaletteInverted = importPaletteSettings.IsPaletteInverted;
        _paletteSettings.SplitTopLevel = importPaletteSettings.SplitTopLevel;
        _paletteSettings.SplitMidLevel = importPaletteSettings.SplitMidLevel;
        _paletteSettings.IsothermColor1.IsEnabled = importPaletteSettings.IsothermColor1.IsEnabled;
        _paletteSettings.IsothermColor1.Color = importPaletteSettings.IsothermColor1.Color;
        _paletteSettings.IsothermColor1.Min = importPaletteSettings.IsothermColor1.Min;
        _paletteSettings.IsothermColor1.Max = importPaletteSettings.IsothermColor1.Max;
        _paletteSettings.IsothermColor2.IsEnabled = importPaletteSettings.IsothermColor2.IsEnabled;
        _paletteSettings.IsothermColor2.Color = importPaletteSettings.IsothermColor2.Color;
        _paletteSettings.IsothermColor2.Min = importPaletteSettings.IsothermColor2.Min;
        _paletteSettings.IsothermColor2.Max = importPaletteSettings.IsothermColor2.Max;
        _paletteSettings.IsothermColor3.IsEnabled = importPaletteSettings.IsothermColor3.IsEnabled;
        _paletteSettings.IsothermColor3.Color = importPaletteSettings.IsothermColor3.Color;
        _paletteSettings.IsothermColor3.Min = importPaletteSettings.IsothermColor3.Min;
        _paletteSettings.IsothermColor3.Max = importPaletteSettings.IsothermColor3.Max;
        _paletteSettings.IsothermColor4.IsEnabled = importPaletteSettings.IsothermColor4.IsEnabled;
        _paletteSettings.IsothermColor4.Color = importPaletteSettings.IsothermColor4.Color;
        _paletteSettings.IsothermColor4.Min = importPaletteSettings.IsothermColor4.Min;
        _paletteSettings.IsothermColor4.Max = importPaletteSettings.IsothermColor4.Max;
        _paletteSettings.IsothermColor5.IsEnabled = importPaletteSettings.IsothermColor5.IsEnabled;
        _paletteSettings.IsothermColor5.Color = importPaletteSettings.IsothermColor5.Color;
        _paletteSettings.IsothermColor5.Min = importPaletteSettings.IsothermColor5.Min;
        _paletteSettings.IsothermColor5.Max = importPaletteSettings.IsothermColor5.Max;

        // A negative imported minimum becomes -20 here, through the AutoTemperatureMinC setter.
        AutoTemperatureMinC = _paletteSettings.PaletteRangeMinC;
        AutoTemperatureMaxC = _paletteSettings.PaletteRangeMaxC;
        UpdateBasePalette();
        UpdateIsothermSettings();
        IsSplitPaletteEnabled = _paletteSettings.SelectedPalette == 5;
        UpdateSplitLabelBrushes();
        UpdateScaleValues();
        UpdateUI();
    }

    /// <summary>
    /// Vectorized table build, used when SSE4.1 is available. Everything below the minimum gets the
    /// first palette color, everything above the maximum the last one, and the span between is the
    /// whole base palette stretched across it. Solid fills go first in four-entry blocks, then the
    /// gradient overwrites the span, then enabled isotherm bands overwrite their ranges. Exceptions
    /// are logged and not rethrown, which can leave the table partly written.
    /// </summary>
    internal unsafe void UpdateImagePaletteSSE()
    {
        try
        {
            // calculate the palette
            int[] colorPalette = BasePalette;

            // update our internal variables
            _calcPalMaxDK = TemperatureConverter.ConvertCelsiusToDeciKelvin(PaletteRangeMax);
            // Both bounds come from the Celsius range converted to deci-Kelvin and are cached for
            // GetFramePalette.
            _calcPalMinDK = TemperatureConverter.ConvertCelsiusToDeciKelvin(PaletteRangeMin);

            // The minimum is capped at 65530.
            if (_calcPalMinDK < 0)
                _calcPalMinDK = 0;
            else if (_calcPalMinDK > 65530)
                _calcPalMinDK = 65530;

            if (_calcPalMaxDK >= _fullPalette.Length)
            {
                _calcPalMaxDK = (ushort)(_fullPalette.Length - 1);
            }

            // Copies of the bounds, used by the gradient section.
            var minStart = _calcPalMinDK;
            var maxEnd = _calcPalMaxDK;
            var minColor = colorPalette[0];
            var maxColor = colorPalette[colorPalette.Length - 1];

            // the LUT, same as the step table, has both use a direct lookup
            // from the relative location 0: minStart, then from there until maxEnd
            // fill with the color at the indice it would be if it were a smooth color transition
            // then from maxEnd to 64k fill with the max color
            fixed (int* lutbase = &_fullPalette[0], colorPaletteBase = &colorPalette[0])
            {
                int* lut = lutbase;

                #region Prepare Parameters and Pointers

                // Number of whole four-entry blocks below the minimum and above the maximum. With
                // a minimum of 2933 and a maximum of 3733, that is 733 blocks (entries 0 to 2931)
                // below and 15450 blocks above.
                int minfill = _calcPalMinDK / 4;
                int maxfill = (65535 - _calcPalMaxDK) / 4;
                
                // Start of the boundary block at the high end. In the example it is 65535 - 15451
                // * 4 = 3731, so that block covers 3731 to 3734 and the solid blocks run from
                // 3735.
                int* maxfillptr = lutbase + 65535 - (maxfill + 1) * 4;

                // add is the boundary block at the low end and sub the one at the high end;
                // mintemp and maxtemp are the solid fill blocks. These defaults cover a remainder
                // of zero, where a boundary block lies wholly inside the span and holds only
                // placeholders that the gradient later overwrites.
                Vector128<int> add = Vector128.Create(maxColor);
                Vector128<int> sub = Vector128.Create(minColor);
                Vector128<int> mintemp = Vector128.Create(minColor);
                Vector128<int> maxtemp = Vector128.Create(maxColor);

                // Both ends are filled in the same iterations for as many blocks as the shorter
                // side has; the leftover blocks of the longer side are filled afterwards.
                int simd_loops = Math.Min(minfill, maxfill);

                // Lanes of the low boundary block that lie below the minimum take the min color.
                // In the example the remainder is 2933 - 2932 = 1, so entry 2932 gets the min
                // color and 2933 to 2935 get placeholders.
                int remainder = _calcPalMinDK - (minfill * 4);
                switch (remainder)
                {
                    case 1:
                        add = Vector128.Create(minColor, maxColor, maxColor, maxColor);
                        break;
                    case 2:
                        add = Vector128.Create(minColor, minColor, maxColor, maxColor);
                        break;
                    case 3:
                        add = Vector128.Create(minColor, minColor, minColor, maxColor);
                        break;
                }

                // Lanes of the high boundary block at or above the maximum take the max color. In
                // the example the remainder is 61802 - 61800 = 2, so 3731 and 3732 are
                // placeholders and 3733 and 3734 get the max color.
                remainder = (65535 - _calcPalMaxDK) - maxfill * 4;
                switch (remainder)
                {
                    case 1:
                        sub = Vector128.Create(minColor, minColor, minColor, maxColor);
                        break;
                    case 2:
                        sub = Vector128.Create(minColor, minColor, maxColor, maxColor);
                        break;
                    case 3:
                        sub = Vector128.Create(minColor, maxColor, maxColor, maxColor);
                        break;
                }

                // After this subtraction, at most one of the two counts is nonzero.
                minfill -= simd_loops;
                maxfill -= simd_loops;

                // The high boundary block is written just before the solid blocks that follow it.
                Sse2.Store(maxfillptr, sub);
                maxfillptr += 4;
                #endregion
                #region Perform SIMD Memory Copies
                for (int i = 0; i < simd_loops; i++)
                {
                    Sse2.Store(lut, mintemp);
                    lut += 4;

                    Sse2.Store(maxfillptr, maxtemp);
                    maxfillptr += 4;
                }
                for (int i = 0; i < minfill; i++)
                {
                    Sse2.Store(lut, mintemp);
                    lut += 4;
                }

                // The low boundary block goes directly after the solid blocks, at the largest
                // multiple of four not above the minimum.
                Sse2.Store(lut, add);

                for (int i = 0; i < maxfill; i++)
                {
                    Sse2.Store(maxfillptr, maxtemp);
                    maxfillptr += 4;
                }
                #endregion
                #region Perform Gradient Calculation
                // Base palette entries per table entry. With 256 palette colors over a span of
                // 800, the factor is 0.32, and the last entry of the span maps to floor(799 *
                // 0.32) = 255, the last palette color.
                float factor = (float)colorPalette.Length / (_calcPalMaxDK - _calcPalMinDK);
                // Whole four-entry blocks in the span; the rest is handled after the loop.
                int remainder_loop = (maxEnd - minStart) / 4;

                // one holds the palette positions of the four current entries and advances by four
                // steps per block. For factor 0.32, the first block floors to 0, 0, 0, 0 and the
                // second (1.28 to 2.24) to 1, 1, 1, 2.
                Vector128<float> two = Vector128.Create(factor * 4f);
                Vector128<float> one = Vector128.Create(0, factor, 2 * factor, 3 * factor);

                int* basepointer = lutbase + minStart;
                for (int i = 0; i < remainder_loop; i++)
                {
                    // Positions are floored, converted to integers and used as indices into the
                    // base palette.
                    Vector128<int> a = Sse2.ConvertToVector128Int32(Sse41.Floor(one));
                    one = Sse.Add(one, two);

                    basepointer[0] = colorPaletteBase[a.GetElement(0)];
                    basepointer[1] = colorPaletteBase[a.GetElement(1)];
                    basepointer[2] = colorPaletteBase[a.GetElement(2)];
                    basepointer[3] = colorPaletteBase[a.GetElement(3)];
                    basepointer += 4;
                }

                // Zero to three leftover entries, taken from the lanes of the next block of
                // positions.
                int loopcount = maxEnd - minStart - remainder_loop * 4;
                Vector128<int> v = Sse2.ConvertToVector128Int32(Sse41.Floor(one));
                for (int i = 0; i < loopcount; i++)
                {
                    basepointer[i] = colorPaletteBase[v.GetElement(i)];
                }
                #endregion
            }
            #region ISO Thermal
            // Enabled isotherm bands are written in order one to five after the gradient, so where
            // bands overlap the later one wins.
            if (_paletteSettings.IsothermColor1.IsEnabled == true)
            {
                ApplyIsothermRange(_paletteSettings.IsothermColor1);
            }
            if (_paletteSettings.IsothermColor2.IsEnabled == true)
            {
                ApplyIsothermRange(_paletteSettings.IsothermColor2);
            }
            if (_paletteSettings.IsothermColor3.IsEnabled == true)
            {
                ApplyIsothermRange(_paletteSettings.IsothermColor3);
            }
            if (_paletteSettings.IsothermColor4.IsEnabled == true)
            {
                ApplyIsothermRange(_paletteSettings.IsothermColor4);
            }
            if (_paletteSettings.IsothermColor5.IsEnabled == true)
            {
                ApplyIsothermRange(_paletteSettings.IsothermColor5);
            }
            #endregion
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error applying palette", ex, nameof(UpdateImagePaletteSSE));
        }
    }        

    /// <summary>
    /// Rebuilds the lookup table from the current range, base palette and isotherm bands. It
    /// delegates to the vectorized version when SSE4.1 is available; otherwise it fills the table
    /// with plain loops in the same layout: first color below the minimum, last color above the
    /// span, and the stretched base palette in between.
    /// </summary>
    internal unsafe void UpdateImagePalette()
    {
        if (Sse41.IsSupported)
        {
            UpdateImagePaletteSSE();
            return;
        }

        Stopwatch sw = Stopwatch.StartNew();
        // calculate the palette
        try
        {
            int[] colorPalette = BasePalette;

            // update our internal variables
            _calcPalMaxDK = TemperatureConverter.ConvertCelsiusToDeciKelvin(PaletteRangeMax);
            _calcPalMinDK = TemperatureConverter.ConvertCelsiusToDeciKelvin(PaletteRangeMin);

            if (_calcPalMinDK < 0)
                _calcPalMinDK = 0;

            if (_calcPalMaxDK >= _fullPalette.Length)
            {
                _calcPalMaxDK = (ushort)(_fullPalette.Length - 1);
            }

            var minColor = colorPalette[0];
            var maxColor = colorPalette[colorPalette.Length - 1];
            fixed (int* lutptr = &_fullPalette[0], colorptr = &colorPalette[0])
            {
                for (int i = 0; i < _calcPalMinDK; i++)
                    lutptr[i] = minColor;

                for (int i = _calcPalMaxDK; i < 65535; i++)
                    lutptr[i] = maxColor;

                // Same factor as the vectorized path, accumulated per entry: with 0.32, offsets 0
                // to 3 use palette index 0 and offset 4 uses index 1.
                float step = (float)colorPalette.Length / (_calcPalMaxDK - _calcPalMinDK);
                float workingStep = 0;
                for (int i = _calcPalMinDK; i < _calcPalMaxDK; i++)
                {
                    lutptr[i] = colorptr[(int)(workingStep)];
                    workingStep += step;
                }
            }
            #region ISO Thermal
            // Isotherm bands are applied last, in order, as in the vectorized path.
            if (_paletteSettings.IsothermColor1.IsEnabled == true)
            {
                ApplyIsothermRange(_paletteSettings.IsothermColor1);
            }
            if (_paletteSettings.IsothermColor2.IsEnabled == true)
            {
                ApplyIsothermRange(_paletteSettings.IsothermColor2);
            }
            if (_paletteSettings.IsothermColor3.IsEnabled == true)
            {
                ApplyIsothermRange(_paletteSettings.IsothermColor3);
            }
            if (_paletteSettings.IsothermColor4.IsEnabled == true)
            {
                ApplyIsothermRange(_paletteSettings.IsothermColor4);
            }
            if (_paletteSettings.IsothermColor5.IsEnabled == true)
            {
                ApplyIsothermRange(_paletteSettings.IsothermColor5);
            }
            #endregion
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, so the table may be partly updated.
            ErrorLogService.Error(GetType(), "Error applying palette", ex, nameof(UpdateImagePalette));
        }

        sw.Stop();
        long step1 = sw.ElapsedTicks;

        int[] _tempimage = new int[_fullPalette.Length];
        Array.Copy(_fullPalette, _tempimage, _fullPalette.Length);

        sw.Restart();

        sw.Stop();
        long step2 = sw.ElapsedTicks;
    }

    /// <summary>
    /// Rebuild and redraw for callers outside the property setters. It is skipped in continuous
    /// auto mode, where the next frame rebuilds the table.
    /// </summary>
    internal void RefreshPalette()
    {
        if (PaletteState != PaletteState.ContinousAuto)
        {
            UpdateImagePalette();
            OnPaletteChanged();
        }
    }

    /// <summary>
    /// Finds the first configuration with the given ID and imports the palette settings saved at
    /// its path. An unknown ID, a null inner collection or a missing file leaves everything
    /// unchanged. Errors from loading or parsing the file are not caught here. Expects
    /// _userDefinedConfigurationList to be set.
    /// </summary>
    internal void ApplyUserDefinedConfigurations(int id)
    {
        if (this._userDefinedConfigurationList.UserDefinedConfigurations != null)
        {
            var configuration = this._userDefinedConfigurationList.UserDefinedConfigurations.FirstOrDefault(item => item.ID == id);
            if (configuration != null)
            {
                var filePath = configuration.PaletteConfigurationPath;
                if (File.Exists(filePath))
                {
                    var settings = PaletteSettings.FromXml(XDocument.Load(filePath).Root);
                    this.ImportPaletteSettings(settings);
                }
            }
        }

    }

    /// <summary>
    /// Creates the panel view bound to this object, then the toolbar glyph. The glyph's style, text
    /// and brush are looked up in the view's resources, so the view must exist first, and
    /// FindResource throws if a key is missing.
    /// </summary>
    private void InitializePluginContent()
    {
        _content = new PaletteControlPluginContent()
        {
            DataContext = this
        };

        _iconVisual = new System.Windows.Controls.Viewbox
        {
            Child = new System.Windows.Controls.TextBlock
            {
                Style = _content.FindResource("PathMenuTextBlockGlyphStyle") as System.Windows.Style,
                Text = _content.FindResource("GlyphPalette") as string,
                Foreground = _content.FindResource("GrayClr") as System.Windows.Media.SolidColorBrush
            },
            Margin = new System.Windows.Thickness(5)
        };
    }

    /// <summary>
    /// Re-raises the bound properties whose backing values were changed directly during an import.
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
    /// Pushes the five stored isotherm bands into the editor's color groups; SetPaletteFromIsotherm
    /// does the reverse.
    /// </summary>
    private void UpdateIsothermSettings()
    {
        this._isothermVM.ColorGroup1.SetGroup(_paletteSettings.IsothermColor1.IsEnabled,
            _paletteSettings.IsothermColor1.Color, _paletteSettings.IsothermColor1.Min, _paletteSettings.IsothermColor1.Max);
        this._isothermVM.ColorGroup2.SetGroup(_paletteSettings.IsothermColor2.IsEnabled,
            _paletteSettings.IsothermColor2.Color, _paletteSettings.IsothermColor2.Min, _paletteSettings.IsothermColor2.Max);
        this._isothermVM.ColorGroup3.SetGroup(_paletteSettings.IsothermColor3.IsEnabled,
            _paletteSettings.IsothermColor3.Color, _paletteSettings.IsothermColor3.Min, _paletteSettings.IsothermColor3.Max);
        this._isothermVM.ColorGroup4.SetGroup(_paletteSettings.IsothermColor4.IsEnabled,
            _paletteSettings.IsothermColor4.Color, _paletteSettings.IsothermColor4.Min, _paletteSettings.IsothermColor4.Max);
        this._isothermVM.ColorGroup5.SetGroup(_paletteSettings.IsothermColor5.IsEnabled,
            _paletteSettings.IsothermColor5.Color, _paletteSettings.IsothermColor5.Min, _paletteSettings.IsothermColor5.Max);
    }

    /// <summary>
    /// Editor changes flow back into the settings and the table.
    /// </summary>
    private void IsothermVM_IsothermChanged(object sender, EventArgs e)
    {
        SetPaletteFromIsotherm();
    }

    /// <summary>
    /// Replaces each of the five isotherm settings with a new object built from the matching editor
    /// group, then rebuilds the table so the bands show.
    /// </summary>
    private void SetPaletteFromIsotherm()
    {
        _paletteSettings.IsothermColor1 = new IsothermColorSettings
            (_isothermVM.ColorGroup1.IsEnabled, _isothermVM.ColorGroup1.Color, _isothermVM.ColorGroup1.ColorMin, _isothermVM.ColorGroup1.ColorMax);
        _paletteSettings.IsothermColor2 = new IsothermColorSettings
            (_isothermVM.ColorGroup2.IsEnabled, _isothermVM.ColorGroup2.Color, _isothermVM.ColorGroup2.ColorMin, _isothermVM.ColorGroup2.ColorMax);
        _paletteSettings.IsothermColor3 = new IsothermColorSettings
            (_isothermVM.ColorGroup3.IsEnabled, _isothermVM.ColorGroup3.Color, _isothermVM.ColorGroup3.ColorMin, _isothermVM.ColorGroup3.ColorMax);
        _paletteSettings.IsothermColor4 = new IsothermColorSettings
            (_isothermVM.ColorGroup4.IsEnabled, _isothermVM.ColorGroup4.Color, _isothermVM.ColorGroup4.ColorMin, _isothermVM.ColorGroup4.ColorMax);
        _paletteSettings.IsothermColor5 = new IsothermColorSettings
            (_isothermVM.ColorGroup5.IsEnabled, _isothermVM.ColorGroup5.Color, _isothermVM.ColorGroup5.ColorMin, _isothermVM.ColorGroup5.ColorMax);

        UpdateImagePalette();
    }

    /// <summary>
    /// Overwrites table entries from the band's lower bound up to, but not including, its upper
    /// bound with the band color. ToArgb packs the color as alpha, red, green, blue from the high
    /// byte down, the same layout CalculateDisplayPalette reads from the base palette.
    /// </summary>
    private unsafe void ApplyIsothermRange(IsothermColorSettings settings)
    {
        // Set the LUT to the IsoColor setting within the range set by IsoColorMin and IsoColorMax.
        ushort tempMaxDK = TemperatureConverter.ConvertCelsiusToDeciKelvin(settings.Max);
        ushort tempMinDK = TemperatureConverter.ConvertCelsiusToDeciKelvin(settings.Min);
        // Reversed bounds are swapped, so Min 40 and Max 30 gives the band 30 to 40 °C. Equal
        // bounds give an empty band.
        if (tempMaxDK < tempMinDK)
        {
            ushort tempCalc = tempMaxDK;
            tempMaxDK = tempMinDK;
            tempMinDK = tempCalc;
        }

        if (tempMinDK < 0)
        {
            tempMinDK = 0;
        }
        if (tempMaxDK >= _fullPalette.Length)
        {
            tempMaxDK = (ushort)(_fullPalette.Length - 1);
        }
        try
        {
            int color = settings.Color.ToArgb();
            fixed (int* lutptr = &_fullPalette[0])
            {
                for (int i = tempMinDK; i < tempMaxDK; i++)
                    lutptr[i] = color;
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error applying isotherm", ex, nameof(ApplyIsothermRange));
        }
    }

    /// <summary>
    /// BasePalette is set first because both the swatch conversion and the table rebuild read it.
    /// </summary>
    private void UpdateBasePalette()
    {
        this.BasePalette = ColorTable.CreatePalette(_paletteSettings.SelectedPalette, _paletteSettings.IsPaletteInverted,
            _paletteSettings.SplitTopLevel, _paletteSettings.SplitMidLevel);
        DisplayPalette = CalculateDisplayPalette(this.BasePalette);
        UpdateImagePalette();
    }

    /// <summary>
    /// The range stays in Celsius; only the display units and the scale labels derived from them
    /// change.
    /// </summary>
    private void DisplaySettings_DisplayUnitsChanged(object sender, EventArgs e)
    {
        RaisePropertyChanged(nameof(PaletteRangeMin));
        RaisePropertyChanged(nameof(PaletteRangeMax));
        _displayTemperature = ru.DisplaySettings.TemperatureUnits;
        UpdateScaleValues();
    }

    /// <summary>
    /// Turns a packed color table into swatch colors in reverse order, so index 0 holds the last
    /// entry (the color used above the range). This matches the scale labels, where index 0 is the
    /// maximum.
    /// </summary>
    private static System.Windows.Media.Color[] CalculateDisplayPalette(int[] colorTable)
    {
        var result = new System.Windows.Media.Color[colorTable.Length];
        // reverse the order of the list so the colors appear the same order
        int k = colorTable.Length - 1;
        int j = 0;
        while (k >= 0)
        {
            var tmp = colorTable[k];

            // Whatever the local names, the bytes reach Color.FromArgb positionally as alpha, red,
            // green, blue: the top byte becomes alpha and the low byte blue. The masks apply after
            // widening to long, so packed values with the top bit set still yield the right byte.
            byte r = (byte)((tmp & 0xff000000) >> 24);
            byte g = (byte)((tmp & 0x00ff0000) >> 16);
            byte b = (byte)((tmp & 0x0000ff00) >> 8);
            byte a = (byte)((tmp & 0x000000ff) >> 0);
            result[j] = System.Windows.Media.Color.FromArgb(r, g, b, a);

            k--;
            j++;
        }

        return result;
    }

    /// <summary>
    /// Redraws by re-pushing the host's current frame so it is rendered with the new table; does
    /// nothing without a host or a frame.
    /// </summary>
    private void OnPaletteChanged()
    {
        if (_pluginHost != null && 
            _pluginHost.CurrentFrame != null)
        {
            _pluginHost.PushImageFrame(_pluginHost.CurrentFrame);
        }
    }

    /// <summary>
    /// Detaches both event handlers so this instance stops reacting to editor and unit changes, and
    /// drops the layer reference before the base class disposes.
    /// </summary>
    public override void Dispose()
    {
        if (_isothermVM != null)
        {
            _isothermVM.IsothermChanged -= IsothermVM_IsothermChanged;
        }

        if (ru != null)
        {
            ru.DisplaySettings.DisplayUnitsChanged -= DisplaySettings_DisplayUnitsChanged;
        }

        _thermalImageLayer = null;

        base.Dispose();
    }

    #endregion
}

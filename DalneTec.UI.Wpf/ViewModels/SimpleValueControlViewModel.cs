/*
 * Shows the current value of one selected tag as formatted text, with optional title, colours and
 * an alarm marker. The view model subscribes to the TagStore and receives every tag through
 * OnNext. It keeps only updates for SelectedTagId and turns each one into display text according
 * to the tag's data type. Its settings object is loaded by view id, and most property setters
 * write back into it. It is saved again on settings changes and on Dispose. Derived classes can
 * hook in through SelectedTypeOfTag, EditUserData and the virtual settings methods.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.Processors.CustomTag;
using DalneTec.Tags;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Themes;
using Prism.Commands;
using DalneTec.UI.Wpf.Converters;
using SlagDisplaySettings = DalneTec.UI.Wpf.DisplaySettings.SlagDisplaySettings;

namespace DalneTec.UI.Wpf.ViewModels;

/// <summary>
///     Serves as the view model and all of the event handling for the simple value control
/// </summary>
public class SimpleValueControlViewModel : MessageViewModel, ISlowObserver<Tag>, IObserver<Tag>
{
    /// <summary>
    /// Text shown whenever there is no usable value: on start, for a null value, and for a blank
    /// string tag.
    /// </summary>
    protected const string InvalidValueMarker = "----";
    protected bool _disposed;

    private bool _showDisplayTitle;

    //Services
    private CustomTagService _customTagService;

    private TagId _selectedTagId;
    private AlarmStatus? _alarmStatus;
    private Brush _alarmActiveMarkerBrush;
    private string _displayTitle;
    private string _tagValue;
    /// <summary>
    /// Numeric value behind the current text; it stays null for bool values, blank strings and
    /// unparsable strings.
    /// </summary>
    protected double? _rawTagValue;
    private int _roundDigits;
    private Brush _textBackgroundColor;
    private Brush _textColor;
    protected IDisposable _subscription;
    //     DisplaySettings from DalneTec.UI.Wpf.DisplaySettings
    protected SimpleValueControlSettings _simpleValueSettings;
    protected TagStore _tagStore;
    protected string _viewId;
    /// <summary>
    /// RoundDigits indexes this array, so only values 0 to 6 select a format; for example
    /// RoundDigits 2 picks "F2", which shows 3.14159 as 3.14.
    /// </summary>
    private string[] _stringDpFormats = ["F0", "F1", "F2", "F3", "F4", "F5", "F6"];
    public bool AllowDataSourceChange { get; set; } = true;
    /// <summary>
    /// The order matters. The subscription opens first, then the marker text is set, then settings
    /// load and are copied into the properties. The final GetTagUpdate pulls the tag's current
    /// value so the control shows something before the store pushes a new update.
    /// </summary>
    public SimpleValueControlViewModel(string viewId)
    {
        _viewId = viewId;

        SettingsCommand = new DelegateCommand(OnShowSettings);
        _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
        _customTagService = ServiceLocator.Current.GetInstance<CustomTagService>();

        _subscription = _tagStore.Subscribe(this);
        ru.ApplicationSettings.SettingChanged += ApplicationSettings_SettingChanged;

        TagValue = InvalidValueMarker;
        LoadSettings();

        SetDisplaySettings();

        GetTagUpdate();
    }
    #region Dialog Services

    public IDialogService SettingsDialog { get; set; }

    public IDialogService ExceptionWindowDialog { get; set; }

    #endregion


    #region Commands

    public ICommand SettingsCommand { get; private set; }

    #endregion


    #region Properties - Notify Property Changed

    /// <summary>
    /// The setters below that write into _simpleValueSettings need it to be non-null, so they can
    /// only run after LoadSettings. TextBackgroundColor, AlarmStatus and AlarmActiveMarkerBrush are
    /// not written back, so they are not saved.
    /// </summary>
    public TagId SelectedTagId
    {
        get => _selectedTagId;
        set
        {
            _selectedTagId = value;
            _simpleValueSettings.SelectedTagId = value;
            RaisePropertyChanged(nameof(SelectedTagId));
        }
    }

    /// <summary>
    /// A new brush is built from the theme colour on every read.
    /// </summary>
    public Brush MainBorderBrush => new SolidColorBrush(ThemeController.MainBorderBrush);

    public AlarmStatus? AlarmStatus
    {
        get => _alarmStatus;
        set
        {
            _alarmStatus = value;
            RaisePropertyChanged(nameof(AlarmStatus));
        }
    }

    public Brush AlarmActiveMarkerBrush
    {
        get => _alarmActiveMarkerBrush;
        set
        {
            _alarmActiveMarkerBrush = value;
            RaisePropertyChanged(nameof(AlarmActiveMarkerBrush));
        }
    }

    public string DisplayTitle
    {
        get => _displayTitle;
        set
        {
            _displayTitle = value;
            _simpleValueSettings.DisplayTitle = value;
            RaisePropertyChanged(nameof(DisplayTitle));
        }
    }

    public bool ShowDisplayTitle
    {
        get => _showDisplayTitle;
        set
        {
            _showDisplayTitle = value;
            _simpleValueSettings.ShowDisplayTitle = value;
            RaisePropertyChanged("ShowDisplayTitle");
        }
    }

    /// <summary>
    /// Used for writes from outside the stream. EditUserData runs only when the text actually
    /// changes, but the change notification is raised every time.
    /// </summary>
    public string TagValue
    {
        get => _tagValue;
        set
        {
            if (_tagValue != value)
            {
                _tagValue = value;
                EditUserData();
            }
            RaisePropertyChanged(nameof(TagValue));
        }
    }

    /// <summary>
    /// Path for values arriving from the tag stream. It sets the field directly, so EditUserData is
    /// not called, and it notifies only when the text differs. The raw value is always replaced,
    /// even when the text is unchanged.
    /// </summary>
    protected void SetTagValueFromStream(string displayValue, double? rawValue = null)
    {
        _rawTagValue = rawValue;
        if (_tagValue != displayValue)
        {
            _tagValue = displayValue;
            RaisePropertyChanged(nameof(TagValue));
        }
    }

    public int RoundDigits
    {
        get => _roundDigits;
        set
        {
            _roundDigits = value;
            _simpleValueSettings.RoundDigits = value;
            RaisePropertyChanged(nameof(RoundDigits));
        }
    }

    public Brush TextBackgroundColor
    {
        get => _textBackgroundColor;
        set
        {
            _textBackgroundColor = value;
            RaisePropertyChanged(nameof(TextBackgroundColor));
        }
    }

    public Brush TextColor
    {
        get => _textColor;
        set
        {
            _textColor = value;
            _simpleValueSettings.TextColor = value;
            RaisePropertyChanged(nameof(TextColor));
        }
    }

    #endregion


    #region Methods - Public

    /// <summary>
    /// Called for every tag the store publishes, so anything other than the selected tag is dropped
    /// at once.
    /// </summary>
    public void OnNext(Tag tag)
    {
        if (tag.Id != _selectedTagId)
            return;

        var data = tag.GetUnconvertedValue();
        if (data == null)
        {
            SetTagValueFromStream(InvalidValueMarker);
            return;
        }

        switch (data)
        {
            case TimedDouble timedDouble:
            {
                // Check if the value is valid
                if (timedDouble.IsValid && (DateTime.Now - timedDouble.TimeStamp).TotalSeconds < 5)
                {
                    // A TimedDouble is shown only if it is valid and under 5 seconds old.
                    // Otherwise nothing is updated and the previous text and alarm stay; for
                    // example, a timestamp 7 seconds old is ignored. This branch always formats
                    // with "F1", not RoundDigits.
                    SetTagValueFromStream(MetricToDisplayUnitConverter.ConvertAndAppendUnit(timedDouble.Value, timedDouble.DataContext, "F1"),
                        timedDouble.Value);
                    UpdateAlarmDisplay(timedDouble.AlarmStatus);

                    AlarmStatus = timedDouble.AlarmStatus;
                }

                break;
            }
            default:
            {
                if (tag.DataType == typeof(double))
                {
                    SelectedTypeOfTag(TypeOfTag.Number);
                    // Expression tags on a device whose name contains "UserData" are evaluated by
                    // the custom tag service rather than read from data. isMetric decides whether
                    // a unit is appended or only the number is formatted.
                    if (tag.Id.DeviceName.Contains("UserData") && tag.IsExpressionTag)
                    {
                        var customTagValue = _customTagService.EvaluateCustomTag(tag, out var isMetric);
                        var displayValue = isMetric
                            ? MetricToDisplayUnitConverter.AppendUnit(customTagValue,
                                _stringDpFormats[RoundDigits])
                            : customTagValue.ToString(
                                _stringDpFormats[RoundDigits], CultureInfo.CurrentCulture);
                        SetTagValueFromStream(displayValue, customTagValue);
                    }
                    else
                    {
                        var outValue = (double)data;
                        SetTagValueFromStream(
                            MetricToDisplayUnitConverter.ConvertAndAppendUnit(outValue, tag.DataContext,
                                _stringDpFormats[RoundDigits]), outValue);
                    }
                }
                else if (tag.DataType == typeof(int) || tag.DataType == typeof(short))
                {
                    SelectedTypeOfTag(TypeOfTag.Number);
                    var outValue = (int)data;
                    SetTagValueFromStream(
                        MetricToDisplayUnitConverter.ConvertAndAppendUnit(outValue, tag.DataContext,
                            _stringDpFormats[RoundDigits]), outValue);
                }
                else if (tag.DataType == typeof(bool))
                {
                    SelectedTypeOfTag(TypeOfTag.Bool);
                    SetTagValueFromStream(tag.GetValue<bool>().ToString());
                }
                else
                {
                    SelectedTypeOfTag(TypeOfTag.String);
                    var outVal = tag.GetValue<string>();
                    // A string tag that parses as an invariant-culture number is reformatted with
                    // RoundDigits in the current culture. For example, "2.5" with RoundDigits 0
                    // gives "2" (or "3", depending on rounding). Any other non-blank text is shown
                    // as is.
                    if (string.IsNullOrWhiteSpace(outVal))
                    {
                        SetTagValueFromStream(InvalidValueMarker);
                    }
                    else if (double.TryParse(outVal,NumberStyles.Float, CultureInfo.InvariantCulture,
                                 out var value))
                    {
                        SetTagValueFromStream(
                            value.ToString(_stringDpFormats[RoundDigits],
                                CultureInfo.CurrentCulture), value);
                    }
                    else
                    {
                        SetTagValueFromStream(outVal);
                    }
                }

                // Only TimedDouble values carry an alarm state, so every other type clears the
                // status and the marker.
                AlarmStatus = null;
                AlarmActiveMarkerBrush = null;
                break;
            }
        }
    }

    public void OnCompleted()
    {
    }

    public void OnError(Exception error)
    {
    }

    #endregion


    #region Methods - Public Virtual

    /// <summary>
    /// Takes the edited settings, persists them, copies them into the properties, and re-reads the
    /// tag. This way a changed tag or rounding takes effect at once instead of on the next update.
    /// </summary>
    public virtual void UpdateSettings(SimpleValueSettingsViewModel simpleValueSettingsViewModel)
    {
        _simpleValueSettings = simpleValueSettingsViewModel.ReadAsSettings();
        SaveDisplaySettings();

        SetDisplaySettings();

        GetTagUpdate();
    }

    /// <summary>
    /// The _disposed flag makes repeat calls do nothing. The settings are saved after the
    /// subscription and the event handler are released.
    /// </summary>
    public override void Dispose()
    {
        if (!_disposed)
        {
            _disposed = true;


            if (_subscription != null)
            {
                _subscription.Dispose();
                _subscription = null;
            }

            ru.ApplicationSettings.SettingChanged -= ApplicationSettings_SettingChanged;

            SaveDisplaySettings();

            base.Dispose();
        }
    }

    #endregion


    #region Methods - Public Load

    /// <summary>
    /// Replaces the settings and applies them to the properties. Unlike UpdateSettings, it does not
    /// save and does not re-read the tag.
    /// </summary>
    public void LoadSettings(SimpleValueControlSettings simpleValueControlSettings)
    {
        _simpleValueSettings = simpleValueControlSettings;
        SetDisplaySettings();
    }

    #endregion

    /// <summary>
    /// Same write as the first step of SaveDisplaySettings, but it does nothing when ru is null.
    /// </summary>
    internal void UpdateControlSetting() =>
        ru?.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _simpleValueSettings.AsString()));

    /// <summary>
    /// Red for high or low alarms, yellow for high or low warnings, no marker for null. Any other
    /// status value, for example one with no alarm, gets green.
    /// </summary>
    private void UpdateAlarmDisplay(AlarmStatus? alarmStatus)
    {
        switch (alarmStatus)
        {
            case null:
                AlarmActiveMarkerBrush = null;
                break;
            case DalneTec.Common.Enumerations.AlarmStatus.HighAlarm:
            case DalneTec.Common.Enumerations.AlarmStatus.LowAlarm:
                AlarmActiveMarkerBrush = Brushes.Red;
                break;
            case DalneTec.Common.Enumerations.AlarmStatus.HighWarning:
            case DalneTec.Common.Enumerations.AlarmStatus.LowWarning:
                AlarmActiveMarkerBrush = Brushes.Yellow;
                break;
            default:
                AlarmActiveMarkerBrush = Brushes.Green;
                break;
        }
    }

    #region Methods - Protected

    #region Event Handling

    /// <summary>
    /// The dialog edits a view model built from the current settings. They are applied only when
    /// ShowDialog returns true, so false or null leaves the control unchanged. Any exception is
    /// logged and shown in the exception dialog.
    /// </summary>
    public virtual void OnShowSettings()
    {
        try
        {
            //Show the settings dialog
            var simpleValueSettingsViewModel = new SimpleValueSettingsViewModel(_simpleValueSettings);
            simpleValueSettingsViewModel.AllowDataSourceChange = AllowDataSourceChange;
            var settingsResult = SettingsDialog.ShowDialog(simpleValueSettingsViewModel);

            if (settingsResult == true) UpdateSettings(simpleValueSettingsViewModel);
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Unable to open simple value settings window", ex,
                "OnShowSettings");
            var exceptionWindowViewModel = new ExceptionWindowViewModel(ex);
            ExceptionWindowDialog.ShowDialog(exceptionWindowViewModel);
        }
    }


    #endregion


    #region DataBind/Convert/Store Values

    //Saves The State To The Display Settings
    protected void SaveDisplaySettings()
    {
        ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _simpleValueSettings.AsString()));
        ru.DisplaySettings = ru.DisplaySettings;
    }

    /// <summary>
    /// Each assignment raises a change notification. Most setters also write the same value back
    /// into _simpleValueSettings.
    /// </summary>
    public virtual void SetDisplaySettings()
    {
        SelectedTagId = _simpleValueSettings.SelectedTagId;
        DisplayTitle = _simpleValueSettings.DisplayTitle;
        ShowDisplayTitle = _simpleValueSettings.ShowDisplayTitle;
        RoundDigits = _simpleValueSettings.RoundDigits;

        TextBackgroundColor = _simpleValueSettings.TextBackgroundColor;
        TextColor = _simpleValueSettings.TextColor;
    }

    #endregion


    //Forces the UI to update and the value immediately gets shown
    protected void GetTagUpdate()
    {
        //Update the UI with the value
        var tag = _tagStore.GetTag(SelectedTagId);
        // A tag id that is not in the store leaves the current text unchanged.
        if (tag != null)
            OnNext(tag);
    }

    /// <summary>
    /// Text colour follows the slag or steel colour only for views whose id contains one of these
    /// two names; other views keep their colour. The brushes are frozen, because the slag
    /// processor saves its settings from its own thread.
    /// </summary>
    private void ApplicationSettings_SettingChanged(object sender, SettingChangedEventArgs e)
    {
        // This runs for every setting change, whichever setting e names, and re-reads the slag
        // display settings each time.
        var tempSteelSlagDetection = SlagDisplaySettings.FromString(
            ru.ApplicationSettings.GetSetting(SlagDisplaySettings.SettingsName).Value);
        if (_viewId.Contains("Total Slag Percent"))
            TextColor = (Brush)new SolidColorBrush(tempSteelSlagDetection.SlagColor).GetAsFrozen();
        else if (_viewId.Contains("Total Steel Percent"))
            TextColor = (Brush)new SolidColorBrush(tempSteelSlagDetection.SteelColor).GetAsFrozen();
    }

    #endregion


    #region Methods - Protected Virtual

    //Load From The Display Settings
    public virtual void LoadSettings()
    {
        // The settings are looked up by _viewId, so each view keeps its own stored configuration.
        _simpleValueSettings =
            SimpleValueControlSettings.FromString(ru.DisplaySettings.GetControlSetting(_viewId).Value);
    }

    /// <summary>
    /// Hook called from OnNext with the detected kind of tag on each non-TimedDouble update; it
    /// does nothing here.
    /// </summary>
    public virtual void SelectedTypeOfTag(TypeOfTag typeOfTag)
    {
    }

    /// <summary>
    /// Hook called from the TagValue setter when the text changes; it does nothing here.
    /// </summary>
    public virtual void EditUserData()
    {
    }

    #endregion
}

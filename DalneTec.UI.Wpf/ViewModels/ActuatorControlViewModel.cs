/*
 * View model for one actuator device: it turns the device's tag updates into bindable properties,
 * draws scan temperature profiles as chart series and sends position and scan commands back
 * through DeviceService. Tags arrive through OnNext, are filtered by DeviceName and are dispatched
 * by tag name to property setters. ScanTemperatures tags become ThermalRangeSeriesData objects
 * that are written into a bounded ThermalRangeSeries on the UI dispatcher. Display settings are
 * parsed per view id, applied to axis properties, edited through a settings dialog and written
 * back under the same id. ThermalRangeSeriesData holds one scan with its timestamp and latest
 * flag, and ThermalRangeData holds one position and temperature point.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Tags;
using DalneTec.UI.Wpf.DisplaySettings;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Data;

namespace DalneTec.UI.Wpf.ViewModels
{
  /// <summary>
  /// Acts as an observer of Tag values, so whatever source it subscribes to drives all device-state
  /// properties through OnNext.
  /// </summary>
  public class ActuatorControlViewModel : MessageViewModel, IObserver<Tag>
  {
    #region Fields

    /// <summary>
    /// Key under which this control's display settings are read and stored.
    /// </summary>
    private string _viewId;
    /// <summary>
    /// Slot in ThermalRangeSeries used by AddToSeries; it wraps to 0 at ScanDisplayCount and is
    /// reset to 0 by OnClearGraph.
    /// </summary>
    private int _lastIdx = 0;
    /// <summary>
    /// Parsed settings; replaced only when the settings dialog is confirmed.
    /// </summary>
    private ActuatorControlSettings _displaySettings;

    public ICommand ScanNowCommand { get; set; }

    public ICommand ShowSettingsCommand { get; set; }

    public ICommand ScanLeftCommand { get; set; }

    public ICommand ScanRightCommand { get; set; }

    public ICommand ClearGraphCommand { get; set; }

    private double _minScanRange;
    private double _maxScanRange;
    private bool _invertX;
    private double _yAxisMin;
    private double _yAxisMax;
    private bool _showLegend;
    private double _actuatorPosition;
    /// <summary>
    /// True while a position request is pending; the ActuatorPosition setter clears it once the
    /// reported position is within 0.08 of the request.
    /// </summary>
    private bool _isPositionRequested;
    private double _requestedPosition;
    private bool _isScanning;
    private double _hotSpot;
    private DateTime? _lastScanTime;
    private string _deviceID;
    private string _ipAddress;
    private bool _isConnected;
    private bool _isDeviceEnabled;
    private bool _isDataTableExpanded;
    /// <summary>
    /// Defaults used as the scan range until ScanRangeStart and ScanRangeEnd tags arrive; they set
    /// the x origin of plotted scan points.
    /// </summary>
    private double _scanStartPos = -30.0;
    private double _scanEndPos = 30.0;
    private string _minLabel;
    private string _maxLabel;

    #endregion

    // Tag names
    private const string ScanStartTag
        = "ScanRangeStart";

    private const string ScanEndTag
        = "ScanRangeEnd";

    private const string HotSpotTag
        = "HotSpotPosition";

    private const string CurrentPositionTag
        = "CurrentPosition";
    /// <summary>
    /// Several of these constants also serve as property names in RaisePropertyChanged calls, so a
    /// tag name and its bound property name must stay identical.
    /// </summary>
    private const string LastScanTimeTag
       = "LastScanTime";
    private const string ScanTemperaturesTag
       = "ScanTemperatures";
    private const string IsScanningTag
       = "IsScanning";

    private const string IsConnectedTag = "IsConnected";
    private const string IsDeviceEnabledTag = "IsDeviceEnabled";
    private const string IPAddressTag = "IPAddress";
    /// <summary>
    /// The device's "Name" tag fills DeviceID; it does not change DeviceName, which is the key used
    /// for filtering.
    /// </summary>
    private const string DeviceNameTag = "Name";

    /// <summary>
    /// The dialog services for modal windows
    /// </summary>
    public IDialogService ActuatorSettingsDialog { get; set; }
    /// <summary>
    /// Shown from each command handler's catch block with the caught exception.
    /// </summary>
    public IDialogService ExceptionDialog { get; set; }

    /// <summary>
    /// Device name
    /// </summary>
    public string DeviceName { get; set; }

    public double MinScanRange
    {
      get { return _minScanRange; }
      set
      {
        _minScanRange = value;
        RaisePropertyChanged ("MinScanRange");
      }
    }

    public double MaxScanRange
    {
      get { return _maxScanRange; }
      set
      {
        _maxScanRange = value;
        RaisePropertyChanged ("MaxScanRange");
      }
    }

    public bool InvertX
    {
      get { return _invertX; }
      set
      {
        _invertX = value;
        RaisePropertyChanged ("InvertX");
      }
    }

    public double YAxisMinimum
    {
      get { return _yAxisMin; }
      set
      {
        _yAxisMin = value;
        RaisePropertyChanged ("YAxisMinimum");
      }
    }

    public double YAxisMaximum
    {
      get { return _yAxisMax; }
      set
      {
        _yAxisMax = value;
        RaisePropertyChanged ("YAxisMaximum");
      }
    }

    public bool ShowLegend
    {
      get { return _showLegend; }
      set
      {
        _showLegend = value;
        RaisePropertyChanged ("ShowLegend");
      }
    }

    public double ActuatorPosition
    {
      get { return _actuatorPosition; }
      set
      {
        // Example: request 5.0 and reported 4.95 gives a difference of 0.05, so the request flag
        // clears and RequestedPosition follows the real position again.
        _actuatorPosition = value;

        if (!ShowRequestedPosition)
        {
          _isPositionRequested = false;
        }

        RaisePropertyChanged ("ActuatorPosition");
        // RequestedPosition and ShowRequestedPosition depend on ActuatorPosition, so both are
        // re-raised with it.
        RaisePropertyChanged ("RequestedPosition");
        RaisePropertyChanged ("ShowRequestedPosition");
      }
    }

    public double RequestedPosition
    {
      // With no pending request, the getter returns the actual position, so the scan buttons step
      // from where the actuator really is.
      get { return _isPositionRequested ? _requestedPosition : ActuatorPosition; }

      set
      {
        /* Only trigger if value change is large enough */
        if (Math.Abs (_requestedPosition - value) > 0.08
            && value >= MinScanRange
            && value <= MaxScanRange)
        {
          // The guard compares against the last stored request, not the displayed value, and
          // ignores values outside MinScanRange..MaxScanRange. Example: stored 0 and range -30..30
          // means 0.05 is ignored while 0.1 passes, so a 0.1 button step always clears the
          // threshold.
          _requestedPosition = value;
          _isPositionRequested = true;
          RaisePropertyChanged ("RequestedPosition");
          // After notifying, SetPosition is sent on a background task; the lambda reads
          // _requestedPosition when it runs, so a quick second change can send the newer value.
          RaisePropertyChanged ("ShowRequestedPosition");

          /* Send command */
          System.Threading.Tasks.Task.Factory.StartNew (
              () => DeviceService.SendDeviceCommand (
                  new TagId (DeviceName, "SetPosition"),
                  _requestedPosition
              )
          );
        }
      }
    }

    public bool IsScanning
    {
      get { return _isScanning; }
      set
      {
        _isScanning = value;
        RaisePropertyChanged (IsScanningTag);
      }
    }

    public bool ShowRequestedPosition
    {
      get
      {
        // Uses the same 0.08 threshold as the setter, so the marker hides once the actuator
        // arrives.
        return Math.Abs (RequestedPosition - ActuatorPosition) > 0.08;
      }
    }

    public double HotSpot
    {
      get { return _hotSpot; }
      set
      {
        _hotSpot = value;
        RaisePropertyChanged ("HotSpot");
      }
    }

    public DateTime? LastScanTime
    {
      get { return _lastScanTime; }
      set
      {
        _lastScanTime = value;
        // This value later becomes the timestamp of the next scan series built in
        // UpdateScanTemperatures.
        RaisePropertyChanged (LastScanTimeTag);
      }
    }

    public string DeviceID
    {
      get { return _deviceID; }
      set
      {
        _deviceID = value;
        RaisePropertyChanged ("DeviceID");
      }
    }

    public string IPAddress
    {
      get { return _ipAddress; }
      set
      {
        _ipAddress = value;
        RaisePropertyChanged (IPAddressTag);
      }
    }

    public bool IsConnected
    {
      get { return _isConnected; }
      set
      {
        _isConnected = value;
        RaisePropertyChanged (IsConnectedTag);
        // The two derived flags read IsConnected, so they are re-raised here and in
        // IsDeviceEnabled.
        RaisePropertyChanged ("IsControlEnabled");
        RaisePropertyChanged ("IsConnectionError");
      }
    }

    public bool IsDeviceEnabled
    {
      get { return _isDeviceEnabled; }
      set
      {
        _isDeviceEnabled = value;
        RaisePropertyChanged (IsDeviceEnabledTag);
        RaisePropertyChanged ("IsControlEnabled");
        RaisePropertyChanged ("IsConnectionError");
      }
    }

    public bool IsControlEnabled
    {
      // Enabled and connected allows control. Enabled and disconnected shows a connection error. A
      // disabled device shows neither.
      get { return IsDeviceEnabled && IsConnected; }
    }

    public bool IsConnectionError
    {
      get { return IsDeviceEnabled && !IsConnected; }
    }

    /// <summary>
    /// Chart series of recent scans, changed only inside the dispatcher call in
    /// UpdateScanTemperatures and by OnClearGraph.
    /// </summary>
    public RadObservableCollection<ThermalRangeSeriesData> ThermalRangeSeries
    { get; set; }

    public bool IsDataTableExpanded
    {
      get
      {
        return _isDataTableExpanded;
      }
      set
      {
        _isDataTableExpanded = value;
        RaisePropertyChanged ("IsDataTableExpanded");
      }
    }

    public string MinLabel
    {
      get { return _minLabel; }
      set
      {
        _minLabel = value;
        RaisePropertyChanged ("MinLabel");
      }
    }

    public string MaxLabel
    {
      get { return _maxLabel; }
      set
      {
        _maxLabel = value;
        RaisePropertyChanged ("MaxLabel");
      }
    }

    /// <summary>
    /// Creates a new <see cref="ActuatorControlViewModel"/>
    /// </summary>
    /// <param name="deviceName">Device name</param>
    /// <param name="viewId">View id</param>
    public ActuatorControlViewModel (string deviceName, string viewId)
    {
      ThermalRangeSeries = new RadObservableCollection<ThermalRangeSeriesData>();
      ru = ServiceLocator.Current.GetInstance<SettingsBase>();

      DeviceName = deviceName;
      _viewId = viewId;
      // Settings must be parsed before SetDisplaySettings runs below, since that method copies
      // every value out of _displaySettings.
      _displaySettings = ActuatorControlSettings.FromString (
          ru.DisplaySettings.GetControlSetting (_viewId).Value
      );

      ScanNowCommand = new DelegateCommand (OnScanNow);
      ShowSettingsCommand = new DelegateCommand (OnShowSettings);
      ScanLeftCommand = new DelegateCommand (OnScanLeft);
      ScanRightCommand = new DelegateCommand (OnScanRight);
      ClearGraphCommand = new DelegateCommand (OnClearGraph);

      // Applies the settings to the axis properties; autoscale does nothing yet because the series
      // is empty.
      SetDisplaySettings();
    }

    #region Button Handlers

    /// <summary>
    /// Respond to ScanNow button being pressed
    /// </summary>
    private void OnScanNow ()
    {
      try
      {
        // Presses are ignored while the device reports a scan in progress through the IsScanning
        // tag.
        if (IsScanning)
        {
          return;
        }

        // The catch covers only starting the task; exceptions thrown by SendDeviceCommand stay
        // inside the returned task.
        System.Threading.Tasks.Task.Factory.StartNew (
            () => DeviceService.SendDeviceCommand (
                new TagId (DeviceName, "ScanNow"),
                (Object)null
            )
        );
      }
      catch (Exception ex)
      {
        ErrorLogService.Error (GetType(),
           "Unable to initiate scan",
            ex, "OnScanNow"
        );

        ExceptionWindowViewModel vm = new ExceptionWindowViewModel (ex);
        ExceptionDialog.ShowDialog (vm);
      }
    }

    /// <summary>
    /// Respond to settings button being pressed
    /// </summary>
    private void OnShowSettings ()
    {
      try
      {
        ActuatorSettingsWindowViewModel vm = new ActuatorSettingsWindowViewModel();
        // Seeds the dialog with the current settings. On OK the new settings replace them, are
        // saved under the view id and are reapplied. Cancel changes nothing.
        vm.UpdateFromSettings (_displaySettings);

        if (ActuatorSettingsDialog.ShowDialog (vm) == true)
        {
          _displaySettings = vm.ReadAsSettings();
          ru.DisplaySettings.UpdateControlSetting (
              new SimpleConfiguration (_viewId, _displaySettings.AsString()));

          SetDisplaySettings();
        }
      }
      catch (Exception ex)
      {
        ErrorLogService.Error (GetType(),
           "Unable to open actuator display settings window",
            ex, "OnShowSettings"
        );

        ExceptionWindowViewModel vm = new ExceptionWindowViewModel (ex);
        ExceptionDialog.ShowDialog (vm);
      }
    }

    /// <summary>
    /// Respond to scan left button being pressed
    /// </summary>
    private void OnScanLeft ()
    {
      try
      {
        // With an inverted X axis the direction swaps, so "left" raises the position by 0.1 to
        // match what the chart shows.
        if (_displaySettings.InvertX)
        {
          RequestedPosition += 0.1;
        }
        else
        {
          RequestedPosition -= 0.1;
        }
      }
      catch (Exception ex)
      {
        ErrorLogService.Error (GetType(),
           "Unable to set actuator position left",
            ex, "OnScanLeft"
        );

        ExceptionWindowViewModel vm = new ExceptionWindowViewModel (ex);
        ExceptionDialog.ShowDialog (vm);
      }
    }

    /// <summary>
    /// Respond to scan right button being pressed
    /// </summary>
    private void OnScanRight ()
    {
      try
      {
        // Mirror of OnScanLeft: with an inverted axis "right" lowers the position.
        if (_displaySettings.InvertX)
        {
          RequestedPosition -= 0.1;
        }
        else
        {
          RequestedPosition += 0.1;
        }
      }
      catch (Exception ex)
      {
        ErrorLogService.Error (GetType(),
           "Unable to set actuator position right",
            ex, "OnScanRight"
        );

        ExceptionWindowViewModel vm = new ExceptionWindowViewModel (ex);
        ExceptionDialog.ShowDialog (vm);
      }
    }

    // Clear graph
    private void OnClearGraph ()
    {
      try
      {
        ThermalRangeSeries.Clear();
        // Resetting the slot index makes the next scan start at the first slot again.
        _lastIdx = 0;
      }
      catch (Exception ex)
      {
        ErrorLogService.Error (GetType(), "Unable to clear actuator graph", ex, "OnClearGraph");

        ExceptionWindowViewModel vm = new ExceptionWindowViewModel (ex);
        ExceptionDialog.ShowDialog (vm);
      }
    }
    #endregion

    #region Observer Methods

    /// <summary>
    /// Errors and completion from the tag source are ignored; the view keeps its last values.
    /// </summary>
    public void OnError (Exception error)
    {
    }

    public void OnCompleted ()
    {
    }

    /// <summary>
    /// Tag value has been updated
    /// </summary>
    /// <param name="value">New tag value</param>
    public void OnNext (Tag value)
    {
      // Tags for any other device are dropped here.
      if (value.Id.DeviceName != DeviceName)
      {
        return;
      }

      // Nothing follows the switch, so break and return end the call the same way; unknown tag
      // names are ignored.
      switch (value.Id.TagName)
      {
        case IsConnectedTag:
          IsConnected = value.GetValue<bool>();
          return;

        case IsDeviceEnabledTag:
          IsDeviceEnabled = value.GetValue<bool>();
          return;

        case DeviceNameTag:
          DeviceID = value.GetValue<string>();
          break;

        case IPAddressTag:
          IPAddress = value.GetValue<string>();
          return;

        case IsScanningTag:
          IsScanning = value.GetValue<bool>();
          break;

        case ScanStartTag:
          // Scan start and end are only stored and affect x positions from the next
          // ScanTemperatures update, not series already drawn.
          _scanStartPos = value.GetValue<double>();
          break;

        case ScanEndTag:
          _scanEndPos = value.GetValue<double>();
          break;

        case LastScanTimeTag:
          // A raw value that is not a DateTime gives null, which clears LastScanTime.
          LastScanTime = value.GetUnconvertedValue() as DateTime?;
          return;

        case ScanTemperaturesTag:
          // Any value that is not a TimedDoubleCollection is ignored by UpdateScanTemperatures.
          UpdateScanTemperatures (value.GetUnconvertedValue());
          return;

        case HotSpotTag:
          HotSpot = value.GetValue<double>();
          break;

        case CurrentPositionTag:
          ActuatorPosition = value.GetValue<double>();
          break;
      }
    }

    /// <summary>
    /// Updates the scan chart with temperature data
    /// </summary>
    /// <param name="v">Tag value for scan temperatures</param>
    private void UpdateScanTemperatures (object v)
    {
      TimedDoubleCollection values = v as TimedDoubleCollection;

      if (values is not null)
      {
        // Points start at the smaller end of the range and step 0.1 per sample, whatever the
        // sample count. Example: start 30 and end -30 begin at -30, and 601 samples reach about
        // 30.
        var x = _scanEndPos < _scanStartPos ? _scanEndPos : _scanStartPos;
        var rangeData = new System.Collections.Generic.List<ThermalRangeData>();

        foreach (TimedDouble val in values.Values)
        {
          rangeData.Add (new ThermalRangeData (x, val.Value));
          x += 0.1;
        }

        // If no LastScanTime tag has arrived, the local current time labels the series.
        var d = LastScanTime.HasValue ? LastScanTime.Value : DateTime.Now;
        var data = new ThermalRangeSeriesData (d, rangeData);
        // Invoke runs the update on the UI thread and blocks this caller until it ends; suspending
        // notifications lets the chart see the add and the rescale as one change.
        Application.Current.Dispatcher.Invoke (() =>
        {
          ThermalRangeSeries.SuspendNotifications();
          AddToSeries (data);
          UpdateAutoScale();
          ThermalRangeSeries.ResumeNotifications();
        });
      }
    }

    /// <summary>
    /// Add new temperature point to the chart
    /// </summary>
    /// <param name="data">Temperature data</param>
    private void AddToSeries (ThermalRangeSeriesData data)
    {
      // Prepend it with the new scan
      int idx = _lastIdx++;

      // Remove old series for better performance
      while (ThermalRangeSeries.Count > 0
          && ThermalRangeSeries.Count > _displaySettings.ScanDisplayCount)
      {
        // Trims when the series count exceeds ScanDisplayCount, for example after the setting is
        // lowered. It removes at idx and moves on, or removes from the front once idx passes the
        // end. A ScanDisplayCount of 0 or less leaves only the new scan.
        if (idx >= ThermalRangeSeries.Count)
        {
          ThermalRangeSeries.RemoveAt (0);
        }
        else
        {
          ThermalRangeSeries.RemoveAt (idx++);
        }
      }

      if (_lastIdx >= _displaySettings.ScanDisplayCount)
      {
        _lastIdx = 0;
      }

      // Remove 'latest' flag from old entries
      foreach (var val in ThermalRangeSeries)
      {
        // Older series lose the latest flag; the new one gets it from its constructor.
        val.IsLatest = false;
      }

      // Insert or add series to display it
      if (_lastIdx >= ThermalRangeSeries.Count)
      {
        // The slot written is the incremented and wrapped _lastIdx: a slot at or past the end is
        // appended, otherwise the series already there is replaced.
        ThermalRangeSeries.Add (data);
      }
      else
      {
        ThermalRangeSeries.RemoveAt (_lastIdx);
        ThermalRangeSeries.Insert (_lastIdx, data);
      }
    }

    /// <summary>
    /// Update autoscale
    /// </summary>
    private void UpdateAutoScale ()
    {
      if (ThermalRangeSeries.Count == 0)
      {
        // With no series the current axis limits stay as they are.
        return;
      }

      // Calculate min/max X range
      if (_displaySettings.AutoScaleX)
      {
        // X limits span every series' positions, padded 1 below and 2 above. Example: positions
        // -30..30 give -31..32. An empty scan counts as 0.
        MinScanRange = ThermalRangeSeries.Min (
            x => x.RangeData.Any () ? x.RangeData.Min (y => y.Position) : 0
        ) - 1.0;
        MaxScanRange = ThermalRangeSeries.Max (
            x => x.RangeData.Any () ? x.RangeData.Max (y => y.Position) : 0
        ) + 2.0;
      }

      // Calculate min/max Y range
      if (_displaySettings.AutoScaleY)
      {
        // Y limits are padded by 10 on each side. Example: temperatures 20..80 give 10..90.
        YAxisMinimum = ThermalRangeSeries.Min (
            x => x.RangeData.Any () ? x.RangeData.Min (y => y.Temperature) : 0
        ) - 10.0;
        YAxisMaximum = ThermalRangeSeries.Max (
            x => x.RangeData.Any () ? x.RangeData.Max (y => y.Temperature) : 0
        ) + 10.0;
      }
    }

    /// <summary>
    /// Set display settings
    /// </summary>
    private void SetDisplaySettings ()
    {
      // Manual limits are applied first and autoscale then overrides them when enabled and data
      // exists. MinScanRange and MaxScanRange also bound accepted RequestedPosition values.
      MinScanRange = _displaySettings.MinX;
      MaxScanRange = _displaySettings.MaxX;
      YAxisMinimum = _displaySettings.MinY;
      YAxisMaximum = _displaySettings.MaxY;
      MinLabel = _displaySettings.MinLabel;
      MaxLabel = _displaySettings.MaxLabel;
      ShowLegend = _displaySettings.ShowLegend;
      InvertX = _displaySettings.InvertX;

      UpdateAutoScale();
    }

    internal void UpdateControlSetting()
    {
      if (ru != null)
      {
        // Writes the current settings back under the view id, the same call OnShowSettings makes
        // after a confirmed dialog.
        ru.DisplaySettings.UpdateControlSetting (
          new SimpleConfiguration (_viewId, _displaySettings.AsString()));
      }
    }
    #endregion
  }

  /// <summary>
  /// Temperature data series
  /// </summary>
  public class ThermalRangeSeriesData : BindableBase
  {
    #region Constructor

    /// <summary>
    /// Creates a new <see cref="ThermalRangeSeriesData"/> object
    /// </summary>
    /// <param name="seriesDate">This scan time</param>
    /// <param name="rangeData">This scan data set</param>
    public ThermalRangeSeriesData (DateTime seriesDate, System.Collections.Generic.List<ThermalRangeData> rangeData)
    {
      SeriesDate = seriesDate;
      RangeData = rangeData;
      // New series start as latest; AddToSeries clears the flag on the older ones before inserting
      // this one.
      IsLatest = true;
    }
    #endregion

    /// <summary>
    /// Gets the list of readings in this scan
    /// </summary>
    public System.Collections.Generic.List<ThermalRangeData> RangeData
    { get; }

    /// <summary>
    /// Gets the timestamp of this scan
    /// </summary>
    public DateTime SeriesDate
    { get; }

    /// <summary>
    /// Tells the chart whether this is the latest series
    /// </summary>
    public bool IsLatest
    { get; set; }

    /// <summary>
    /// Formatted (human-readable) version of the timestamp
    /// </summary>
    public string SeriesDateString
    {
      get
      {
        // The "G" format prints the short date followed by the long time in the current culture.
        return SeriesDate.ToString ("G", System.Globalization.CultureInfo.CurrentCulture);
      }
    }
  }

  /// <summary>
  /// Single thermal range data point
  /// </summary>
  public class ThermalRangeData
  {
    #region Constructor

    /// <summary>
    /// Creates a new <see cref="ThermalRangeData"/>
    /// </summary>
    /// <param name="position">X axis position</param>
    /// <param name="temperature">Temperature</param>
    public ThermalRangeData(double position, double temperature)
    {
      // Position is the x value computed in UpdateScanTemperatures in 0.1 steps from the scan
      // start.
      Position = position;
      Temperature = temperature;
    }
    #endregion

    /// <summary>
    /// Gets the scan position
    /// </summary>
    public double Position { get; set; }
    /// <summary>
    /// Gets the temperature
    /// </summary>
    public double Temperature { get; set; }
  }
}

/*
 * Plots temperature profiles along the line and polyline ROIs of every video server the
 * VideoService reports, with one chart series per ROI and one group of series per server. The
 * constructor loads per-view settings, registers each server by subscribing as an observer to its
 * video receiver and to its ROI configuration events, and starts a background loop that writes
 * marker positions into the ROIs' profile markers once a second. OnVideoUpdate runs for each
 * incoming frame under _videoUpdateLock. It maps raw values through the ROI's LUT into the display
 * unit, fills the series and tracks the minimum and maximum for Y autoscaling. ROI add, remove and
 * change events are handled on the UI dispatcher. Dispose stops the loop, clears marker values,
 * deregisters all servers and saves the settings.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using Microsoft.Win32;
using Prism.Commands;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Data.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class ProfileLineViewModel : MessageViewModel, IVideoObserver
    {
        #region const

        /// <summary>
        /// Marker names are matched against the Name of each entry in a ROI's ProfileMarkers;
        /// marker N is shown only when MarkerCount is at least N.
        /// </summary>
        private const string Marker1TagName = "ProfileMarker1";
        private const string Marker2TagName = "ProfileMarker2";
        private const string Marker3TagName = "ProfileMarker3";
        private const string Marker4TagName = "ProfileMarker4";
        private const string Marker5TagName = "ProfileMarker5";

        #endregion const

        #region Fields

        /// <summary>
        /// Key under which this view's settings are read at construction and written back on every
        /// save.
        /// </summary>
        private readonly string _viewId;

        private readonly VideoService _videoService;

        private readonly IViewportManager _viewportManager = new DefaultViewportManager();
        /// <summary>
        /// Holds the observer subscription per server name so DeRegisterVideoServer can dispose it;
        /// the value may be null when the server had no receiver.
        /// </summary>
        private readonly ConcurrentDictionary<string, IDisposable> _videoReceivers = new ConcurrentDictionary<string, IDisposable>();
        /// <summary>
        /// Servers currently shown, keyed by name; marker updates and ROI removal look servers up
        /// here, so an entry must outlive its ROI configuration during deregistration.
        /// </summary>
        private readonly ConcurrentDictionary<string, VideoServer> _activeServers = new ConcurrentDictionary<string, VideoServer>();
        /// <summary>
        /// Guards _profileDataSeries while OnVideoUpdate enumerates it on the frame thread against
        /// adds and removes made from the UI thread, which would otherwise break the foreach.
        /// </summary>
        private readonly object _videoUpdateLock = new object();

        /// <summary>
        /// Starts at a value no pixel count can equal, so the first frame always sets the X axis
        /// range.
        /// </summary>
        private int _profileXLength = -10;

        private ProfileLineControlSettings _displaySettings;
        private ShowTooltipOptions _showTooltip = ShowTooltipOptions.InModifierOnly;

        private bool _disposed;
        private CancellationTokenSource _tagCancellationSource;

        private DoubleRange _xAxisRange;
        private DoubleRange _yAxisRange;
        /// <summary>
        /// Profile minimum and maximum in the current display unit, truncated to int; used to frame
        /// the Y axis when autoscaling.
        /// </summary>
        private int _profileLineTempMin;
        private int _profileLineTempMax;

        private ObservableCollection<IRenderableSeriesViewModel> _profileDataSeries;
        private ObservableCollection<ProfileSeriesConfiguration> _profileSeriesConfigurations;
        private bool _isPlaying;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Preparation order matters. IsPlaying is set before LoadVideoServers because
        /// RegisterVideoServer feeds each server's current frame through OnVideoUpdate, which does
        /// nothing unless playing. UpdateMarkers runs again after the servers are loaded because
        /// the run inside SetDisplaySettings finds no servers yet.
        /// </summary>
        public ProfileLineViewModel(string viewId)
        {
            _viewId = viewId;
            // Placeholder ranges until settings and frames arrive.
            _xAxisRange = new DoubleRange(0, 100);
            _yAxisRange = new DoubleRange(0, 100);

            _profileDataSeries = new ObservableCollection<IRenderableSeriesViewModel>();
            _profileSeriesConfigurations = new ObservableCollection<ProfileSeriesConfiguration>();

            // load the camera specific settings
            _displaySettings = ProfileLineControlSettings.FromString(ru.DisplaySettings.GetControlSetting(_viewId).Value);
            // The same VideoService instance is unsubscribed in UnregisterEvents during Dispose.
            _videoService = ServiceLocator.Current.GetInstance<VideoService>();
            _videoService.VideoServerChanged += VideoService_VideoServerChanged;

            // Commands
            ProfileSettingsCommand = new DelegateCommand(OnShowSettings);
            // The checkbox commands receive a device name as their parameter.
            PlayPauseToggleCommand = new DelegateCommand(TogglePlayPause);
            ProfileExportCommand = new DelegateCommand(OnExport);
            DeviceCheckBoxCommand = new DelegateCommand<string>(OnDeviceCheckedUnChecked);
            RoiCheckBoxCommand = new DelegateCommand<string>(OnRoiCheckedUnchecked);
            IsPlaying = true;

            // SetDisplaySettings applies the fixed Y range from the loaded settings before any
            // frame can trigger autoscaling.
            SetDisplaySettings();
            LoadVideoServers();
            UpdateMarkers();
            // Starts the one-second marker loop last, after servers and their ROIs are in
            // _activeServers.
            StartMarkerTagUpdateTimer();
        }

        #endregion Constructor

        #region Properties

        public ICommand ProfileSettingsCommand { get; }
        public ICommand PlayPauseToggleCommand { get; }
        public ICommand ProfileExportCommand { get; }

        public ICommand DeviceCheckBoxCommand { get; }
        public ICommand RoiCheckBoxCommand { get; }

        public IDialogService ProfileSettingsDialog { get; set; }
        public IDialogService ExceptionWindowDialog { get; set; }

        /// <summary>
        /// The range object handed to the chart; SetDisplaySettings, UpdateAutoScale and the X
        /// update in OnVideoUpdate change it in place through SetMinMax on the dispatcher rather
        /// than through this setter.
        /// </summary>
        public DoubleRange XAxisRange
        {
            get => _xAxisRange;
            set
            {
                _xAxisRange = value;
                RaisePropertyChanged(nameof(XAxisRange));
            }
        }

        public DoubleRange YAxisRange
        {
            get => _yAxisRange;
            set
            {
                _yAxisRange = value; RaisePropertyChanged(nameof(YAxisRange));
            }
        }

        public IViewportManager ViewportManager
        {
            get { return _viewportManager; }
        }

        /// <summary>
        /// Assigning through this setter immediately reframes the Y axis when AutoScaleY is on;
        /// OnVideoUpdate writes the field directly instead so that one reframe covers both bounds.
        /// </summary>
        public int ProfileLineTempMin
        {
            get { return _profileLineTempMin; }
            set
            {
                _profileLineTempMin = value;
                RaisePropertyChanged(nameof(ProfileLineTempMin));
                if (_displaySettings.AutoScaleY)
                {
                    UpdateAutoScale();
                }
            }
        }

        public int ProfileLineTempMax
        {
            get { return _profileLineTempMax; }
            set
            {
                _profileLineTempMax = value;
                RaisePropertyChanged(nameof(ProfileLineTempMax));
                if (_displaySettings.AutoScaleY)
                {
                    UpdateAutoScale();
                }
            }
        }

        /// <summary>
        /// Marker positions are indexes along the profile, with the fractional part dropped by the
        /// int cast. Each set writes the setting, points the named tag of every line ROI at the
        /// pixel at that index, and saves the settings.
        /// </summary>
        public double Marker1XAxis
        {
            get { return _displaySettings.Marker1XAxis; }
            set
            {
                _displaySettings.Marker1XAxis = (int)value;
                RaisePropertyChanged(nameof(Marker1XAxis));
                UpdateMarkerTag(Marker1TagName, (int)value);
                SaveDisplaySettings();
            }
        }

        public double Marker2XAxis
        {
            get { return _displaySettings.Marker2XAxis; }
            set
            {
                _displaySettings.Marker2XAxis = (int)value;
                RaisePropertyChanged(nameof(Marker2XAxis));
                UpdateMarkerTag(Marker2TagName, (int)value);
                SaveDisplaySettings();
            }
        }

        public double Marker3XAxis
        {
            get { return _displaySettings.Marker3XAxis; }
            set
            {
                _displaySettings.Marker3XAxis = (int)value;
                RaisePropertyChanged(nameof(Marker3XAxis));
                UpdateMarkerTag(Marker3TagName, (int)value);
                SaveDisplaySettings();
            }
        }

        public double Marker4XAxis
        {
            get { return _displaySettings.Marker4XAxis; }
            set
            {
                _displaySettings.Marker4XAxis = (int)value;
                RaisePropertyChanged(nameof(Marker4XAxis));
                UpdateMarkerTag(Marker4TagName, (int)value);
                SaveDisplaySettings();
            }
        }

        public double Marker5XAxis
        {
            get { return _displaySettings.Marker5XAxis; }
            set
            {
                _displaySettings.Marker5XAxis = (int)value;
                RaisePropertyChanged(nameof(Marker5XAxis));
                UpdateMarkerTag(Marker5TagName, (int)value);
                SaveDisplaySettings();
            }
        }

        /// <summary>
        /// With MarkerCount 3, markers 1 to 3 are shown and markers 4 and 5 report hidden.
        /// </summary>
        public bool IsMarker1Hidden => _displaySettings.MarkerCount < 1;
        public bool IsMarker2Hidden => _displaySettings.MarkerCount < 2;
        public bool IsMarker3Hidden => _displaySettings.MarkerCount < 3;
        public bool IsMarker4Hidden => _displaySettings.MarkerCount < 4;
        public bool IsMarker5Hidden => _displaySettings.MarkerCount < 5;

        public ObservableCollection<IRenderableSeriesViewModel> ProfileDataSeries
        {
            get { return _profileDataSeries; }
        }

        public ObservableCollection<ProfileSeriesConfiguration> ProfileSeriesConfigurations
        {
            get { return _profileSeriesConfigurations; }
        }

        /// <summary>
        /// Only a real change raises the notification; when false, OnVideoUpdate ignores frames and
        /// OnExport becomes available.
        /// </summary>
        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                if (_isPlaying != value)
                {
                    _isPlaying = value;
                    RaisePropertyChanged(nameof(IsPlaying));
                }
            }
        }

        public ShowTooltipOptions ShowTooltip
        {
            get => _showTooltip;
            set
            {
                _showTooltip = value;
                RaisePropertyChanged(nameof(ShowTooltip));
            }
        }

        /// <summary>
        /// Is triggered when each frame update is received.
        /// The received frame is parsed to views about each Profile Series
        /// is updated with new values based on the Roi Pixel coordinates.
        /// </summary>
        public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            // Frames arriving while paused are dropped entirely, so the series keep their last
            // values for export.
            if (_isPlaying)
            {
                lock (_videoUpdateLock)
                {
                    // Units are read per frame, so a change of unit takes effect on the next
                    // frame.
                    TemperatureUnits units = ServiceLocator.Current.GetInstance<SettingsBase>().DisplaySettings.TemperatureUnits;

                    ushort[] irValues = imageFrame.FrameData.IntegratedRawValues;
                    // Minimum and maximum start at opposite extremes so the first visible series
                    // sets both; both are in deci-Kelvin.
                    ushort maxTemp = 0;
                    ushort minTemp = 65535;
                    ushort metaMinTemp = 65535;
                    ushort metaMaxTemp = 0;

                    // Camera range limits in deci-Kelvin, used to clamp readings and ROI extremes
                    // just outside the range.
                    ushort tempMin = TemperatureConverter.ConvertCelsiusToDeciKelvin(imageFrame.MetaData.CameraMinTempC);
                    ushort tempMax = TemperatureConverter.ConvertCelsiusToDeciKelvin(imageFrame.MetaData.CameraMaxTempC);

                    int maxPixelsLength = 0;
                    bool hasSeries = false;
                    // Every visible series counts toward the X length and the autoscale extremes,
                    // but only series whose ROI belongs to serverName get new values from this
                    // frame; series of other servers contribute their last stored extremes.
                    foreach (IRenderableSeriesViewModel observableSeries in _profileDataSeries)
                    {
                        if (observableSeries.IsVisible)
                        {
                            if (observableSeries is ProfileLineRenderableSeriesViewModel profileLineSeries)
                            {
                                // Dynamic ROIs supply recalculated pixel indexes; others use their
                                // fixed pixel list.
                                int[] roiPixels = profileLineSeries.Roi.IsDynamicRoi ? profileLineSeries.Roi.CalculatedPixels : profileLineSeries.Roi.Pixels;

                                int pixelsLength = roiPixels.Length;
                                if (pixelsLength > maxPixelsLength)
                                {
                                    maxPixelsLength = pixelsLength;
                                }

                                if (profileLineSeries.Roi.DeviceName == serverName)
                                {
                                    // hasSeries is set only when this frame updated at least one
                                    // series, which is what allows the autoscale block below to
                                    // run.
                                    if (profileLineSeries.DataSeries is XyDataSeries<int, double> xySeries)
                                    {
                                        hasSeries = true;
                                        int dataCount = pixelsLength;
                                        using (xySeries.SuspendUpdates())
                                        {
                                            // The series is rebuilt only when the ROI length
                                            // changes, with x equal to the index and y zero, so
                                            // Update(j, ...) below can address every point by
                                            // index. A ROI grown from 40 to 45 pixels is cleared
                                            // and refilled with 45 zero points.
                                            if (xySeries.Count != dataCount)
                                            {
                                                xySeries.Clear();
                                                for (int j = 0; j < dataCount; j++)
                                                {
                                                    xySeries.Append(j, 0);
                                                }
                                            }

                                            TemperatureLUT lut = profileLineSeries.Roi.MetaData.FrameLUT;
                                            // Without a LUT the series keeps its current y values,
                                            // zeros if it was just rebuilt.
                                            if (lut != null)
                                            {
                                                for (int j = 0; j < dataCount; j++)
                                                {
                                                    int roiPixel = roiPixels[j];

                                                    // Pixel indexes outside the frame are skipped and
                                                    // keep the previous value at that position.
                                                    if (roiPixel >= 0 && roiPixel < irValues.Length)
                                                    {
                                                        ushort temp = lut.GetTemperatureDeciK(irValues[roiPixel]);

                                                        // Readings outside the camera range are pinned one
                                                        // step beyond it. With tempMin 2531 and tempMax
                                                        // 4231, a reading of 2400 becomes 2530 and 5000
                                                        // becomes 4232.
                                                        if (temp < tempMin)
                                                        {
                                                            temp = (ushort)(tempMin - 1);
                                                        }
                                                        else if (temp > tempMax)
                                                        {
                                                            temp = (ushort)(tempMax + 1);
                                                        }

                                                        // Do the temperature conversion here
                                                        double tempValue = TemperatureConverter.ConvertValue((temp / 10.0), TemperatureUnits.K, units, false);

                                                        // temp is in deci-Kelvin, so dividing by 10 gives
                                                        // Kelvin before conversion; 2981 becomes 298.1 K and
                                                        // is then converted into the display unit.
                                                        xySeries.Update(j, tempValue);
                                                    }
                                                }
                                            }
                                        }

                                        // store the min and max observed temperatures
                                        metaMaxTemp = TemperatureConverter.ConvertCelsiusToDeciKelvin(profileLineSeries.Roi.MetaData.MaxTempC);
                                        // These extremes come from the ROI metadata, not from the
                                        // plotted points.
                                        metaMinTemp = TemperatureConverter.ConvertCelsiusToDeciKelvin(profileLineSeries.Roi.MetaData.MinTempC);

                                        // A minimum above the maximum is not stored, so the series
                                        // keeps its previous extremes.
                                        if (metaMinTemp <= metaMaxTemp)
                                        {
                                            metaMinTemp = ValidateDisplayValue(metaMinTemp, tempMin, tempMax);
                                            metaMaxTemp = ValidateDisplayValue(metaMaxTemp, tempMin, tempMax);

                                            // update the individual roi mintemp and maxtemp
                                            profileLineSeries.MinTempDK = metaMinTemp;
                                            // Stored per series in deci-Kelvin so the loop below
                                            // can combine series from every server.
                                            profileLineSeries.MaxTempDK = metaMaxTemp;
                                        }
                                    }
                                }
                                // update the maximum observed temperatures
                                if (profileLineSeries.MaxTempDK > maxTemp)
                                {
                                    // Running maximum over visible series; if none are visible it
                                    // stays 0.
                                    maxTemp = profileLineSeries.MaxTempDK;
                                }
                                // update the minimum observed temperatures
                                if (profileLineSeries.MinTempDK < minTemp)
                                {
                                    minTemp = profileLineSeries.MinTempDK;
                                }
                            }
                        }
                    }
                    // The X axis spans the longest visible profile; with visible ROIs of 40 and 60
                    // pixels it becomes 0 to 60. The field is updated at once so later frames do
                    // not queue the same change again.
                    if (_profileXLength != maxPixelsLength)
                    {
                        Application.Current.Dispatcher.BeginInvoke(() =>
                        {
                            XAxisRange.SetMinMax(0, maxPixelsLength);
                        });
                        _profileXLength = maxPixelsLength;
                    }

                    // update the autoscale mintemp and maxtemp
                    if (hasSeries)
                    {
                        // Deci-Kelvin to display unit, then truncated toward zero by the int cast.
                        int localMinTemp = (int)TemperatureConverter.ConvertValue(minTemp / 10.0, TemperatureUnits.K, units, false);
                        int localMaxTemp = (int)TemperatureConverter.ConvertValue(maxTemp / 10.0, TemperatureUnits.K, units, false);

                        bool autoscaleUpdated = false;

                        // The fields are written directly so the property setters do not each
                        // queue a reframe; one UpdateAutoScale below covers both bounds.
                        if (localMinTemp != _profileLineTempMin)
                        {
                            _profileLineTempMin = localMinTemp;
                            RaisePropertyChanged(nameof(ProfileLineTempMin));
                            autoscaleUpdated = true;
                        }

                        if (localMaxTemp != _profileLineTempMax)
                        {
                            _profileLineTempMax = localMaxTemp;
                            RaisePropertyChanged(nameof(ProfileLineTempMax));
                            autoscaleUpdated = true;
                        }

                        // The axis is reframed only when a bound actually changed and autoscaling
                        // is on.
                        if (_displaySettings.AutoScaleY && autoscaleUpdated)
                        {
                            UpdateAutoScale();
                        }
                    }
                }
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Guarded by _disposed so repeated calls do nothing. Clearing _isPlaying first makes
        /// OnVideoUpdate ignore further frames. The marker loop is cancelled before the tags are
        /// reset to -1.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _isPlaying = false;
                StopMarkerTagUpdateTimer();
                ResetMarkerTag();
                
                // The keys are copied because DeRegisterVideoServer removes entries from
                // _activeServers while this loop runs.
                var activeServers = _activeServers.Keys.ToList();
                foreach (var server in activeServers)
                {
                    // Disposes the subscription, removes the server's series and unsubscribes its
                    // ROI events.
                    DeRegisterVideoServer(server);
                }
                UnregisterEvents();

                // The current settings are persisted under _viewId before the base class is
                // disposed.
                ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
                var display = ru.DisplaySettings;

                ru.DisplaySettings = display;
                base.Dispose();
            }
        }

        #endregion IDisposable

        /// <summary>
        /// Persists the current settings under this view's id, but only when the member it writes
        /// through is not null.
        /// </summary>
        internal void UpdateControlSetting()
        {
            ru?.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
        }

        #region Event Handlers

        /// <summary>
        /// Runs synchronously on the UI dispatcher because the bound series collections must change
        /// on that thread. Any failure, including one raised inside the dispatched work, is logged
        /// rather than passed back to the raiser.
        /// </summary>
        private void RoiConfiguration_RoiConfigurationChanged(object sender, RoiConfigurationChangedEventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Only add, remove and change are handled; any other change type does nothing.
                    switch (e.RoiChangeType)
                    {
                        case RoiChangeType.Add:
                            AddProfileRoi(e.Roi);
                            break;

                        case RoiChangeType.Remove:
                            RemoveProfileRoi(e.Roi);
                            break;

                        case RoiChangeType.Change:
                            ChangeProfileRoi(e.Roi);
                            break;
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), $"Error in RoiConfigurationChangedEvent Handler", ex, nameof(RoiConfiguration_RoiConfigurationChanged));
            }
        }

        /// <summary>
        /// One handler covers both appearance and removal of a server: SetActiveServer registers it
        /// if the service still knows the name and deregisters it otherwise.
        /// </summary>
        private void VideoService_VideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            try
            {
                SetActiveServer(e.Name);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in videoServerChangedEvent Handler", ex, nameof(VideoService_VideoServerChanged));
            }
        }

        /// <summary>
        /// Same clamping as in OnVideoUpdate: with min 2531 and max 4231, 5000 gives 4232, 2000
        /// gives 2530, and values inside the range pass unchanged.
        /// </summary>
        private static ushort ValidateDisplayValue(ushort value, ushort min, ushort max)
        {
            if (value > max)
            {
                value = (ushort)(max + 1);
            }
            else if (value < min)
            {
                value = (ushort)(min - 1);
            }

            return value;
        }

        #endregion Event Handlers

        #region Private Methods
        /// <summary>
        /// Works on a copy of the service's server list taken once at construction; later servers
        /// arrive through VideoServerChanged.
        /// </summary>
        private void LoadVideoServers()
        {
            var servers = _videoService.VideoServers.ToList();
            foreach (var server in servers)
            {
                RegisterVideoServer(server);
            }
        }

        /// <summary>
        /// Registering a name that is already present does nothing, so repeated change events for a
        /// known server are harmless.
        /// </summary>
        private void RegisterVideoServer(VideoServer server)
        {
            if (!_activeServers.ContainsKey(server.Name))
            {
                _activeServers.TryAdd(server.Name, server);
                // If the server has no receiver, null is stored. DeRegisterVideoServer then skips
                // disposing it.
                var receiver = _videoService.GetVideoReceiver(server.Name)?.SubscribeObserver(this);
                // Stored even when null so DeRegisterVideoServer finds the name and removes it.
                _videoReceivers.TryAdd(server.Name, receiver);
                // Load the ROI configuration
                LoadProfileRoiConfiguration(server);
                // Pushes the server's current frame right away so the chart is filled without
                // waiting for the next frame.
                var frame = server.GetImageFrame();
                if (frame != null)
                {
                    OnVideoUpdate(server.Name, frame);
                }
            }
        }

        /// <summary>
        /// The subscription is disposed first, so no more frames arrive for this server while its
        /// series are removed.
        /// </summary>
        private void DeRegisterVideoServer(string serverName)
        {
            if (_videoReceivers.TryGetValue(serverName, out var receiver))
            {
                receiver?.Dispose();
                _videoReceivers.TryRemove(serverName, out _);
            }
            // remove the server after de registration
            if (_activeServers.ContainsKey(serverName))
            {
                // remove the profile line ROI configuration
                RemoveProfileRoiConfiguration(serverName);
                // Removed only after RemoveProfileRoiConfiguration, which finds the server through
                // _activeServers and would do nothing once it is gone.
                _activeServers.TryRemove(serverName, out _);
            }
        }

        /// <summary>
        /// Loads the Profile Series ROI if an ROI is already made in the server
        /// </summary>
        /// <param name="server"></param>
        private void LoadProfileRoiConfiguration(VideoServer server)
        {
            // One configuration per device name; a device that already has one is skipped, which
            // also keeps the ROI event from being subscribed twice.
            if (!ProfileSeriesConfigurations.Any(x => x.DeviceName == server.Name))
            {
                // New collections are built from copies and swapped in below, so the chart
                // receives whole replacement collections through PropertyChanged.
                ObservableCollection<IRenderableSeriesViewModel> profileSeries = new ObservableCollection<IRenderableSeriesViewModel>(ProfileDataSeries);
                ProfileSeriesConfiguration profileSeriesConfiguration = new ProfileSeriesConfiguration(server.Name);
                ObservableCollection<ProfileSeriesConfiguration> profileSeriesConfigurations = new ObservableCollection<ProfileSeriesConfiguration>(ProfileSeriesConfigurations);
                profileSeriesConfigurations.Add(profileSeriesConfiguration);

                server.RoiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;
                // Add only the profileline,profile markers
                foreach (var roi in server.RoiConfiguration.Rois.Where(x => x.RoiType == RoiType.Polyline || x.RoiType == RoiType.Line).OrderBy(x => x.Number).ToList())
                {
                    // Only line and polyline ROIs get series, added in ROI Number order; each
                    // series shares the current settings object.
                    ProfileLineRenderableSeriesViewModel series = new ProfileLineRenderableSeriesViewModel(roi, _displaySettings);
                    profileSeries.Add(series);
                    profileSeriesConfiguration.AddProfileSeries(series);
                }

                _profileDataSeries = profileSeries;
                _profileSeriesConfigurations = profileSeriesConfigurations;

                RaisePropertyChanged(nameof(ProfileDataSeries));
                RaisePropertyChanged(nameof(ProfileSeriesConfigurations));
                // Sets the device checkbox from the series' visibility; with no series, All is
                // true and the device shows as selected.
                OnRoiCheckedUnchecked(server.Name);
            }
        }

        /// <summary>
        /// Does nothing unless the device has a configuration and the server is still in
        /// _activeServers. Series are removed only for ROIs the server still lists; the device's
        /// configuration is then dropped and its ROI event unsubscribed.
        /// </summary>
        private void RemoveProfileRoiConfiguration(string serverName)
        {
            if (ProfileSeriesConfigurations.Any(x => x.DeviceName == serverName))
            {
                var server = _activeServers.Values.FirstOrDefault(x => x.Name == serverName);
                if (server != null)
                {
                    ObservableCollection<IRenderableSeriesViewModel> profileSeries = new ObservableCollection<IRenderableSeriesViewModel>(_profileDataSeries);
                    ObservableCollection<ProfileSeriesConfiguration> profileSeriesConfigurations = new ObservableCollection<ProfileSeriesConfiguration>(_profileSeriesConfigurations);
                    // The device's series are copied so removing from its configuration does not
                    // change the list being matched against; the Any check above ensures this
                    // lookup finds a configuration.
                    ObservableCollection<IRenderableSeriesViewModel> serverProfileSeries = new ObservableCollection<IRenderableSeriesViewModel>(_profileSeriesConfigurations.FirstOrDefault(x => x.DeviceName == serverName).ProfileDataSeries.ToList());

                    ProfileSeriesConfiguration profileSeriesConfiguration = profileSeriesConfigurations.FirstOrDefault(x => x.DeviceName == serverName);
                    if (profileSeriesConfiguration != null)
                    {
                        profileSeriesConfiguration.ProfileDataSeries = serverProfileSeries;

                        foreach (var roi in server.RoiConfiguration.Rois.Where(x => x.RoiType == RoiType.Polyline || x.RoiType == RoiType.Line).ToList())
                        {
                            // Series are matched to ROIs by reference, and every entry is cast to
                            // ProfileLineRenderableSeriesViewModel, so the collection must hold
                            // only that type.
                            if (profileSeries.Any(x => ((ProfileLineRenderableSeriesViewModel)x).Roi == roi))
                            {
                                if (profileSeries.FirstOrDefault(x => ((ProfileLineRenderableSeriesViewModel)x).Roi == roi) is ProfileLineRenderableSeriesViewModel series)
                                {
                                    profileSeries.Remove(series);
                                }
                                if (serverProfileSeries.FirstOrDefault(x => ((ProfileLineRenderableSeriesViewModel)x).Roi == roi) is ProfileLineRenderableSeriesViewModel lineSeries)
                                {
                                    profileSeriesConfiguration.ProfileDataSeries.Remove(lineSeries);
                                }
                            }
                        }

                        profileSeriesConfigurations.Remove(profileSeriesConfiguration);
                    }

                    server.RoiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;

                    // Swapping the references and raising PropertyChanged replaces the bound
                    // collections in one step.
                    _profileDataSeries = profileSeries;
                    _profileSeriesConfigurations = profileSeriesConfigurations;

                    RaisePropertyChanged(nameof(ProfileDataSeries));
                    RaisePropertyChanged(nameof(ProfileSeriesConfigurations));
                }
            }
        }

        /// <summary>
        /// Add profileline series only on addition of new
        /// profiles
        /// </summary>
        /// <param name="roi"></param>
        private void AddProfileRoi(RegionOfInterest roi)
        {
            // Reached through the dispatcher from the ROI event. Only line and polyline ROIs are
            // added, and a ROI already present, compared by reference, is not added twice.
            try
            {
                if (roi.RoiType == RoiType.Polyline || roi.RoiType == RoiType.Line)
                {
                    if (!_profileDataSeries.Any(x => ((ProfileLineRenderableSeriesViewModel)x).Roi == roi))
                    {
                        ProfileLineRenderableSeriesViewModel series = new ProfileLineRenderableSeriesViewModel(roi, _displaySettings);
                        ObservableCollection<IRenderableSeriesViewModel> profileSeries = _profileDataSeries;
                        // The live collection is changed in place, so the add must not overlap the
                        // foreach in OnVideoUpdate.
                        lock (_videoUpdateLock)
                        {
                            profileSeries.Add(series);
                        }
                        ObservableCollection<ProfileSeriesConfiguration> profileSeriesConfigurations = _profileSeriesConfigurations;

                        // If the device has no configuration, the series is plotted but belongs to
                        // no device group.
                        profileSeriesConfigurations.FirstOrDefault(x => x.DeviceName == roi.DeviceName)?.AddProfileSeries(series);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Remove the profileline series on removal of profiles
        /// </summary>
        /// <param name="roi"></param>
        private void RemoveProfileRoi(RegionOfInterest roi)
        {
            // Mirror of AddProfileRoi: the series is removed from the live collection under the
            // frame lock, then from its device group when one exists.
            if (roi.RoiType == RoiType.Polyline || roi.RoiType == RoiType.Line)
            {
                if (_profileDataSeries.Any(x => ((ProfileLineRenderableSeriesViewModel)x).Roi == roi))
                {
                    if (_profileDataSeries.FirstOrDefault(x => ((ProfileLineRenderableSeriesViewModel)x).Roi == roi) is ProfileLineRenderableSeriesViewModel series)
                    {
                        lock (_videoUpdateLock)
                        {
                            _profileDataSeries.Remove(series);
                        }
                        _profileSeriesConfigurations.FirstOrDefault(x => x.DeviceName == roi.DeviceName)?.RemoveProfileSeries(series);
                    }
                }
            }
        }

        /// <summary>
        /// Change profileline series on roi change
        /// </summary> 
        private void ChangeProfileRoi(RegionOfInterest roi)
        {
            if (roi.RoiType == RoiType.Polyline || roi.RoiType == RoiType.Line)
            {
                var profileSeriesConfig = _profileSeriesConfigurations.FirstOrDefault(x => x.DeviceName == roi.DeviceName);
                if (profileSeriesConfig != null)
                {
                    var roiProfileLine = profileSeriesConfig.ProfileDataSeries.FirstOrDefault(x => ((ProfileLineRenderableSeriesViewModel)x).Roi == roi);
                    if (roiProfileLine != null)
                    {
                        if (roiProfileLine is ProfileLineRenderableSeriesViewModel profileLineSeries)
                        {
                            if (profileLineSeries.Roi.Id == roi.Id && profileLineSeries.DisplayName != roi.DisplayName)
                            {
                                profileLineSeries.DisplayName = roi.DisplayName;
                                profileLineSeries.SeriesName = roi.DeviceName + " " + roi.DisplayName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Device checkbox: copies the device's IsSelected to the visibility of all its series,
        /// then stops after the first configuration with that name. Hidden series are skipped in
        /// OnVideoUpdate and no longer affect the X length or the autoscale extremes.
        /// </summary>
        private void OnDeviceCheckedUnChecked(string deviceName)
        {
            var profileSeriesConfigs = _profileSeriesConfigurations.ToList();
            foreach (var profileSeriesConfig in profileSeriesConfigs)
            {
                if (deviceName == profileSeriesConfig.DeviceName)
                {
                    if (profileSeriesConfig.IsSelected)
                    {
                        foreach (var series in profileSeriesConfig.ProfileDataSeries)
                        {
                            series.IsVisible = true;
                        }
                    }
                    else
                    {
                        foreach (var series in profileSeriesConfig.ProfileDataSeries)
                        {
                            series.IsVisible = false;
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// ROI checkbox: the device counts as selected only when all of its series are visible, so
        /// hiding one clears the device checkbox.
        /// </summary>
        private void OnRoiCheckedUnchecked(string deviceName)
        {
            var profileSeriesConfig = _profileSeriesConfigurations.FirstOrDefault(x => x.DeviceName == deviceName);
            if (profileSeriesConfig != null)
            {
                if (profileSeriesConfig.ProfileDataSeries.All(x => x.IsVisible == true))
                {
                    profileSeriesConfig.IsSelected = true;
                }
                else
                {
                    profileSeriesConfig.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Dialog results replace the settings object entirely. SetDisplaySettings queues the fixed
        /// Y range first and UpdateAutoScale queues afterwards, so with AutoScaleY on the autoscale
        /// range is applied last. Errors are logged and shown in the exception dialog.
        /// </summary>
        private void OnShowSettings()
        {
            try
            {
                ProfileSettingsViewModel viewModel = new ProfileSettingsViewModel();
                viewModel.UpdateFromSettings(_displaySettings);
                if (ProfileSettingsDialog.ShowDialog(viewModel, new object[] { }) == true)
                {
                    _displaySettings = viewModel.ReadAsSettings();
                    SetDisplaySettings();
                    if (_displaySettings.AutoScaleY)
                    {
                        UpdateAutoScale();
                    }
                    // Annotations on show tooltips only inside the chart modifier; off hides them.
                    if (viewModel.ShowAnnotation)
                    {
                        ShowTooltip = ShowTooltipOptions.InModifierOnly;
                    }
                    else
                    {
                        ShowTooltip = ShowTooltipOptions.Hidden;
                    }
                    SaveDisplaySettings();
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Unable to open profile settings", e, nameof(OnShowSettings));
                ExceptionWindowViewModel viewModel = new ExceptionWindowViewModel(e);
                ExceptionWindowDialog.ShowDialog(viewModel, new object[] { });
            }
        }

        /// <summary>
        /// Export is available only while paused, so the series do not change while being written.
        /// Each series becomes one row: timestamp, unit label and unit, series name, then every Y
        /// value in index order, all joined by the current culture's list separator.
        /// </summary>
        private void OnExport()
        {
            if (_isPlaying == false)
            {
                SaveFileDialog dialog = new SaveFileDialog
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    Filter = $"{StringResources.SaveFrame_CSVFilter}|*.csv",
                    DefaultExt = "csv",
                    FileName = "ProfileLineData.csv"
                };
                // The chosen file is overwritten, not appended.
                var dialogResult = dialog.ShowDialog();
                if (dialogResult == true)
                {
                    DateTime now = DateTime.Now;
                    // The culture's list separator is used between fields because the values are
                    // formatted with the current culture too, so decimal commas do not clash with
                    // the separator in cultures where they differ.
                    string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

                    using (StreamWriter file = new StreamWriter(dialog.FileName, false))
                    {
                        foreach (var series in ProfileDataSeries)
                        {
                            StringBuilder line = new StringBuilder();
                            line.Append(now);
                            line.Append(separator);
                            line.Append(StringResources.Analysis_Unit_Label);
                            line.Append(' ');
                            line.Append(ru.DisplaySettings.TemperatureUnits);
                            line.Append(separator);

                            var profileSeries = series as ProfileLineRenderableSeriesViewModel;

                            line.Append(profileSeries.DataSeries.SeriesName);
                            line.Append(separator);

                            if (profileSeries is ProfileLineRenderableSeriesViewModel profileLineSeries)
                            {
                                if (profileLineSeries.DataSeries is XyDataSeries<int, double> xySeries)
                                {
                                    foreach (var temperature in xySeries.YValues)
                                    {
                                        line.Append(temperature);
                                        line.Append(separator);
                                    }

                                    // Drops the final character, the separator appended after the
                                    // last value.
                                    line.Remove(line.Length - 1, 1);
                                    file.WriteLine(line.ToString());
                                }
                            }
                        }
                    }
                }
            }
        }

        private void TogglePlayPause()
        {
            IsPlaying = !IsPlaying;
        }

        /// <summary>
        /// Writes the serialized settings under _viewId. Called after every marker move and after
        /// the settings dialog.
        /// </summary>
        private void SaveDisplaySettings()
        {
            ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
            var display = ru.DisplaySettings;

            ru.DisplaySettings = display;
        }

        /// <summary>
        /// The Y range is changed on the UI dispatcher because this can run from the marker loop's
        /// callers or at construction; marker positions and visibility are then refreshed.
        /// </summary>
        private void SetDisplaySettings()
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                YAxisRange.SetMinMax(_displaySettings.MinY, _displaySettings.MaxY);
            });
            UpdateMarkers();
        }

        /// <summary>
        /// Marker positions saved as -1 or beyond the longest profile are reset to defaults. With
        /// the longest line at 60 pixels, the defaults are 10, 15, 20, 30 and 50. With 8 pixels
        /// they are 0, 2, 2, 4 and 8. With no line ROIs the loops do not run and saved positions
        /// stay as they are. Hidden markers are passed -1 so their tags read -1.
        /// </summary>
        private void UpdateMarkers()
        {
            var videoServers = _activeServers.Values.ToList();
            int markerCount = _displaySettings.MarkerCount;

            // find the longest profile line among the active servers
            int length = 0;
            // The query is lazy and its filter reads the captured length, which the loop below
            // updates. The result is a running maximum: for lengths 40, 25 and 60 it yields 40,
            // skips 25, yields 60 and leaves length at 60.
            var longerRois = from server in videoServers
                             let rois = server.RoiConfiguration.Rois.Where(x => x.RoiType == RoiType.Polyline || x.RoiType == RoiType.Line).ToList()
                             from profileRoi in rois
                             where profileRoi.Pixels.Length > length
                             select profileRoi;
            foreach (var longerRoi in longerRois)
            {
                length = longerRoi.Pixels.Length;
            }

            foreach (var server in videoServers)
            {
                foreach (var roi in server.RoiConfiguration.Rois.Where(x => x.RoiType == RoiType.Polyline || x.RoiType == RoiType.Line).ToList())
                {
                    // reset markers that are uninitialized or out-of-bounds
                    if (_displaySettings.Marker1XAxis == -1 || _displaySettings.Marker1XAxis > length)
                    {
                        // The reset checks are inside the ROI loop but only change anything on the
                        // first pass, after which every marker lies within length.
                        _displaySettings.Marker1XAxis = length > 10 ? 10 : 0;
                    }
                    if (_displaySettings.Marker2XAxis == -1 || _displaySettings.Marker2XAxis > length)
                    {
                        _displaySettings.Marker2XAxis = length / 4;
                    }
                    if (_displaySettings.Marker3XAxis == -1 || _displaySettings.Marker3XAxis > length)
                    {
                        _displaySettings.Marker3XAxis = length / 3;
                    }
                    if (_displaySettings.Marker4XAxis == -1 || _displaySettings.Marker4XAxis > length)
                    {
                        _displaySettings.Marker4XAxis = length / 2;
                    }
                    if (_displaySettings.Marker5XAxis == -1 || _displaySettings.Marker5XAxis > length)
                    {
                        _displaySettings.Marker5XAxis = length > 10 ? length - 10 : length;
                    }

                    // Every line ROI of every server gets the same marker indexes, each turned
                    // into that ROI's own pixel.
                    UpdateMarkerTag(Marker1TagName, roi, markerCount < 1 ? -1 : _displaySettings.Marker1XAxis);
                    UpdateMarkerTag(Marker2TagName, roi, markerCount < 2 ? -1 : _displaySettings.Marker2XAxis);
                    UpdateMarkerTag(Marker3TagName, roi, markerCount < 3 ? -1 : _displaySettings.Marker3XAxis);
                    UpdateMarkerTag(Marker4TagName, roi, markerCount < 4 ? -1 : _displaySettings.Marker4XAxis);
                    UpdateMarkerTag(Marker5TagName, roi, markerCount < 5 ? -1 : _displaySettings.Marker5XAxis);
                }
            }

            RaisePropertyChanged(nameof(Marker1XAxis));
            RaisePropertyChanged(nameof(Marker2XAxis));
            RaisePropertyChanged(nameof(Marker3XAxis));
            RaisePropertyChanged(nameof(Marker4XAxis));
            RaisePropertyChanged(nameof(Marker5XAxis));
            RaisePropertyChanged(nameof(IsMarker1Hidden));
            RaisePropertyChanged(nameof(IsMarker2Hidden));
            RaisePropertyChanged(nameof(IsMarker3Hidden));
            RaisePropertyChanged(nameof(IsMarker4Hidden));
            RaisePropertyChanged(nameof(IsMarker5Hidden));
        }

        /// <summary>
        /// A marker tag holds the pixel index found at position xAxis along the ROI, or -1 when
        /// xAxis is outside the profile. For Pixels 512, 513, 514, xAxis 1 gives 513 and xAxis 3
        /// gives -1. The ROI must have a marker with this name.
        /// </summary>
        private static void UpdateMarkerTag(string markertagName, RegionOfInterest roi, int xAxis)
        {
            var tag = roi.ProfileMarkers.FirstOrDefault(x => x.Name == markertagName);
            tag.Value = -1;
            if (xAxis > -1 && xAxis < roi.Pixels.Length)
            {
                tag.Value = roi.Pixels[xAxis];
            }
        }

        /// <summary>
        /// Same mapping as the static overload, applied to every line and polyline ROI of every
        /// active server.
        /// </summary>
        private void UpdateMarkerTag(string markertagName, int xAxis)
        {
            var videoServers = _activeServers.Values.ToList();
            foreach (var server in videoServers)
            {
                foreach (var roi in server.RoiConfiguration.Rois.Where(x => x.RoiType == RoiType.Polyline || x.RoiType == RoiType.Line).ToList())
                {
                    var tag = roi.ProfileMarkers.FirstOrDefault(x => x.Name == markertagName);
                    tag.Value = -1;
                    if (xAxis > -1 && xAxis < roi.Pixels.Length)
                    {
                        tag.Value = roi.Pixels[xAxis];
                    }
                }
            }
        }

        /// <summary>
        /// Queued on the dispatcher because OnVideoUpdate calls this from the frame thread; adds a
        /// margin of 10 display units each side, so extremes of 20 and 35 frame the axis from 10 to
        /// 45.
        /// </summary>
        private void UpdateAutoScale()
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                YAxisRange.SetMinMax(_profileLineTempMin - 10, _profileLineTempMax + 10);
            });
        }

        /// <summary>
        /// A name unknown to the service means the server went away; otherwise it is registered,
        /// which does nothing for a name already present.
        /// </summary>
        private void SetActiveServer(string serverName)
        {
            var server = _videoService.GetVideoServer(serverName);
            if (server == null)
            {
                DeRegisterVideoServer(serverName);
            }

            if (server != null)
            {
                RegisterVideoServer(server);
            }
        }

        /// <summary>
        /// Only the service event is removed here; per-server ROI events are removed in
        /// RemoveProfileRoiConfiguration during deregistration.
        /// </summary>
        private void UnregisterEvents()
        {
            _videoService.VideoServerChanged -= VideoService_VideoServerChanged;
        }

        /// <summary>
        /// Starts at most one loop per instance; a source already in place means one is running.
        /// The token is also passed to StartNew, so a cancel issued before the task starts keeps it
        /// from running.
        /// </summary>
        private void StartMarkerTagUpdateTimer()
        {
            if (_tagCancellationSource == null)
            {
                _tagCancellationSource = new CancellationTokenSource();
                var tagCancellationToken = _tagCancellationSource.Token;
                Task.Factory.StartNew(() =>
                {
                    UpdateMarkerTagThread(tagCancellationToken);
                }, tagCancellationToken);
            }
        }

        /// <summary>
        /// Cancelling sets the token's wait handle, which ends the loop's one-second wait early and
        /// lets it exit at the top of the next pass.
        /// </summary>
        private void StopMarkerTagUpdateTimer()
        {
            _tagCancellationSource?.Cancel();
            _tagCancellationSource?.Dispose();
            _tagCancellationSource = null;
        }

        /// <summary>
        /// Updates the marker values in the particular roi profile markers list
        /// Executes in a separate thread infinitely until closed when open
        /// </summary>
        /// <param name="cancellationToken"></param>
        private void UpdateMarkerTagThread(CancellationToken cancellationToken)
        {
            // One pass per second: waiting on the token's handle returns early on cancellation,
            // and the check at the top of the loop then ends it.
            var waitTime = TimeSpan.FromMilliseconds(1000);
            try
            {
                while (true)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // Servers and settings are read fresh on each pass, so registrations and
                    // marker changes from other threads are picked up within a second.
                    var videoServers = _activeServers.Values.ToList();
                    int markerCount = _displaySettings.MarkerCount;
                    foreach (var server in videoServers)
                    {
                        foreach (var roi in server.RoiConfiguration.Rois.Where(x => x.RoiType == RoiType.Polyline || x.RoiType == RoiType.Line).ToList())
                        {
                            // Dynamic ROIs first have their current marker positions read back
                            // from their tags into the settings.
                            if (roi.IsDynamicRoi)
                            {
                                UpdateMarkerAxisValues(roi);
                            }
                            var pixels = roi.Pixels;

                            foreach (var profileMarker in roi.ProfileMarkers)
                            {
                                int axisMarker = -1;
                                // A hidden marker, or a name that matches no known marker, leaves
                                // axisMarker at -1, so its tag is cleared.
                                switch (profileMarker.Name)
                                {
                                    case Marker1TagName:
                                        if (markerCount < 1)
                                        {
                                            break;
                                        }
                                        axisMarker = _displaySettings.Marker1XAxis;
                                        break;
                                    case Marker2TagName:
                                        if (markerCount < 2)
                                        {
                                            break;
                                        }
                                        axisMarker = _displaySettings.Marker2XAxis;
                                        break;
                                    case Marker3TagName:
                                        if (markerCount < 3)
                                        {
                                            break;
                                        }
                                        axisMarker = _displaySettings.Marker3XAxis;
                                        break;
                                    case Marker4TagName:
                                        if (markerCount < 4)
                                        {
                                            break;
                                        }
                                        axisMarker = _displaySettings.Marker4XAxis;
                                        break;
                                    case Marker5TagName:
                                        if (markerCount >= 5)
                                        {
                                            axisMarker = _displaySettings.Marker5XAxis;
                                        }
                                        break;
                                }

                                // Uses the ROI's fixed Pixels list, not CalculatedPixels; an index
                                // at or beyond its length clears the tag to -1.
                                if (axisMarker > -1 && axisMarker < pixels.Length)
                                {
                                    profileMarker.Value = pixels[axisMarker];
                                }
                                else
                                {
                                    profileMarker.Value = -1;
                                }
                            }
                        }
                    }

                    cancellationToken.WaitHandle.WaitOne(waitTime);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Any other failure is logged and ends the loop; it is not restarted.
                ErrorLogService.Error(GetType(), "UpdateMarkerTagThread threw an exception", ex, nameof(UpdateMarkerTagThread));
            }
        }

        /// <summary>
        /// Clears every marker value on every line and polyline ROI of the active servers.
        /// </summary>
        private void ResetMarkerTag()
        {
            var videoServers = _activeServers.Values.ToList();
            foreach (var server in videoServers)
            {
                foreach (var roi in server.RoiConfiguration.Rois.Where(x => x.RoiType == RoiType.Polyline || x.RoiType == RoiType.Line).ToList())
                {
                    foreach (var profileMarker in roi.ProfileMarkers)
                    {
                        profileMarker.Value = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the marker loop's thread for dynamic ROIs. At least three markers are forced
        /// visible, and each of the first three positions becomes the index of the tag's pixel
        /// within Pixels. For Pixels 100, 101, 205, 206 and a tag value of 205 the position is 2. A
        /// value not in the list gives -1, which clears that marker's tags. The ROI must have at
        /// least three profile markers.
        /// </summary>
        private void UpdateMarkerAxisValues(RegionOfInterest dynamicRoi)
        {
            if (_displaySettings.MarkerCount < 3)
            {
                _displaySettings.MarkerCount = 3;
                RaisePropertyChanged(nameof(IsMarker1Hidden));
                RaisePropertyChanged(nameof(IsMarker2Hidden));
                RaisePropertyChanged(nameof(IsMarker3Hidden));
            }
            _displaySettings.Marker1XAxis = Array.IndexOf(dynamicRoi.Pixels, dynamicRoi.ProfileMarkers[0].Value);
            _displaySettings.Marker2XAxis = Array.IndexOf(dynamicRoi.Pixels, dynamicRoi.ProfileMarkers[1].Value);
            _displaySettings.Marker3XAxis = Array.IndexOf(dynamicRoi.Pixels, dynamicRoi.ProfileMarkers[2].Value);
            RaisePropertyChanged(nameof(Marker1XAxis));
            RaisePropertyChanged(nameof(Marker2XAxis));
            RaisePropertyChanged(nameof(Marker3XAxis));
            // The recovered positions are applied to every line ROI of every server, not just the
            // dynamic one.
            UpdateMarkerTag(Marker1TagName, _displaySettings.Marker1XAxis);
            UpdateMarkerTag(Marker2TagName, _displaySettings.Marker2XAxis);
            UpdateMarkerTag(Marker3TagName, _displaySettings.Marker3XAxis);
        }
        #endregion
    }
}

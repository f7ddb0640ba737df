/*
 * Specializes the base video display for slag detection. Each incoming frame is shown by the base
 * and then pushed to the detection processor, whose results move the SDS ROI box horizontally and
 * are kept for recording. Tag updates drive tap start and stop, recompute apparent steel and slag
 * thresholds from the tap temperature, and store the tap number and user data values; any changed
 * values are saved to application settings and handed to the processor. Recording(true) opens an
 * image file and a 10 ms timer that writes frames at the configured FPS, and Recording(false)
 * attaches slag metadata, closes the file and may rename it with the tap number. _tapLock and
 * _recordingLock guard tap transitions and file writing against the timer thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.DALTATO.Common.Recording;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Processors.Applications.SlagDetection;
using DalneTec.Tags;
using DalneTec.UI.Wpf.AOI;
using DalneTec.UI.Wpf.Resources;
using ErrorLogService = DalneTec.Common.ErrorLogService;
using Timer = System.Timers.Timer;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection;

public class SlagVideoDisplayControlViewModel : VideoDisplayControlViewModel
{
    #region Private/Protected Constants and Fields 

    /// <summary>
    /// Working copy of the slag settings. Tag handlers and ROI updates change it in place before
    /// saving it back. It is replaced from application settings when they change and at a tap end
    /// without manual recording.
    /// </summary>
    private SlagSettings _slagSettings;
    /// <summary>
    /// Created for each recording by StartSlagRecording and torn down by StopSlagRecording or
    /// Dispose. Its Elapsed handler runs on a thread-pool thread.
    /// </summary>
    private Timer _slagRecordingTimer;
    /// <summary>
    /// Serializes tap status handling. OnNext holds it while StartOrStopTap takes it again, which
    /// works because Monitor locks are reentrant on the same thread.
    /// </summary>
    private readonly object _tapLock = new();
    /// <summary>
    /// Restarted at each tap start. Its elapsed ticks timestamp every slag result written to the
    /// stream helper.
    /// </summary>
    private readonly Stopwatch _tapRunTime;
    /// <summary>
    /// Guards the writer, the frame counter and the stream helper between the timer thread and
    /// start or stop of a recording.
    /// </summary>
    private readonly object _recordingLock = new();
    /// <summary>
    /// Collects slag results during a recording; its array goes into the file metadata on stop.
    /// </summary>
    private SlagStreamWriteHelper _slagStreamWriteHelper;
    private readonly SlagDisplaySettings _slagDisplaySettings;
    /// <summary>
    /// Set by RecordingStart and cleared by StopRecording or an I/O error. While set, every tap
    /// status forces recording on, and a tap end keeps the tap stopwatch running and the current
    /// settings.
    /// </summary>
    private bool _isManualRecording;
    /// <summary>
    /// Count of frames written in the current recording. It sets the pacing timestamp and the size
    /// and duration figures.
    /// </summary>
    private ulong _currentRecordingFrame;
    private readonly FileRecordingData _fileRecordingData;
    /// <summary>
    /// Open only between StartSlagRecording and StopSlagRecording; RecordCurrentFrame does nothing
    /// while it is null.
    /// </summary>
    private IImageFileWriter _landRfWriter;
    /// <summary>
    /// Measures time since the recording started; frame n+1 is written only once this reaches its
    /// timestamp.
    /// </summary>
    private readonly Stopwatch _recordStopWatch = new Stopwatch();
    private ImageFrame _recordingFrame;
    private ApplicationMetaData _applicationMetaData;
    /// <summary>
    /// Makes Recording(bool) edge-triggered, so repeated true or false calls do not reopen or
    /// re-close the file.
    /// </summary>
    private bool _isRecordingStarted;

    //Detector
    private readonly SlagDetectionProcessorNew _newProcessor;
    /// <summary>
    /// Ensures only the first Dispose call runs the teardown.
    /// </summary>
    private readonly object _disposeLock = new object();
    private readonly SlagDetectionTagConfiguration _slagTags;
    /// <summary>
    /// Latest processor results, read by the timer thread when writing frames.
    /// </summary>
    private SlagResults _slagResults;
    /// <summary>
    /// Set when recording validation fails. While it is set, later recording requests skip
    /// validation and stay off, so the message is not shown again for the same tap.
    /// </summary>
    private bool _isCurrentTapErrorOccurred;
    private bool _isDisposed;
    /// <summary>
    /// Last tap status acted on; StartOrStopTap reacts only to changes from it.
    /// </summary>
    private bool _currentTapStatus;


    #endregion
    
    #region Events
    
    /// <summary>
    /// Raised with the new tap status on each change. StartOrStopTap does the rest of its tap
    /// handling only when this has a subscriber.
    /// </summary>
    public event Action<bool> PlayOrPauseChanged;

    #endregion
    /// <summary>
    /// Order matters here: both settings objects must be parsed before the brush is built and
    /// before LoadDefaultIsothermPalette, which reads both of them.
    /// </summary>
    public SlagVideoDisplayControlViewModel(
        string deviceName,
        string viewId,
        SlagDetectionProcessorNew processor) : base(deviceName, viewId)
    {
        _slagSettings = SlagSettings.FromString(ru.ApplicationSettings.GetSetting(SlagSettings.SettingsName).Value);

        _slagDisplaySettings =
            SlagDisplaySettings.FromString(ru.ApplicationSettings.GetSetting(SlagDisplaySettings.SettingsName).Value);
        _tapRunTime = new Stopwatch();
        
        var detectionColorBrush = new SolidColorBrush(_slagSettings.DisplaySettings.DetectionColor);
        // A frozen brush is immutable and can be used from threads other than the one that created
        // it.
        detectionColorBrush.Freeze();
        RoiGraphSource.DetectorROIColor =  detectionColorBrush;
        ru.ApplicationSettings.SettingChanged += ApplicationSettings_SettingChanged;
        
        RoiControlVM.IsDetectorRoiEnabled = true;
        
       LoadDefaultIsothermPalette();
        
        PaletteControlVM = new SlagPaletteControlViewModel(
            DisplaySettings.PaletteSettings, DisplaySettings.UserDefinedConfigurations, false)
        {
            PaletteSettingsDialog = new DialogService<Views.PaletteSettingsWindow>(),
            ExceptionWindowDialog = new DialogService<Views.ExceptionWindow>()
        };
        PaletteControlVM.IsothermVM.ColorGroup1.IsIsothermPaletteEnabled = false;
        PaletteControlVM.IsothermVM.ColorGroup2.IsIsothermPaletteEnabled = false;
        // EndTapTime is in seconds; for example 60 gives a RecordingTime of 00:01:00.
        TotalRecordingTime = _slagSettings.DetectionSettings.EndTapTime;

        DisplaySettings.LiveImageSettings.RecordingTime = new TimeSpan(0,0,_slagSettings.DetectionSettings.EndTapTime);
        DisplaySettings.LiveImageSettings.IsRecordingTimeEnabled = false;
        ShowPlayControls = false;
        VideoControlVM.ShowPlayButton = false;

        _newProcessor = processor;
        // Removed again in Dispose so a disposed view model stops receiving results.
        _newProcessor.NewResultsAvailable += NewProcessor_NewResultsAvailable;

        _slagTags = processor.TagConfiguration;
        
        _deviceConfiguration.RoiConfiguration.PreviewRoiAdded += RoiConfiguration_PreviewRoiAdded;
    }
    
    /// <summary>
    /// Gives every SDS-type ROI the fixed id and display name "SDSROI" before it is added.
    /// </summary>
    private void RoiConfiguration_PreviewRoiAdded(object sender, RoiConfigurationChangedEventArgs e)
    {
        if (e.Roi.RoiApplicationType == RoiApplicationType.SDS)
        {
            e.Roi.SetCustomRoiIdName("SDSROI");
            e.Roi.DisplayName = "SDSROI";
        }
    }
    
    /// <summary>
    /// Runs on whatever thread the processor raises from and ignores results after disposal. When
    /// RoiChanged is set, the SDS node keeps its Y, moves to RoiLeft and takes RoiWidth. The
    /// detection region is copied from the node and flagged for pixel recalculation. The results
    /// are stored either way so recording can use them.
    /// </summary>
    private void NewProcessor_NewResultsAvailable(SlagDetectionProcessorNew processor, SlagResults results)
    {
        if (_isDisposed)
        {
            return;
        }

        //Update ROI
        IRegionOfInterestNode sdsRoiNode = RoiGraphSource?.GetSDSRoiNode();

        if (sdsRoiNode != null && results.RoiChanged)
        {
            sdsRoiNode.Position = new Point(results.RoiLeft, sdsRoiNode.Position.Y);
            sdsRoiNode.Width = results.RoiWidth;

            if (results.DetectionRegion != null)
            {
                results.DetectionRegion.Position = sdsRoiNode.Position;
                results.DetectionRegion.Width = sdsRoiNode.Width;
                results.DetectionRegion.IsRoiPixelsCalculationNeeded = true;
            }
        }

        _slagResults = results;
    }

    /// <summary>
    /// Only a transition from stopped to started, or back, opens or closes the file and notifies
    /// the recording service. The property change is raised on every call.
    /// </summary>
    public override void Recording(bool isRecording)
    {
        if (isRecording && !_isRecordingStarted)
        {
            StartSlagRecording();
            _isRecordingStarted = true;
            _videoRecordingService.TapRecording(true);
        }
        else if (!isRecording && _isRecordingStarted)
        {
            StopSlagRecording();
            _isRecordingStarted = false;
            _videoRecordingService.TapRecording(false);
        }
        RaisePropertyChanged(nameof(IsRecording));
    }

    /// <summary>
    /// The base handles display first; the processor then receives the same frame.
    /// </summary>
    public override void OnVideoUpdate(string serverName, ImageFrame frame)
    {
        base.OnVideoUpdate(serverName, frame);

        _newProcessor?.PushFrame(frame);
    }

    /// <summary>
    /// The disposed flag is set under the lock so repeated or concurrent calls return at once. Each
    /// teardown step has its own try, so a failure in one does not skip the rest.
    /// </summary>
    public override void Dispose()
    {
        lock (_disposeLock)
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
        }

        try
        {
            if (IsRecording)
            {
                try
                {
                    IsRecording = false;
                }
                catch (Exception ex)
                {
                }
            }

            try
            {
                if (_deviceConfiguration?.RoiConfiguration != null)
                {
                    _deviceConfiguration.RoiConfiguration.PreviewRoiAdded -= RoiConfiguration_PreviewRoiAdded;
                }

                if (_newProcessor != null)
                {
                    _newProcessor.NewResultsAvailable -= NewProcessor_NewResultsAvailable;
                }

                if (ru?.ApplicationSettings != null)
                {
                    ru.ApplicationSettings.SettingChanged -= ApplicationSettings_SettingChanged;
                }

                PlayOrPauseChanged = null;
            }
            catch (Exception ex)
            {
            }

            try
            {
                // The timer is stopped and unhooked before it is disposed.
                if (_slagRecordingTimer != null)
                {
                    _slagRecordingTimer.Stop();
                    _slagRecordingTimer.Elapsed -= SlagRecordingTimer_Elapsed;
                    _slagRecordingTimer.Dispose();
                    _slagRecordingTimer = null;
                }
            }
            catch (Exception ex)
            {
            }

            try
            {
                _landRfWriter?.Dispose();
                _landRfWriter = null;
            }
            catch (Exception ex)
            {
            }

            try
            {
                _tapRunTime?.Stop();
                _recordStopWatch?.Stop();
            }
            catch (Exception ex)
            {
            }

            _slagStreamWriteHelper = null;
            _recordingFrame = null;
            _slagResults = null;


            base.Dispose();
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Dispatches by tag id. Tags arriving after disposal or before settings and tag configuration
    /// exist are ignored, and unmatched tags go to the base. Any value that actually changed is
    /// saved to application settings and pushed to the processor at the end.
    /// </summary>
    public override void OnNext(Tag tag)
    {
        if (_isDisposed || _disposed)
        {
            return;
        }

        if (_slagSettings == null || _slagTags == null)
        {
            return;
        }

        var settingsChanged = false;

        if (tag.Id == _slagTags[SlagDetectionTagId.TapStatus])
        {
            lock (_tapLock)
            {
                if (_isDisposed)
                {
                    return;
                }

                var tapStatus = tag.GetValue<bool>();

                // Example: with no manual recording, a tap end (false) gives false, so the tap
                // transition turns recording off; a tap start records only if IsRecordTaps is set.
                var isRecording = _isManualRecording ||
                                  (tapStatus && _slagSettings.RecordingSettings.IsRecordTaps);

                StartOrStopTap(tapStatus, isRecording);
            }
        }
        else if (tag.Id == _slagTags[SlagDetectionTagId.TapTemperature])
        {
            // The temperature is applied only while connected.
            if (!IsConnected)
            {
                return;
            }

            // The double is truncated, so 1625.8 becomes 1625. Only a positive value that differs
            // from the current input, with a temperature correction available, recomputes the
            // apparent steel and slag range starts.
            var newAndOldTemperature = (int)tag.GetValue<double>();
            var camera = GetTemperatureCorrection();

            if (newAndOldTemperature > 0 && _slagSettings.DetectionSettings.TapTemperatureInput != newAndOldTemperature && camera != null)
            {
                _slagSettings.DetectionSettings.TapTemperatureInput = newAndOldTemperature;

                _slagSettings.DetectionSettings.ApparentSteelTempRangeStart = _slagSettings.CalculateApparentTemperature(
                    camera,
                    newAndOldTemperature,
                    _slagSettings.DetectionSettings.CalculatedSteelEmissivity,
                    _slagSettings.DetectionSettings.CalculatedSteelFactor);

                _slagSettings.DetectionSettings.ApparentSlagTempRangeStart = _slagSettings.CalculateApparentTemperature(
                    camera,
                    newAndOldTemperature,
                    _slagSettings.DetectionSettings.CalculatedSlagEmissivity,
                    _slagSettings.DetectionSettings.CalculatedSlagFactor);

                settingsChanged = true;
            }
        }
        else if (tag.Id == _slagTags[SlagDetectionTagId.TapNumber])
        {
            var newValue = tag.GetValue<int>();

            if (_slagSettings.RecordingSettings.DefaultTapNumber != newValue)
            {
                _slagSettings.RecordingSettings.DefaultTapNumber = newValue;
                settingsChanged = true;
            }
        }
        else if (tag.Id == _slagTags[SlagDetectionTagId.UserDataTag1])
        {
            var newValue = tag.GetValue<double>();

            if (_slagSettings.UserDataTagSettings.UserDataTag1 != newValue)
            {
                _slagSettings.UserDataTagSettings.UserDataTag1 = newValue;
                settingsChanged = true;
            }
        }
        else if (tag.Id == _slagTags[SlagDetectionTagId.UserDataTag2])
        {
            var newValue = tag.GetValue<double>();

            if (_slagSettings.UserDataTagSettings.UserDataTag2 != newValue)
            {
                _slagSettings.UserDataTagSettings.UserDataTag2 = newValue;
                settingsChanged = true;
            }
        }
        else if (tag.Id == _slagTags[SlagDetectionTagId.UserDataTag3])
        {
            var newValue = tag.GetValue<double>();

            if (_slagSettings.UserDataTagSettings.UserDataTag3 != newValue)
            {
                _slagSettings.UserDataTagSettings.UserDataTag3 = newValue;
                settingsChanged = true;
            }
        }
        else if (tag.Id == _slagTags[SlagDetectionTagId.UserDataTag4])
        {
            var newValue = tag.GetValue<double>();

            if (_slagSettings.UserDataTagSettings.UserDataTag4 != newValue)
            {
                _slagSettings.UserDataTagSettings.UserDataTag4 = newValue;
                settingsChanged = true;
            }
        }
        else if (tag.Id == _slagTags[SlagDetectionTagId.UserDataTag5])
        {
            var newValue = tag.GetValue<double>();

            if (_slagSettings.UserDataTagSettings.UserDataTag5 != newValue)
            {
                _slagSettings.UserDataTagSettings.UserDataTag5 = newValue;
                settingsChanged = true;
            }
        }
        else
        {
            base.OnNext(tag);
        }

        if (settingsChanged)
        {
            ru.ApplicationSettings.UpdateSetting(new SimpleConfiguration(SlagSettings.SettingsName, _slagSettings.AsString()));
            ru.ApplicationSettings = ru.ApplicationSettings;
            // The processor gets the same settings object that was just saved.
            _newProcessor.SetDetectionSettings(_slagSettings);
        }
    }

    /// <summary>
    /// SDS ROIs are added to the graph synchronously on the UI thread. Their correction thresholds
    /// are then set and the box is saved as the detection area; other ROI types go to the base.
    /// </summary>
    protected override void DrawRoi(RegionOfInterest roi)
    {
        if (roi.RoiApplicationType == RoiApplicationType.SDS)
        {
            var roiNode = new RegionOfInterestShape(roi);

            Application.Current.Dispatcher.Invoke(() => RoiGraphSource?.AddRoi(roiNode));

            UpdateSDSRoiCorrections(roi);
            UpdateDetectionArea(roi.Position, roi.Width, roi.Height);
        }
        else
        {
            base.DrawRoi(roi);
        }
    }

    public override void LoadRegionsOfInterest()
    {
        base.LoadRegionsOfInterest();
        // Runs after the base load so an SDS ROI that was already loaded is found and no default
        // is added.
        AddDefaultDetectorRoi(DeviceName);
    }

    protected override void RemoveRoi(RegionOfInterest roi)
    {
        base.RemoveRoi(roi);

        // Removing the SDS ROI keeps its last rectangle but marks the detection area as not
        // selected.
        if (roi.RoiApplicationType == RoiApplicationType.SDS)
        {
            UpdateDetectionArea(roi.Position, roi.Width, roi.Height, false);
        }
    }

    /// <summary>
    /// Sets the recording
    /// </summary>
    protected override void RecordingStart()
    {
        // With tap recording enabled, recording is not started here; the flag makes the next tap
        // status tag turn it on.
        _isManualRecording = true;

        if (!_slagSettings.RecordingSettings.IsRecordTaps)
        {
            IsRecording = true;
        }
    }

    /// <summary>
    /// Stops the recording
    /// </summary>
    protected override void StopRecording()
    {
        _isManualRecording = false;
        IsRecording = false;
        // Treats the stop as a tap end without recording: it clears any kept tap error and, if a
        // tap was active, runs the tap-end steps.
        StartOrStopTap(false, false);
    }

    internal override void UpdateROI(IRegionOfInterestNode roi)
    {
        base.UpdateROI(roi);
        // A moved or resized box is saved as the detection area.
        UpdateDetectionArea(roi.Position, roi.Width, roi.Height);
    }

    #region Event Handlers

    /// <summary>
    /// Reacts only to the slag settings entry: it reloads the settings and hands them to the
    /// processor.
    /// </summary>
    private void ApplicationSettings_SettingChanged(object sender, SettingChangedEventArgs e)
    {
        if (e.SettingName == SlagSettings.SettingsName)
        {
            _slagSettings = SlagSettings.FromString(ru.ApplicationSettings.GetSetting(SlagSettings.SettingsName).Value);
            _newProcessor.SetDetectionSettings(_slagSettings);

            if (RoiGraphSource != null && Application.Current != null)
            {
                // Values are copied on the calling thread so the posted UI work uses the settings
                // as they were here.
                var detectColor = _slagSettings.DisplaySettings.DetectionColor;
                var apparentSteelTempRangeStart = _slagSettings.DetectionSettings.ApparentSteelTempRangeStart;
                var apparentSlagTempRangeEnd = _slagSettings.DetectionSettings.ApparentSlagTempRangeEnd;

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Checked again on the UI thread because the graph source can be gone by
                        // the time the posted action runs.
                        if (RoiGraphSource == null)
                        {
                            return;
                        }

                        var detectionColorBrush = new SolidColorBrush(detectColor);
                        detectionColorBrush.Freeze();

                        RoiGraphSource.DetectorROIColor = detectionColorBrush;

                        var sdsNode = RoiGraphSource.GetSDSRoiNode();
                        if (sdsNode != null)
                        {
                            sdsNode.BorderColor = detectionColorBrush;
                            // Same mapping as UpdateSDSRoiCorrections: the steel range start is
                            // the low threshold and the slag range end is the high one.
                            sdsNode.RegionOfInterest.CorrectionLowThresholdC = apparentSteelTempRangeStart;
                            sdsNode.RegionOfInterest.CorrectionHighThresholdC = apparentSlagTempRangeEnd;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }), DispatcherPriority.Normal);
            }

            PaletteControlVM.UpdateIsothermPalette(_slagSettings.DisplaySettings.UseSlagColor, _slagSettings.DisplaySettings.UseSteelColor);
        }
    }

    /// <summary>
    /// Fires every 10 ms; RecordCurrentFrame decides whether a frame is due.
    /// </summary>
    private void SlagRecordingTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        RecordCurrentFrame();
    }

    #endregion Event Handlers

    #region Tap And Recording Methods

    private void StartSlagRecording()
    {
        // Without write access only a message is shown and no file is created.
        if (Helper.HasWriteAccessToFolder(ru.DataManagementSettings.RecordingPath))
        {
            lock (_recordingLock)
            {
                //Reset values;
                _currentRecordingFrame = 0;
                CurrentRecordingFileSize = 0;
                CurrentRecordingTimeInSeconds = 0;
                CurrentRecordingTime = DateTime.Now;

                _slagStreamWriteHelper = new SlagStreamWriteHelper();

                var directory = ru.DataManagementSettings.RecordingPath;
                Helper.CreateDirectoryIfNotExist(directory);

                // The file is named after the recording start time to the second.
                _currentOpenFilePath = System.IO.Path.Combine(directory,
                    CurrentRecordingTime.ToString("dd-MM-yyyy-HH-mm-ss") + ".erfx");

                _fileRecordingData.ResetFrameData();
                var timeZone = TimeZoneInfo.Local.BaseUtcOffset.ToTimeZoneOffSet();
                var frame = _currentFrame;
                // Without a frame there are no dimensions or metadata for the header, so it
                // returns before opening a file or starting the timer.
                if (frame == null)
                {
                    return;
                }
                
                // Window transmission is rounded to three decimals and stored in thousandths; for
                // example 0.9567 becomes 0.957 and then 957.
                var header = new ImageFileHeader(ProductCode, CameraType, frame.MetaData.FrameDataType, (ushort)_videoWidth, (ushort)_videoHeight,
                    (ushort)(Math.Round(WindowTransmission,3)*1000), _slagSettings.RecordingSettings.RecordingFPS,
                    CalibrationLabel1, CalibrationLabel2, DateTime.Now.Ticks, frame.MetaData.OnCameraEmissivity,
                    frame.MetaData.OnCameraBgMode, frame.MetaData.OnCameraBgTemperatureC,timeZone);

                _landRfWriter = ImageFileFactory.OpenWrite(_currentOpenFilePath, header);

                RecordCurrentFrame();

                // The timer thread's first call blocks on _recordingLock until this setup is done.
                _slagRecordingTimer = new Timer(10);
                _slagRecordingTimer.Elapsed += SlagRecordingTimer_Elapsed;
                _slagRecordingTimer.AutoReset = true;
                _slagRecordingTimer.Start();

                // The stopwatch starts last, so frame timestamps count from the end of the setup.
                _recordStopWatch.Reset();
                _recordStopWatch.Start();
            }
        }
        else
        {
            var message = StringResources.ErrorCannotWriteToFolder;
            ShowMessageBox(message);
        }
    }

    private void StopSlagRecording()
    {
        try
        {
            lock (_recordingLock)
            {
                // Pacing and the timer stop first, so no further frame is due while the file is
                // being closed.
                _recordStopWatch.Stop();
                _recordStopWatch.Reset();
                _slagRecordingTimer?.Stop();
                
                _applicationMetaData =
                new ApplicationMetaData(new SlagMetaData(_slagSettings, _slagDisplaySettings,
                    _slagStreamWriteHelper.GetStreamArray(), 1).AsXml());

                if (_landRfWriter != null)
                {
                    // Metadata is set before Dispose, which is the writer's last use.
                    _landRfWriter.MetaData = new ImageFileMetaData(DeviceConfiguration,
                        DisplaySettings.PaletteSettings,
                        _applicationMetaData);

                    _landRfWriter.Dispose();
                    _landRfWriter = null;
                }

                if (_slagRecordingTimer != null)
                {
                    _slagRecordingTimer.Elapsed -= SlagRecordingTimer_Elapsed;
                    _slagRecordingTimer.Dispose();
                    _slagRecordingTimer = null;
                }

                // The rename happens only after the writer is closed. A failure of the move is
                // caught and logged below.
                if (_slagSettings.RecordingSettings.IsUseTapNumberInFileName)
                {
                    UseTapNumberAsFileName();
                }
                
                // Example: 150 frames at 25 FPS gives 6 seconds and a RecordingTime of 00:00:06.
                TotalRecordingTime = CurrentRecordingTimeInSeconds;
                DisplaySettings.LiveImageSettings.RecordingTime = new TimeSpan(0, 0, TotalRecordingTime);
                MaxFileSize = CurrentRecordingFileSize;
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error stopping slag recording", ex);
        }
    }

    private string UseTapNumberAsFileName()
    {
        string newFileName;
        string oldFileName = Path.GetFileName(_currentOpenFilePath);
        string directory = Path.GetDirectoryName(_currentOpenFilePath);
        // Reads the current TapNumber value from the tag store at stop time.
        var tapNumber = ServiceLocator.Current.GetInstance<TagStore>()
            .ReadTagValue<int>(_slagTags.SlagDetectionTagIds[SlagDetectionTagId.TapNumber]);
        
        // Example: tap 42 prefixes the file name with "Tap42_" in the same directory. File.Move
        // throws if that name already exists.
        oldFileName = $"Tap{tapNumber}_{oldFileName}";
        newFileName = Path.Combine(directory, oldFileName);
        File.Move(_currentOpenFilePath, newFileName);

        return newFileName;
    }

    /// <summary>
    /// Clears, keeps or sets the tap error, then acts only if tapStatus differs from the last one
    /// handled. While an error is kept, recording stays off without validating again.
    /// </summary>
    private void StartOrStopTap(bool tapStatus, bool isRecording)
    {
        var isTapErrorKept = false;
        if (isRecording)
        {
            if (_isCurrentTapErrorOccurred)
            {
                isRecording = false;
                isTapErrorKept = true;
            }

            var directory = GetRecordingPath();

            bool isValid = isTapErrorKept || Helper.ValidateRecording(directory, ru.DataManagementSettings.ReserveLevel,
                out _isDirectoryExist,
                out _hasWriteAccess, out _isSpaceAvailable, out _driveName);

            if (!isValid)
            {
                _isCurrentTapErrorOccurred = true;
                // The message names the first failing check, in this order: directory, write
                // access, free space.
                string message = !_isDirectoryExist
                    ? string.Format(StringResources.Drive_Location_Not_Found, directory)
                    : !_hasWriteAccess
                        ? StringResources.ErrorCannotWriteToFolder + " " + directory
                        : !_isSpaceAvailable
                            ? string.Format(_driveName + " " + StringResources.DriveSpaceIsFullForRecording)
                            : string.Empty;
                ShowMessageBox(message);
                isRecording = false;
                isTapErrorKept = true;
            }
        }

        // Any call without a kept tap error, including one without recording, clears the tap error.
        _isCurrentTapErrorOccurred = isTapErrorKept;

        // An unchanged status still updates the error flag above, but recording is switched only
        // on a transition.
        if (tapStatus == _currentTapStatus)
        {
            // No change, nothing to do
            return;
        }
        else
        {
            // The change in tap status requires updates in the recording condition and the play/pause button
            _currentTapStatus = tapStatus;
            // Without a subscriber, the status is recorded but recording, the ROI lock and the NUC
            // inhibit are left unchanged.
            if (PlayOrPauseChanged != null)
            {
                PlayOrPauseChanged(tapStatus);
                RoiControlVM.IsTapInProgress = tapStatus;
                // The SDS ROI cannot be deleted while a tap is in progress.
                RoiGraphSource.SetSDSRoiNodeIsAllowedToDelete(!tapStatus);

                // This lock is reentrant when the call comes from OnNext, which already holds it.
                lock (_tapLock)
                {
                    IsRecording = isRecording;

                    if (tapStatus)
                    {
                        _tapRunTime.Reset();
                        _tapRunTime.Start();
                    }
                    else
                    {
                        // A tap end during manual recording keeps the stopwatch running and keeps
                        // the in-memory settings.
                        if (!_isManualRecording)
                        {
                            _tapRunTime.Stop();

                            //Load slag settings
                            _slagSettings = SlagSettings.FromString(
                                ru.ApplicationSettings.GetSetting(SlagSettings.SettingsName).Value);
                        }
                    }

                    UpdateNUCInhibitOnTap(tapStatus);
                }
            }
        }
    }

    private void UpdateNUCInhibitOnTap(bool tapStatus)
    {
        // The NUC inhibit follows the tap only when DisableShutter is set: it is on during a tap
        // and off after.
        if (!_slagSettings.TrackingSettings.DisableShutter)
        {
            return;
        }

        VideoControlVM.IsNUCInhibitEnabled = tapStatus;
        VideoControlVM.NucInhibit();
    }

    private void RecordCurrentFrame()
    {
        if (_isDisposed || !IsRecording)
        {
            return;
        }

        try
        {
            // Due time of the next frame in ms. Example: at 25 FPS with 10 frames written,
            // (10+1)*1000/25 = 440 ms, so the first 10 ms tick at or after 440 ms writes frame 11.
            var timeStamp = (int)((_currentRecordingFrame + 1) * 1000d / _slagSettings.RecordingSettings.RecordingFPS);

            if (_recordStopWatch.ElapsedMilliseconds >= timeStamp)
            {
                lock (_recordingLock)
                {
                    // State is checked again under the lock because a stop or dispose may have
                    // happened since the first check.
                    if (_isDisposed || !IsRecording || _currentFrame == null || _landRfWriter == null)
                    {
                        return;
                    }

                    // Writing a copy keeps the written frame apart from _currentFrame.
                    _recordingFrame = new ImageFrame(_currentFrame);
                    _fileRecordingData.SetFrameData(_recordingFrame.MetaData.MinTempC, _recordingFrame.MetaData.MaxTempC);
                    _landRfWriter.WriteFrame(_recordingFrame);

                    if (_slagResults?.DetectionRegion != null)
                    {
                        _slagStreamWriteHelper?.Write(_slagResults, _tapRunTime.Elapsed.Ticks,
                            _slagResults.DetectionRegion.Position.X,
                            _slagResults.DetectionRegion.Position.Y, (int)_slagResults.DetectionRegion.Width);
                    }

                    _currentRecordingFrame++;
                    // Size in whole MB. Example: 100 frames of 655360 bytes plus 128 gives
                    // 65536128 / 1048576 = 62.5, stored as 62.
                    CurrentRecordingFileSize =
                        (ulong)(((long)_currentRecordingFrame * RecordingImageSize + 128) / (double)(1024 * 1024));
                    // Seconds recorded so far; for example 150 frames at 25 FPS gives 6.
                    CurrentRecordingTimeInSeconds =
                        (int)(_currentRecordingFrame / _slagSettings.RecordingSettings.RecordingFPS);
                }
            }
        }
        catch (ObjectDisposedException ex)
        {
            // This may happen as we're reading a property from the current image
            IsRecording = false;
        }
        catch (IOException ex)
        {
            ErrorLogService.Error(GetType(), "Recording stopped due to I/O error", ex);
            // Manual recording is cancelled too, so the next tap status does not force recording
            // back on; other exceptions are logged and recording continues.
            _isManualRecording = false;
            IsRecording = false;
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error recording", ex);
        }
    }

    #endregion Tap And Recording Methods

    #region Private Methods

    private void LoadDefaultIsothermPalette()
    {
        //Only set slag detection settings if current ones are not available
        if (string.IsNullOrWhiteSpace(ru.DisplaySettings.GetControlSetting(_viewId).Value))
        {
            DisplaySettings.PaletteSettings.SelectedPalette = 0;
            DisplaySettings.PaletteSettings.IsothermColor1.IsEnabled = true;
            DisplaySettings.PaletteSettings.IsothermColor2.IsEnabled = true;
            DisplaySettings.PaletteSettings.IsothermColor1.Color = _slagDisplaySettings.SlagColor;
            DisplaySettings.PaletteSettings.IsothermColor2.Color = _slagDisplaySettings.SteelColor;
            DisplaySettings.PaletteSettings.IsothermColor1.Min =
                _slagSettings.DetectionSettings.ApparentSlagTempRangeStart;
            DisplaySettings.PaletteSettings.IsothermColor1.Max = _slagSettings.DetectionSettings.ApparentSlagTempRangeEnd;
            DisplaySettings.PaletteSettings.IsothermColor2.Min =
                _slagSettings.DetectionSettings.ApparentSteelTempRangeStart;
            DisplaySettings.PaletteSettings.IsothermColor2.Max =
                _slagSettings.DetectionSettings.ApparentSlagTempRangeStart;

            DisplaySettings.PaletteSettings = DisplaySettings.PaletteSettings;
        }
    }

    private void UpdateSDSRoiCorrections(RegionOfInterest roi)
    {
        // Enables both thresholds, low at the apparent steel range start and high at the apparent
        // slag range end.
        if (_slagSettings != null)


        {
            roi.IsCorrectionHighThreshold = true;
            roi.IsCorrectionLowThreshold = true;
            roi.CorrectionLowThresholdC = _slagSettings.DetectionSettings.ApparentSteelTempRangeStart;
            roi.CorrectionHighThresholdC = _slagSettings.DetectionSettings.ApparentSlagTempRangeEnd;
        }
    }

    private void UpdateDetectionArea(Point startPoint, double width, double height,
        bool isDetectionAreaSelected = true)
    {
        // The rectangle is truncated to ints before saving; for example (100.7, 50.2, 200.9, 99.9)
        // becomes (100, 50, 200, 99).
        if (_slagSettings != null)
        {
            _slagSettings.TrackingSettings.IsDetectionAreaSelected = isDetectionAreaSelected;
            _slagSettings.TrackingSettings.DetectionArea = new System.Drawing.Rectangle((int)startPoint.X, (int)startPoint.Y,
                (int)width, (int)height);
            ru.ApplicationSettings.UpdateSetting(
                new SimpleConfiguration(SlagSettings.SettingsName, _slagSettings.AsString()));
            ru.ApplicationSettings = ru.ApplicationSettings;
        }
    }

    //This is done to support editing and deleting SDS Box as ROI.
    private void AddDefaultDetectorRoi(string deviceName)
    {
        // Adds an SDS box only when none exists: 200 by 100 at (100, 100), unrotated.
        if (RoiGraphSource != null && RoiGraphSource.GetSDSRoiNode() == null)
        {
            //Add default detector region
            var roi = new RegionOfInterest(Guid.NewGuid().ToString(),
                RoiGraphSource.NextRoiNumber, deviceName, RoiType.Rectangle);
            // Both the display name and the metadata name become "SDS" followed by the previous
            // display name.
            roi.DisplayName = roi.MetaData.RoiName = "SDS" + roi.DisplayName;
            roi.Position = new Point(100, 100);
            roi.Width = 200;
            roi.Height = 100;
            roi.RotationAngle = 0;
            roi.RoiApplicationType = RoiApplicationType.SDS;

            RoiConfiguration.AddRoi(roi);
        }
    }

    public TemperatureCorrection GetTemperatureCorrection()
    {
        // Returns null when there is no device service.
        return _deviceService?.GetTemperatureCorrection(DeviceName);
    }

    #endregion Private Methods
}

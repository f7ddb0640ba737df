/*
 * Plays back recorded slag-detection video files chosen from a recording list. Loading a file
 * opens it through an image file reader, builds a temperature LUT from the frame at the current
 * index, and reads slag settings and per-frame 55-byte result records from the file's application
 * metadata into the display and trend view models. Moving between frames goes through
 * CurrentFrameIndex, which reads the frame, decodes that frame's record, evaluates alarms and
 * renders it through UpdateVideoFrame, which also notifies the registered video server. Playback
 * uses a one-shot 10 ms timer and a stopwatch to advance frames at the file's frame rate, while
 * the navigation commands and the trend chart set the index directly. Dispose stops the timer,
 * releases the child view models and stores the display settings under the view id.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors.Applications;
using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.PresentationLayer.UIControlPlugins;
using DalneTec.UI.Wpf.DisplaySettings;
using CommonServiceLocator;
using Prism.Commands;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
  public class SlagVideoPlaybackControlViewModel : VideoControlViewModelBase, IVideoHost, IDisposable
  {
    private RoiConfiguration _roiConfig;
    private SlagSettings _slagSettings;
    private SlagDisplaySettings _slagDisplaySettings;
    private bool _isPlaybackFileLoaded;
    private bool _isPlaybackSeekingEnabled;
    /// <summary>
    /// Whole seconds of the file, from frame count divided by frame rate and truncated.
    /// </summary>
    private int _totalPlaybackTimeInSeconds;
    private int _currentPlaybackTimeInSeconds;
    private int _totalPlaybackFrames;
    private PlaybackFileInformation _playbackFileInfo = new PlaybackFileInformation();
    private Stopwatch _playbackStopWatch = new Stopwatch();
    private System.Timers.Timer _playbackTimer;
    private IImageFileReader _rfReader;
    /// <summary>
    /// Frame index where the current run of playback started; the timer measures due times for
    /// later frames from this frame.
    /// </summary>
    private int _playbackStartFrame;
    private VideoService _videoService;
    private VideoServer _videoServer;
    private SlagDisplayControlViewModel _displayControlVM;
    private SlagTrendControlViewModel _trendControlVM;
    private TemperatureLUT _frameLUT;
    /// <summary>
    /// Slag result records for every frame, laid end to end in 55-byte blocks; null when the file's
    /// metadata holds no results.
    /// </summary>
    private byte[] _sdsInformationForAllFrames;
    /// <summary>
    /// Holds one 55-byte record copied out of _sdsInformationForAllFrames before it is decoded.
    /// </summary>
    private byte[] _sdsInformationCurrentFrame = new byte[55];
    /// <summary>
    /// Has one entry for each possible 16-bit value; the frame LUT is copied into it when a file is
    /// loaded.
    /// </summary>
    private ushort[] _lutBuffer = new ushort[65536u];
    private SlagBinaryReadWriteHelper _binaryReadWriterHelper;
    private int _currentFrameIndex;
    private DBRecordingListViewModel _currentDBRecordingListVM;
    private bool _isFileLoaded;
    private Brush _detectionAreaColor;
    private Point _detectionAreaPosition;
    private int _detectionAreaHeight;
    private int _detectionAreaWidth;
    private bool _isPlaybackExpanded;

    public event Action UpdateMarkerRequest;

    /// <summary>
    /// Display settings come from the control setting stored under the view id, and the same id
    /// later names this host when it is unregistered from the video service. The host is registered
    /// with the video service last, after the palette, ROI, list and commands it may read are in
    /// place.
    /// </summary>
    public SlagVideoPlaybackControlViewModel(ViewConfiguration viewConfig, SlagDisplayControlViewModel displayControlVM, SlagTrendControlViewModel trendControlVM)
    {
      _viewId = viewConfig.ViewId;
      this.DisplaySettings = SlagPlaybackDisplaySettings.FromString(oa.DisplaySettings.GetControlSetting(_viewId).Value);
      this.Name = viewConfig.ViewId;
      _displayControlVM = displayControlVM;
      _trendControlVM = trendControlVM;
      // The trend chart can select a frame, which then goes through the same bounded
      // CurrentFrameIndex setter as the navigation buttons.
      _trendControlVM.UpdateFrameNumber += new Action<int>(_trendControlVM_UpdateFrameNumber);
      _displayControlVM.EnableInPlayback = false;
      this.IsFileLoaded = false;
      this.PaletteViewModel = new PaletteControlViewModel(_displaySettings.PaletteSettings);
      this.PaletteViewModel.IsSimplePaletteDisplay = true;
      _roiConfig = new RoiConfiguration();
      this.RoiVM = new RoiControlViewModel(_displaySettings.RoiSettings, _roiConfig) { IsVisible = false };
      this.RoiVM.UpdateZoomDiagramRequest += new Action(this.RoiVM_UpdateZoomDiagramRequest);
      SetAnalysis();
      this.CameraType = DalneTec.DALTATO.Common.Cameras.PyroView640DS;
      this.DBRecordingList = new DBRecordingListViewModel(_recordingDB);
      this.DBRecordingList.PlaybackFileLoaded += new EventHandler(this.OnLoadPlaybackFile);
      this.PlaybackStartCommand = new DelegateCommand(this.PlaybackStart);
      this.PlaybackPauseCommand = new DelegateCommand(this.PlaybackPause);
      this.PlaybackLoopCommand = new DelegateCommand(this.PlaybackLoop);
      this.PlaybackSettingsCommand = new DelegateCommand(this.ShowPlaybackSettings);
      this.SettingsCommand = new DelegateCommand(this.ShowSettings);
      this.PlaybackFirstCommand = new DelegateCommand(this.PlaybackFirst);
      this.PlaybackPreviousCommand = new DelegateCommand(this.PlaybackPrevious);
      this.PlaybackNextCommand = new DelegateCommand(this.PlaybackNext);
      this.PlaybackLastCommand = new DelegateCommand(this.PlaybackLast);
      this.IsLiveMode = false;
      _videoService = ServiceLocator.Current.GetInstance<VideoService>();
      _videoServer = _videoService.RegisterServer(this);
    }

    /// <summary>
    /// Out-of-range frame numbers from the trend chart are ignored by the CurrentFrameIndex setter.
    /// </summary>
    private void _trendControlVM_UpdateFrameNumber(int frameNumber)
    {
      this.CurrentFrameIndex = frameNumber;
    }

    internal override RoiConfiguration RoiConfiguration
    {
      get
      {
        return _roiConfig;
      }
    }

    public DBRecordingListViewModel DBRecordingList
    {
      get
      {
        return _currentDBRecordingListVM;
      }
      set
      {
        _currentDBRecordingListVM = value;
        this.RaisePropertyChanged("DBRecordingList");
      }
    }

    public bool IsFileLoaded
    {
      get
      {
        return _isFileLoaded;
      }
      // The Show* panel properties are raised as well, so bound views re-read them whenever the
      // loaded state flips.
      set
      {
        _isFileLoaded = value;
        this.RaisePropertyChanged("IsFileLoaded");
        this.RaisePropertyChanged("ShowRoiPanel");
        this.RaisePropertyChanged("ShowPalettePanel");
        this.RaisePropertyChanged("ShowZoomPanel");
        this.RaisePropertyChanged("ShowAnalysis");
      }
    }

    public bool IsPlaybackFileLoaded
    {
      get
      {
        return _isPlaybackFileLoaded;
      }
      // Setting this recomputes whether seeking is allowed and, when the value is true, finishes
      // opening the recording through OpenPlaybackRecording.
      set
      {
        _isPlaybackFileLoaded = value;
        this.RaisePropertyChanged("IsPlaybackFileLoaded");
        UpdatePlaybackSeeking();
        OpenPlaybackRecording();
      }
    }

    public override bool IsPlaying
    {
      get
      {
        return base.IsPlaying;
      }
      // Starting or stopping playback toggles seeking: the slider may only move a loaded file that
      // is not playing.
      set
      {
        base.IsPlaying = value;
        UpdatePlaybackSeeking();
      }
    }

    public bool IsPlaybackSeekingEnabled
    {
      get
      {
        return _isPlaybackSeekingEnabled;
      }
      set
      {
        _isPlaybackSeekingEnabled = value;
        this.RaisePropertyChanged("IsPlaybackSeekingEnabled");
      }
    }

    public int TotalPlaybackTimeInSeconds
    {
      get
      {
        return _totalPlaybackTimeInSeconds;
      }
      set
      {
        _totalPlaybackTimeInSeconds = value;
        this.RaisePropertyChanged("TotalPlaybackTimeInSeconds");
      }
    }

    public int CurrentPlaybackTimeInSeconds
    {
      get
      {
        return _currentPlaybackTimeInSeconds;
      }
      set
      {
        _currentPlaybackTimeInSeconds = value;
        this.RaisePropertyChanged("CurrentPlaybackTimeInSeconds");
      }
    }

    public int TotalPlaybackFrames
    {
      get
      {
        return _totalPlaybackFrames;
      }
      set
      {
        _totalPlaybackFrames = value;
        this.RaisePropertyChanged("TotalPlaybackFrames");
      }
    }

    public PlaybackFileInformation PlaybackFileInfo
    {
      get
      {
        return _playbackFileInfo;
      }
      set
      {
        _playbackFileInfo = value;
        this.RaisePropertyChanged("PlaybackFileInfo");
      }
    }

    /// <summary>
    /// Casts the base settings field, so this is null if that field holds another settings type.
    /// </summary>
    private SlagPlaybackDisplaySettings DisplaySettings
    {
      get
      {
        return _displaySettings as SlagPlaybackDisplaySettings;
      }
      set
      {
        _displaySettings = value;
      }
    }

    public string Name { get; private set; }

    RoiConfiguration IVideoHost.RoiConfiguration
    {
      get
      {
        return _roiConfig;
      }
    }

    /// <summary>
    /// Hands the video host the frame that was last read, either at load time or by
    /// CurrentFrameIndex.
    /// </summary>
    public ImageFrame GetImageFrame()
    {
      return _currentFrame;
    }

    public Brush DetectionAreaColor
    {
      get
      {
        return _detectionAreaColor;
      }
      set
      {
        _detectionAreaColor = value;
        this.RaisePropertyChanged("DetectionAreaColor");
      }
    }

    public Point DetectionAreaPosition
    {
      get
      {
        return _detectionAreaPosition;
      }
      set
      {
        _detectionAreaPosition = value;
        this.RaisePropertyChanged("DetectionAreaPosition");
      }
    }

    public int DetectionAreaHeight
    {
      get
      {
        return _detectionAreaHeight;
      }
      set
      {
        _detectionAreaHeight = value;
        this.RaisePropertyChanged("DetectionAreaHeight");
      }
    }

    public int DetectionAreaWidth
    {
      get
      {
        return _detectionAreaWidth;
      }
      set
      {
        _detectionAreaWidth = value;
        this.RaisePropertyChanged("DetectionAreaWidth");
      }
    }

    public int CurrentFrameIndex
    {
      get
      {
        return _currentFrameIndex;
      }
      // The bounds come from PlaybackFileInfo.TotalFrames, which is filled at the end of
      // OnLoadPlaybackFile, so out-of-range values, including Next past the end and Previous
      // before zero, return without change or notification. The order below matters: the LUT is
      // attached before correction and rendering, and alarms are evaluated before the frame is
      // drawn.
      set
      {
        if (value < 0 || value >= _playbackFileInfo.TotalFrames)
          return;
        _currentFrameIndex = value;
        _currentFrame = _rfReader.ReadFrame(_currentFrameIndex);
        _currentFrame.MetaData.FrameLUT = _frameLUT;
        // Integer arithmetic with one added so the first frame shows second 1; for example frame
        // 250 of 500 frames in a 20-second file gives 250*20/500+1 = 11.
        this.CurrentPlaybackTimeInSeconds = _currentFrameIndex * TotalPlaybackTimeInSeconds / TotalPlaybackFrames + 1;
        if (_sdsInformationForAllFrames != null)
        {
          // Each frame owns 55 bytes at offset index*55; frame 3, for example, reads bytes 165 to
          // 219.
          Array.Copy((Array) _sdsInformationForAllFrames, _currentFrameIndex * 55, (Array) _sdsInformationCurrentFrame, 0, 55);
          // Passing false distinguishes a per-frame update from the load-time read in
          // LoadSDSDisplayValues.
          this.ReadFrameValuesFromStream(_sdsInformationCurrentFrame, false);
        }
        this.CorrectFrame(_rfReader.Header.FileVersion, _currentFrame);
        this.UpdateLiveValues(_currentFrame);
        this.UpdateVideoFrame(_currentFrame);
        this.RaisePropertyChanged("CurrentFrameIndex");
      }
    }

    public bool IsPlaybackExpanded
    {
      get
      {
        return _isPlaybackExpanded;
      }
      // Expanding the panel pauses any running playback and stops the alarm timer; collapsing it
      // only stores the value.
      set
      {
        _isPlaybackExpanded = value;
        if (_isPlaybackExpanded)
        {
          if (IsPlaying)
            PlaybackPause();
          StopAlarmTimer();
        }
        this.RaisePropertyChanged("IsPlaybackExpanded");
      }
    }

    public ICommand PlaybackStartCommand { get; private set; }

    public ICommand PlaybackPauseCommand { get; private set; }

    public ICommand PlaybackLoopCommand { get; private set; }

    public ICommand PlaybackSettingsCommand { get; private set; }

    public ICommand SettingsCommand { get; private set; }

    public ICommand PlaybackFirstCommand { get; private set; }

    public ICommand PlaybackPreviousCommand { get; private set; }

    public ICommand PlaybackNextCommand { get; private set; }

    public ICommand PlaybackLastCommand { get; private set; }

    /// <summary>
    /// Each navigation command wraps the index change so reader errors are logged and shown in an
    /// exception dialog instead of escaping the command.
    /// </summary>
    private void PlaybackLast()
    {
      try
      {
        this.CurrentFrameIndex = this.TotalPlaybackFrames - 1;
      }
      catch (Exception ex)
      {
        ErrorLogService.Error(GetType(), "Error while moving to the last frame", ex, nameof (PlaybackLast));
        ExceptionWindowDialog.ShowDialog((object) new ExceptionWindowViewModel(ex), Array.Empty<object>());
      }
    }

    public void PlaybackNext()
    {
      try
      {
        ++this.CurrentFrameIndex;
      }
      catch (Exception ex)
      {
        ErrorLogService.Error(GetType(), "Error while moving to the next frame", ex, nameof (PlaybackNext));
        ExceptionWindowDialog.ShowDialog((object) new ExceptionWindowViewModel(ex), Array.Empty<object>());
      }
    }

    public void PlaybackPrevious()
    {
      try
      {
        --this.CurrentFrameIndex;
      }
      catch (Exception ex)
      {
        ErrorLogService.Error(GetType(), "Error while moving to the previous frame", ex, nameof (PlaybackPrevious));
        ExceptionWindowDialog.ShowDialog((object) new ExceptionWindowViewModel(ex), Array.Empty<object>());
      }
    }

    private void PlaybackFirst()
    {
      try
      {
        this.CurrentFrameIndex = 0;
      }
      catch (Exception ex)
      {
        ErrorLogService.Error(GetType(), "Error while moving to the first frame", ex, nameof (PlaybackFirst));
        ExceptionWindowDialog.ShowDialog((object) new ExceptionWindowViewModel(ex), Array.Empty<object>());
      }
    }

    private void ShowPlaybackSettings()
    {
      try
      {
        // The dialog edits a view model built from the current playback settings; only an explicit
        // OK result (true) replaces them, while false or null leaves them as they were.
        SlagPlaybackSettingsWindowViewModel settingsViewModel = new SlagPlaybackSettingsWindowViewModel(this.DisplaySettings);
        bool? dialogResult = PlaybackSettingsDialog.ShowNewDialog((object) settingsViewModel);
        if (dialogResult == true)
        {
          this.DisplaySettings = settingsViewModel.ReadAsSettings();
          // The file's slag metadata is read again so the new user overrides are merged over the
          // file's own values rather than over earlier overrides.
          SlagMetaData fromApplicationMetaData = SlagMetaData.FromApplicationMetaData(_rfReader.MetaData.ApplicationMetaData);
          LoadDisplaySettings(fromApplicationMetaData);
          ApplyDisplaySettings();
        }
      }
      catch (Exception ex)
      {
        ErrorLogService.Error(GetType(), "Error while showing playback settings", ex, "ShowPlaybackSettings");
        ExceptionWindowDialog.ShowDialog((object) new ExceptionWindowViewModel(ex), Array.Empty<object>());
      }
    }

    private void ShowSettings()
    {
      try
      {
        // Shows the slag settings and slag display settings stored in the loaded file; the dialog
        // result is not read, and its view model is disposed once the dialog returns.
        SlagMetaData fromApplicationMetaData = SlagMetaData.FromApplicationMetaData(_rfReader.MetaData.ApplicationMetaData);
        SlagSettingsWindowViewModel settingsViewModel = new SlagSettingsWindowViewModel(fromApplicationMetaData.SlagSettings, fromApplicationMetaData.SlagDisplaySettings, false);
        SettingsDialog.ShowNewDialog((object) settingsViewModel);
        settingsViewModel.Dispose();
      }
      catch (Exception ex)
      {
        ErrorLogService.Error(GetType(), "Error while showing settings", ex, nameof (ShowSettings));
        ExceptionWindowDialog.ShowDialog((object) new ExceptionWindowViewModel(ex), Array.Empty<object>());
      }
    }

    private void PlaybackLoop()
    {
      try
      {
        this.IsLooped = !IsLooped;
      }
      catch (Exception ex)
      {
        ErrorLogService.Error(GetType(), "Error when looping playback", ex, "PlaybackLoop");
        ExceptionWindowDialog.ShowDialog((object) new ExceptionWindowViewModel(ex), Array.Empty<object>());
      }
    }

    private void PlaybackPause()
    {
      try
      {
        // Pausing when already paused does nothing; otherwise the timer is torn down, and
        // PlaybackStart builds a new one.
        if (!IsPlaying)
          return;
        this.IsPlaying = false;
        StopPlaybackTimer();
        StopAlarmTimer();
      }
      catch (Exception ex)
      {
        ErrorLogService.Error(GetType(), "Error while pausing playback", ex, "PlaybackPause");
        ExceptionWindowDialog.ShowDialog((object) new ExceptionWindowViewModel(ex), Array.Empty<object>());
      }
    }

    private void PlaybackStart()
    {
      try
      {
        // Frame due times are measured from this frame, and the stopwatch restarts at zero so the
        // first advance waits one frame period.
        _playbackStartFrame = _currentFrameIndex;
        this.IsPlaying = true;
        // A one-shot 10 ms timer: AutoReset is false, so PlaybackTimer_Elapsed re-arms it itself
        // and a tick never runs while the previous tick is still running.
        _playbackTimer = new System.Timers.Timer(10.0);
        _playbackTimer.Elapsed += new ElapsedEventHandler(this.PlaybackTimer_Elapsed);
        _playbackTimer.AutoReset = false;
        _playbackTimer.Start();
        _playbackStopWatch.Reset();
        _playbackStopWatch.Start();
        // When started on the last frame, playback rewinds to frame 0 and starts again from there;
        // otherwise it continues from the current frame.
        if (TotalPlaybackFrames != _currentFrameIndex + 1)
          return;
        this.CurrentFrameIndex = 0;
        PlaybackStart();
      }
      catch (Exception ex)
      {
        ErrorLogService.Error(GetType(), "Error while starting video playback", ex, nameof (PlaybackStart));
        ExceptionWindowDialog.ShowDialog((object) new ExceptionWindowViewModel(ex), Array.Empty<object>());
      }
    }

    /// <summary>
    /// Runs only when the loaded flag turns true; it marks the file as loaded for the panels, asks
    /// listeners to update their markers and stops the alarm timer.
    /// </summary>
    private void OpenPlaybackRecording()
    {
      if (!this.IsPlaybackFileLoaded)
        return;
      this.IsFileLoaded = true;
      OnUpdateMarkerRequest();
      StopAlarmTimer();
    }

    private void OnUpdateMarkerRequest()
    {
      // The handler is read into a local first so a listener removed between the check and the
      // call cannot cause a null invocation.
      Action markerRequest = this.UpdateMarkerRequest;
      if (markerRequest == null)
        return;
      markerRequest();
    }

    public IDialogService DBRecordingWindowDialog { get; set; }

    public IDialogService PlaybackSettingsDialog { get; set; }

    public IDialogService SettingsDialog { get; set; }

    private void OnLoadPlaybackFile(object sender, EventArgs args)
    {
      // A new helper is created for every load, before the previous reader is unloaded.
      _binaryReadWriterHelper = new SlagBinaryReadWriteHelper();
      this.UnloadPlaybackFile();
      _currentOpenFilePath = DBRecordingList.SelectedFilePath;
      // Collapsing the playback panel pauses nothing here, since only expanding it pauses
      // playback.
      this.IsPlaybackExpanded = false;
      // A missing file is logged and reported in an alert owned by the main window, and the
      // previous file stays unloaded.
      if (!File.Exists(_currentOpenFilePath))
      {
        FileNotFoundException ex = new FileNotFoundException("File not found", _currentOpenFilePath);
        ErrorLogService.Error(GetType(), "Error opening file", ex, "OnLoadPlaybackFile");
        RadWindow.Alert(new DialogParameters() 
        {
            Owner = (ContentControl) Application.Current.MainWindow,
            Header = (object) Resources.DALTATOVideoDisplayControlStrings.Error,
            OkButtonContent = (object) Resources.DALTATOVideoDisplayControlStrings.OK,
            Content = (object) Resources.DALTATOVideoDisplayControlStrings.FileNotFoundError,
        });
      }
      else
      {
        // The tap time is the file's creation time, and the tap number is set only when the
        // recording label parses as an integer; otherwise the previous number stays.
        _displayControlVM.TapDateTime = File.GetCreationTime(_currentOpenFilePath);
        int result;
        if (int.TryParse(DBRecordingList.SelectedRecording.Label, out result))
          _displayControlVM.TapNumber = result;
        _rfReader = ImageFileFactory.OpenRead(_currentOpenFilePath);
        if (_rfReader == null)
          return;
        this._frameAlarmConfig = this._rfReader.MetaData.DeviceSettings.FrameAlarmConfiguration;
        this._ambientAlarmConfig = this._rfReader.MetaData.DeviceSettings.AmbientAlarmConfiguration;
        this.TotalPlaybackFrames = this._rfReader.FrameCount;
        this.CameraType = this._rfReader.Header.CameraType;
        // The window transmission is stored in thousandths and scaled here, so a stored 950
        // becomes 0.95.
        TemperatureCorrection temperatureCorrectionInstance = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(this._rfReader.Header.CameraType, this._rfReader.Header.CalLabel1, this._rfReader.Header.CalLabel2, (double) this._rfReader.Header.WindowTransmission / 1000.0, (int) this._rfReader.Header.ImageWidth, (int) this._rfReader.Header.ImageHeight);
        _roiConfig.ImportRois(this._rfReader.MetaData.DeviceSettings?.RoiConfiguration, (string) null);
        // A file with no frames returns here with IsPlaybackFileLoaded still false, so seeking
        // stays off and UpdateVideoFrame draws nothing.
        if (TotalPlaybackFrames <= 0)
          return;
        double frameRate = this._rfReader.Header.FrameRate;
        // Setting this first triggers OpenPlaybackRecording and lets the UpdateVideoFrame calls
        // below render, since that method returns early while it is false.
        this.IsPlaybackFileLoaded = true;
        // Truncated to whole seconds; for example 500 frames at 25 fps gives 20.
        this.TotalPlaybackTimeInSeconds = (int) ((double) TotalPlaybackFrames / frameRate);
        PaletteSettings paletteSettings = this._rfReader.MetaData.PaletteSettings;
        this.TemperatureRangeMax = paletteSettings.PaletteRangeMax;
        this.TemperatureRangeMin = paletteSettings.PaletteRangeMin;
        this._currentFrame = this._rfReader.ReadFrame(this._currentFrameIndex);
        // The LUT is built once per file from the emissivity, background temperature and ambient
        // value of the frame read here, with background mode off, and every later frame read
        // through CurrentFrameIndex reuses it.
        this._frameLUT = new TemperatureLUT(temperatureCorrectionInstance, this._currentFrame.MetaData.Emissivity, (double) this._currentFrame.MetaData.BgTemp, BackgroundMode.OFF, (double) this._currentFrame.Ambient);
        this._frameLUT.CopyLut(ref this._lutBuffer);
        this._currentFrame.MetaData.FrameLUT = this._frameLUT;
        if (this.PaletteViewModel != null)
        {
          this.PaletteViewModel.SelectedPalette = paletteSettings.SelectedPalette;
          this.PaletteViewModel.PaletteState = paletteSettings.PaletteState;
          this.PaletteViewModel.PaletteRangeMin = paletteSettings.PaletteRangeMin;
          this.PaletteViewModel.PaletteRangeMax = paletteSettings.PaletteRangeMax;
        }
        // Slag settings and result records must be loaded before the first frame is rendered so
        // the detection area and isotherm colours are in place.
        this.LoadSDSDisplayValues();
        this.CorrectFrame(this._rfReader.Header.FileVersion, this._currentFrame);
        this.UpdateLiveValues(this._currentFrame);
        this.UpdateVideoFrame(this._currentFrame);
        this.PlaybackFileInfo.CameraType = this.CameraType.ToString();
        this.PlaybackFileInfo.Width = this._rfReader.Header.ImageWidth;
        this.PlaybackFileInfo.Height = this._rfReader.Header.ImageHeight;
        // This total is the bound that CurrentFrameIndex checks, so frame navigation uses the new
        // file only from this point.
        this.PlaybackFileInfo.TotalFrames = TotalPlaybackFrames;
        this.PlaybackFileInfo.PlaybackFPS = frameRate;
        this.PlaybackFileInfo.Duration = TotalPlaybackTimeInSeconds;
        this._trendControlVM.ShowMarker = true;
      }
    }

    /// <summary>
    /// Does nothing until a file is loaded. It runs analysis, colouring and value calculation on
    /// the frame before redrawing the pane, then tells the video server that new data is ready.
    /// </summary>
    internal void UpdateVideoFrame(ImageFrame frame)
    {
      if (!this.IsPlaybackFileLoaded)
        return;
      this.UpdateAnalysis(frame);
      this.ApplyColorPalette(frame);
      this.CalculateFrameValues(frame);
      this.UpdateVideoPane(false, false);
      this._videoServer.VideoDataAvailable();
    }

    /// <summary>
    /// Does nothing when no reader is open.
    /// </summary>
    private void UnloadPlaybackFile()
    {
      if (this._rfReader == null)
        return;
      this.TotalPlaybackTimeInSeconds = 0;
      // The index is reset while the old reader is still open, because the setter reads a frame
      // from it; disposing the reader first would leave the setter without a source.
      this.CurrentFrameIndex = 0;
      this._rfReader.Dispose();
      this._rfReader = (IImageFileReader) null;
      this.IsPlaybackFileLoaded = false;
      this._trendControlVM.ShowMarker = false;
    }

    private void UpdatePlaybackSeeking()
    {
      // Seeking is allowed only for a loaded file that is not playing.
      if (this.IsPlaybackFileLoaded && !this.IsPlaying)
        this.IsPlaybackSeekingEnabled = true;
      else
        this.IsPlaybackSeekingEnabled = false;
    }

    private void UpdateLiveValues(ImageFrame frame)
    {
      // The ambient alarm uses the frame's ambient value. The frame alarm uses the maximum
      // temperature unless its configuration asks for the mean or the minimum, so a null
      // configuration also falls back to the maximum.
      this.AmbientAlarmStatus = AlarmConfiguration.GetAlarmStatus((double) frame.Ambient, _ambientAlarmConfig);
      double num = frame.MetaData.MaxTemp;
      AlarmConfiguration alarmConfig = this._frameAlarmConfig;
      if (alarmConfig != null && alarmConfig.Parameter == AlarmParameter.Mean)
        num = frame.MetaData.MeanTemp;
      else if (alarmConfig != null && alarmConfig.Parameter == AlarmParameter.Min)
        num = frame.MetaData.MinTemp;
      frame.MetaData.AlarmStatus = AlarmConfiguration.GetAlarmStatus(num, this._frameAlarmConfig);
    }

    /// <summary>
    /// Runs on a timer thread, so errors here are only logged and no dialog is shown.
    /// </summary>
    private void PlaybackTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        double frameRate = this._rfReader.Header.FrameRate;
        int num1 = this._currentFrameIndex + 1;
        // Milliseconds after the start frame at which the next frame is due; for example start 0,
        // next frame 25 at 25 fps gives 1000 ms.
        int num2 = (int) ((double) ((num1 - this._playbackStartFrame) * 1000) / frameRate);
        if (this._playbackStopWatch.ElapsedMilliseconds >= (long) num2)
        {
          // Past the last frame: looping rewinds to frame 0 and restarts the clock, and otherwise
          // playback stops together with the timer and alarm timer.
          if (num1 >= this._playbackFileInfo.TotalFrames)
          {
            if (IsLooped)
            {
              this.CurrentFrameIndex = 0;
              this._playbackStartFrame = 0;
              this._playbackStopWatch.Reset();
              this._playbackStopWatch.Start();
            }
            else
            {
              this.IsPlaying = false;
              this._playbackTimer.Stop();
              StopAlarmTimer();
            }
          }
          // After a loop rewind this index equals the frame count, so the setter ignores it and
          // frame 0 stays shown.
          if (IsPlaying)
            this.CurrentFrameIndex = num1;
        }
        if (!IsPlaying)
          return;
        // Re-armed only while playing, because the one-shot timer does not restart on its own.
        _playbackTimer?.Start();
      }
      catch (Exception ex)
      {
        ErrorLogService.Error(GetType(), "Error playing back file", ex, "PlaybackTimer_Elapsed");
      }
    }

    protected override void ReinitializeVideoPane(DalneTec.DALTATO.Common.Cameras cameraType)
    {
      int defaultWidth = DefaultWidth;
      int defaultHeight = DefaultHeight;
      // The loaded file's image size takes precedence over the default size.
      if (this._rfReader != null)
      {
        defaultWidth = (int) this._rfReader.Header.ImageWidth;
        defaultHeight = (int) this._rfReader.Header.ImageHeight;
      }
      this.ReinitializeVideoPaneBase(cameraType, defaultWidth, defaultHeight);
      this.FireVideoPaneReset();
    }

    public override void Dispose()
    {
      // Repeated calls return immediately after the first.
      if (_disposed)
        return;
      _disposed = true;
      this.UnregisterEvents();
      this.StopPlaybackTimer();
      if (this._videoService != null)
      {
        this._videoService.UnregisterServer(Name);
        this._videoService = (VideoService) null;
      }
      if (this.PaletteViewModel != null)
      {
        this.PaletteViewModel.Dispose();
        this.PaletteViewModel = (PaletteControlViewModel) null;
      }
      if (this.DBRecordingList != null)
      {
        this.DBRecordingList.Dispose();
        this.DBRecordingList = (DBRecordingListViewModel) null;
      }
      // Persists the current display settings as a string under this view's id before the base
      // class is disposed.
      oa.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, this._displaySettings.AsString()));
      oa.DisplaySettings = oa.DisplaySettings;
      base.Dispose();
    }

    internal void UpdateControlSetting()
    {
      // Stores the current display settings as Dispose does, but tears nothing down; skipped when
      // oa is null.
      if (oa == null)
        return;
      oa.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, this._displaySettings.AsString()));
    }

    private void StopPlaybackTimer()
    {
      // Detaching the handler and clearing the field lets PlaybackPause and Dispose both call this
      // safely, and PlaybackStart then builds a fresh timer.
      if (_playbackTimer == null)
        return;
      _playbackTimer.Stop();
      _playbackTimer.Elapsed -= new ElapsedEventHandler(this.PlaybackTimer_Elapsed);
      _playbackTimer.Dispose();
      _playbackTimer = (System.Timers.Timer) null;
      _playbackStopWatch.Stop();
    }

    private void UnregisterEvents()
    {
      DBRecordingList.PlaybackFileLoaded -= new EventHandler(OnLoadPlaybackFile);
      RoiVM.UpdateZoomDiagramRequest -= new Action(this.RoiVM_UpdateZoomDiagramRequest);
    }

    /// <summary>
    /// The file's slag settings are applied before the result records are read, so the views have
    /// thresholds and colours when the values arrive.
    /// </summary>
    private void LoadSDSDisplayValues()
    {
      SlagMetaData fromApplicationMetaData = SlagMetaData.FromApplicationMetaData(_rfReader.MetaData.ApplicationMetaData);
      _sdsInformationForAllFrames = fromApplicationMetaData.SlagResults;
      LoadDisplaySettings(fromApplicationMetaData);
      ApplyDisplaySettings();
      if (_sdsInformationForAllFrames == null)
        return;
      // The whole record block is fed to the trend view; afterwards the last 55-byte record is
      // decoded, for example at offset 27445 for 500 frames.
      _binaryReadWriterHelper.Read(_sdsInformationForAllFrames, _trendControlVM);
      Array.Copy((Array) _sdsInformationForAllFrames, _sdsInformationForAllFrames.Length - 55, (Array) _sdsInformationCurrentFrame, 0, 55);
      ReadFrameValuesFromStream(_sdsInformationCurrentFrame, true);
    }

    /// <summary>
    /// The file's slag display settings are taken as a base, and user playback settings replace the
    /// palette range and colours only when their flags are set.
    /// </summary>
    private void LoadDisplaySettings(SlagMetaData slagMetaData)
    {
      _slagSettings = slagMetaData.SlagSettings;
      _slagDisplaySettings = slagMetaData.SlagDisplaySettings;
      if (DisplaySettings.UsePaletteRange)
      {
        _slagDisplaySettings.PaletteMax = DisplaySettings.PaletteSettings.PaletteRangeMax;
        _slagDisplaySettings.PaletteMin = DisplaySettings.PaletteSettings.PaletteRangeMin;
      }
      if (!DisplaySettings.UseColorSettings)
        return;
      _slagDisplaySettings.DetectionColor = DisplaySettings.DetectionColor;
      _slagDisplaySettings.PlaybackSliderColor = DisplaySettings.PlaybackSliderColor;
      _slagDisplaySettings.SlagColor = DisplaySettings.SlagColor;
      _slagDisplaySettings.SteelColor = DisplaySettings.SteelColor;
      _slagDisplaySettings.UseSlagColor = DisplaySettings.UseSlagColor;
      _slagDisplaySettings.UseSteelColor = DisplaySettings.UseSteelColor;
      _slagDisplaySettings.WarningThresholdIndicatorColor = DisplaySettings.WarningThresholdIndicatorColor;
      _slagDisplaySettings.ThresholdIndicatorColor = DisplaySettings.ThresholdIndicatorColor;
    }

    private void ApplyDisplaySettings()
    {
      this.PaletteViewModel.PaletteRangeMax = _slagDisplaySettings.PaletteMax;
      this.PaletteViewModel.PaletteRangeMin = _slagDisplaySettings.PaletteMin;
      // Isotherm 2 paints the steel colour between T1 and T2, and isotherm 3 paints the slag
      // colour between T2 and T3.
      this.DisplaySettings.PaletteSettings.IsothermColor2 = new IsothermColorSettings(_slagDisplaySettings.UseSteelColor, _slagDisplaySettings.SteelColor, _slagSettings.T1, _slagSettings.T2);
      this.DisplaySettings.PaletteSettings.IsothermColor3 = new IsothermColorSettings(_slagDisplaySettings.UseSlagColor, _slagDisplaySettings.SlagColor, _slagSettings.T2, _slagSettings.T3);
      this.DetectionAreaColor = (Brush) new SolidColorBrush(_slagDisplaySettings.DetectionColor);
      this.DetectionAreaPosition = new Point() { X = _slagSettings.DetectionArea.X, Y = _slagSettings.DetectionArea.Y };
      this.DetectionAreaHeight = _slagSettings.DetectionArea.Height;
      this.DetectionAreaWidth = _slagSettings.DetectionArea.Width;
      // The same settings are pushed to both the display and trend view models so that they stay
      // consistent.
      _displayControlVM.SetSlagDisplaySettings(_slagDisplaySettings, _slagSettings.IsSteelAlarm);
      _displayControlVM.SetSlagSettings(_slagSettings);
      _trendControlVM.SetDisplaySettings(_slagDisplaySettings);
      _trendControlVM.SetSlagSettings(_slagSettings);
    }

    /// <summary>
    /// The helper decodes one record into the display and trend view models and returns the
    /// detection area's x, y and width; the height keeps the value set by ApplyDisplaySettings.
    /// </summary>
    private void ReadFrameValuesFromStream(byte[] sdsInformation, bool isLoadPlayBack)
    {
      double x;
      double y;
      int num;
      _binaryReadWriterHelper.Read(sdsInformation, _displayControlVM, _trendControlVM, out x, out y, out num, isLoadPlayBack);
      DetectionAreaPosition = new Point() { X = x, Y = y };
      DetectionAreaWidth = num;
    }
  }
}

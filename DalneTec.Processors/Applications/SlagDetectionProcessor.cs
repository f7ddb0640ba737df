/*
 * Each video frame is scanned within a detection area. Pixels from T1 to T2 count as steel, and
 * pixels above T2 up to T3 count as slag. The sum of the two counts decides when a tap starts and,
 * if auto-end is on, when it ends; a one-second timer counts the run time and otherwise ends the
 * tap after a set time. While a tap runs, per-frame and running slag and steel percentages are
 * computed and checked against alarm and warning thresholds, and all results are published as tags
 * under the device name. Optional stream tracking narrows the scanned columns, and settings are
 * reloaded between taps.
 */
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.DALTATO.Common;
using DalneTec.Tags;
using CommonServiceLocator;
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using TagsSet = System.Tuple<float, float>;

namespace DalneTec.Processors.Applications
{
    /// <summary>
    /// Frames arrive through OnVideoUpdate from the video receiver, while TapTimer_Elapsed is
    /// raised by a System.Timers.Timer with no synchronizing object, so it runs on a thread-pool
    /// thread.
    /// </summary>
    public class SlagDetectionProcessor : IVideoObserver, IDisposable
    {
        #region Constants

        public const int MIN_SDS_DET_LINES = 3;
        /// <summary>
        /// Sets the first dimension of _detLinePosArr, so _numDetLines must not exceed it or
        /// TrackStreamWidth indexes past the array.
        /// </summary>
        public const int MAX_SDS_DET_LINES = 21;
        #endregion

        #region Fields, private

        private string _deviceName;
        private VideoService _videoService;
        /// <summary>
        /// Token returned by VideoReceiver.Subscribe; disposing it ends frame delivery to this
        /// observer.
        /// </summary>
        private IDisposable _videoReceiver;
        private bool _disposed = false;

        /// <summary>
        /// Makes OnVideoUpdate calls run one at a time, so the per-frame counts and tracking state
        /// are not interleaved.
        /// </summary>
        private object _videoUpdateLock = new object();
        private TagCreator _tagCreator;

        private SlagSettings _slagSettings;
        private bool _alarmStatus;
        private bool _warningStatus;
        private int _alarmFrameCount;
        private int _warningFrameCount;

        /// <summary>
        /// Row stride for every pixel index (y * _imageWidth + x). Each frame overwrites it from
        /// its metadata, and ApplyRotation swaps it to the transposed width.
        /// </summary>
        private int _imageWidth = 384;
        

        /// <summary>
        /// Frame being processed. When rotation is on, this is a new ImageFrame built from the
        /// incoming one, and only that new frame is transposed.
        /// </summary>
        private ImageFrame _imageFrame;
        /// <summary>
        /// True between TapStarted and TapEnded. It gates stream tracking and the timer's counting,
        /// and it blocks settings reloads from the change handler.
        /// </summary>
        private bool _tapDetected;
        /// <summary>
        /// Consecutive-frame counter shared by tap-start and tap-end detection; it is reset to zero
        /// whenever the awaited condition breaks.
        /// </summary>
        private int _tapFrameCount;
        /// <summary>
        /// Steel and slag pixel counts of the latest scanned frame, set by CountHotPixels and read
        /// by CalculateSlagAndSteelValues.
        /// </summary>
        private int _slagPixels;
        private int _steelPixels;
        private SettingsBase _settings;
        private float _slagPercent;
        private float _steelPercent;
        /// <summary>
        /// Running pixel totals and slag percentage since the last TapStarted, kept as floats so
        /// the percentage division is not integer division.
        /// </summary>
        private float _totalSlagPixels;
        private float _totalSlagPercent;
        private float _totalSteelPixels;
        /// <summary>
        /// Whole seconds since the tap began, incremented once per timer tick.
        /// </summary>
        private int _tapElapsedTime;
        /// <summary>
        /// Number of consecutive tracking frames whose measured stream width was below the minimum
        /// width.
        /// </summary>
        private int _streamErrorCount;
        /// <summary>
        /// Raw stream width from the previous tracking frame, taken before any boundary widening;
        /// it selects the smoothing weights.
        /// </summary>
        private int _lastWidth;
        private int _autoTrackAoILeft;
        /// <summary>
        /// Starts at 384, the same default as _imageWidth, so the tracked area initially spans a
        /// full default row.
        /// </summary>
        private int _autoTrackAoIWidth = 384;
        private int _numDetLines = 15; //best option, punishment for crossing point detection; 20 - stop condition
        /// <summary>
        /// One row per detection line: [l,0] is the image row, [l,1] the leftmost column above T1,
        /// and [l,2] the rightmost. A value of -1 means unset or no hot pixel; -1 in [0,0] makes
        /// TrackStreamWidth recompute the rows.
        /// </summary>
        private int[,] _detLinePosArr = new int[MAX_SDS_DET_LINES, 3];

        //detection based on crossing point between stream and lines;    
        private float _firstAvg = -1.0f;
        /// <summary>
        /// The smoothed left and right edges of the stream; -1 means not yet seeded, and the first
        /// tracking frame copies its raw edges in.
        /// </summary>
        private float _lastAvg = -1.0f;
        private CameraBase _camera;
        #endregion

        #region Timer

        /// <summary>
        /// Fires every 1000 ms and repeats until stopped, so each tick adds one second to
        /// _tapElapsedTime. TapStarted starts it, and TapEnded or a tick that finds no tap stops
        /// it.
        /// </summary>
        private Timer _tapTimer = new Timer(1000);
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="deviceName"></param>
        public SlagDetectionProcessor(string deviceName, CameraBase camera)
        {
            // The name must be set first, because InitializeProcessor uses _deviceName for the
            // receiver lookup and the tag ids.
            InitializeCamera(deviceName, camera);
            InitializeProcessor();
        }

        #endregion

        #region IVideoObserver implementation

        /// <summary>
        /// Video update to the camera
        /// </summary>
        public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            // Everything below, including the tap-state changes and tag updates, runs under the
            // frame lock.
            lock(_videoUpdateLock)
            {
                _imageFrame = imageFrame;
                // Taken from the untransposed metadata; ApplyRotation replaces it when rotation is
                // enabled.
                _imageWidth = imageFrame.MetaData.FrameWidth;
                // Any exception thrown while processing, such as from indexing outside the frame,
                // is caught and discarded. That frame stops where it failed, and the next frame is
                // handled normally.
                try
                {
                    if(_slagSettings.IsImageRotated)
                    {
                        // The transposition writes new data and metadata into this frame, leaving
                        // the incoming imageFrame object's fields as they were.
                        _imageFrame = new ImageFrame(imageFrame);
                        ApplyRotation();
                    }
                    

                    // Tracking runs before counting, so CountHotPixels already uses this frame's
                    // tracked columns.
                    if(_slagSettings.IsAutoTrack)
                    {
                        TrackStreamWidth();
                    }

                    // Pixels are counted on every frame, even with no tap running, because the
                    // count is what detects a tap starting or ending.
                    int numHotPixels = CountHotPixels();
                    if(CheckForTapInProgress(numHotPixels))
                    {
                        CalculateSlagAndSteelValues();
                        UpdateTags();
                    }
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// Transposes the frame by swapping rows and columns, so a source pixel at column x, row y
        /// ends up at column y, row x. It then swaps the width and height in the metadata and in
        /// _imageWidth.
        /// </summary>
        private void ApplyRotation()
        {
            // The local names describe the result: imageHeight holds the source width (its row
            // stride) and imageWidth holds the source height.
            int imageHeight = _imageFrame.MetaData.FrameWidth;
            int imageWidth = _imageFrame.MetaData.FrameHeight;
            var bValues = _imageFrame.FrameData.BrightnessValues;
            var kValues = _imageFrame.FrameData.DeciKValues;

            ushort[] newBValues = new ushort[bValues.Length];
            ushort[] newKValues = new ushort[kValues.Length];

            for(int x = 0; x < imageHeight; x++)
            {
                for(int y = 0; y < imageWidth; y++)
                {
                    // In a source 3 wide and 2 high, column 2 of row 1 is at 2 + 1*3 = 5. With x=2
                    // and y=1, the new index is 1 + 2*2 = 5, that is, column 1 of row 2 in the
                    // 2-wide result.
                    int oldIndex = x + y * imageHeight;
                    int newIndex = y + x * imageWidth;

                    newBValues[newIndex] = bValues[oldIndex];
                    newKValues[newIndex] = kValues[oldIndex];
                }
            }

            _imageFrame.FrameData = new FrameData(newBValues, newKValues);
            // After the swap, imageHeight holds the old frame height, which is the new row width
            // used by all later indexing.
            int temp = imageHeight;
            imageHeight = imageWidth;
            imageWidth = temp;
            _imageWidth = imageHeight;

            // Later readers of the metadata must see the transposed dimensions, or they would
            // index with the old stride.
            _imageFrame.MetaData.FrameWidth = imageHeight;
            _imageFrame.MetaData.FrameHeight = imageWidth;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Starts a tap recording
        /// </summary>
        public void StartTapRecording(bool isManualRecording)
        {
            // A manual recording leaves tap state and the timer untouched. An automatic one marks
            // the tap as started and resets every counter.
            if(!isManualRecording)
            {
                _tapDetected = true;
                _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "IsTapInProgress"), true);
                TapStarted();
            }

            // After TapStarted, both pixel counts are zero, so this publishes 0% slag and steel
            // and checks alarms against 0 until the next frame is counted.
            CalculateSlagAndSteelValues();
            UpdateTags();
        }

        /// <summary>
        /// Stops a tap recording
        /// </summary>
        public void StopTapRecording(bool isManualRecording)
        {
            // A manual stop has no effect; only an automatic recording ends the tap.
            if(!isManualRecording)
            {
                TapEnded();
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Releases the resources used by the processor
        /// </summary>
        public void Dispose()
        {
            // Running the body only once lets Dispose be called repeatedly without unsubscribing
            // or disposing twice.
            if(!_disposed)
            {
                _disposed = true;
                //I need we release resources when we are done with them
                if(_videoReceiver != null)
                {
                    // Ends frame delivery first, so no further OnVideoUpdate calls reach a
                    // half-torn-down processor.
                    _videoReceiver.Dispose();
                    _videoReceiver = null;
                }

                _settings.ApplicationSettings.SettingChanged -= ApplicationSettings_SettingChanged;
                _videoService.VideoServerChanged -= _videoService_VideoServerChanged;

                if(_tapTimer != null)
                {
                    // The handler is detached before disposal, and the field is nulled so the
                    // guard skips this block on any later pass.
                    _tapTimer.Elapsed -= TapTimer_Elapsed;
                    _tapTimer.Dispose();
                    _tapTimer = null;
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Also called again by ReinitializeCamera. Each subscription is removed before it is
        /// added, so repeated calls leave a single handler on the timer, video service and
        /// settings.
        /// </summary>
        private void InitializeProcessor()
        {
            if(_tapTimer != null)
            {
                _tapTimer.Elapsed -= TapTimer_Elapsed;
            }

            // Marks every line as unset, so the next tracking pass recomputes the rows for the
            // current detection area.
            for(int i = 0; i < MAX_SDS_DET_LINES; i++)
            {
                _detLinePosArr[i, 0] = -1;
                _detLinePosArr[i, 1] = -1;
                _detLinePosArr[i, 2] = -1;
            }

            if(_videoService != null)
            {
                _videoService.VideoServerChanged -= _videoService_VideoServerChanged;
            }
            // SetVideoReceiver disposes any earlier subscription before it subscribes through this
            // service.
            _videoService = ServiceLocator.Current.GetInstance<VideoService>();
            SetVideoReceiver();
            _videoService.VideoServerChanged += _videoService_VideoServerChanged;

            if(_settings != null)
            {
                _settings.ApplicationSettings.SettingChanged -= ApplicationSettings_SettingChanged;
            }
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _settings.ApplicationSettings.SettingChanged += ApplicationSettings_SettingChanged;
            // Settings are parsed from the stored string under SlagSettings.SettingsName; every
            // later reload uses the same call.
            _slagSettings = SlagSettings.FromString(_settings.ApplicationSettings.GetSetting(SlagSettings.SettingsName).Value);

            AddTags();
            _tapTimer.Elapsed += TapTimer_Elapsed;
        }

        /// <summary>
        /// Initializes the device name and the camera fields
        /// </summary>
        /// <param name="deviceName"></param>
        private void InitializeCamera(string deviceName, CameraBase camera)
        {
            // The name is always replaced. The width comes from the first resolution element only
            // when a camera is given; otherwise it keeps its current value.
            _deviceName = deviceName;
            if(camera != null)
            {
                _camera = camera;
                _imageWidth = camera.GetCameraResolution()[0];
            }
        }

        /// <summary>
        /// A null camera leaves everything unchanged.
        /// </summary>
        public void ReinitializeCamera(CameraBase camera)
        {
            if(camera != null)
            {
                // Tags are removed while _deviceName still holds the old name; InitializeCamera
                // then switches to camera.Name, and AddTags registers them under the new name.
                RemoveTags();
                InitializeCamera(camera.Name, camera);
                InitializeProcessor();
            }
        }

        /// <summary>
        /// Set all of the tags for this processor and set their initial values
        /// </summary>
        private void AddTags()
        {
            // Registers 18 tags under the device name. RemoveTags removes the same 18, so any tag
            // added or renamed here must be changed there too.
            _tagCreator = ServiceLocator.Current.GetInstance<TagCreator>();
            _tagCreator.AddTag(new TagId(_deviceName, "SlagPercentage"),
                               "Slag", .0, 0.0, 100.0, TagAccess.Read, TagStatus.DataTag, false, true);
            _tagCreator.AddTag(new TagId(_deviceName, "SteelPercentage"),
                               "Steel", .0, 0.0, 100.0, TagAccess.Read, TagStatus.DataTag, false, true);
            // The initial, lower and upper values are float pairs, matching the TagsSet that
            // UpdateTags writes (slag first, steel second).
            _tagCreator.AddTag(new TagId(_deviceName, "SlagSteelPercentage"),
                               "Slag and Steel", new TagsSet(0.0f, 0.0f), new TagsSet(0.0f, 0.0f), new TagsSet(100.0f, 100.0f), TagAccess.Read, TagStatus.DataTag, false, false);
            _tagCreator.AddTag(new TagId(_deviceName, "AlarmStatus"),
                               "Alarm Status", false, false, true, TagAccess.Read, TagStatus.DataTag, false, true);
            _tagCreator.AddTag(new TagId(_deviceName, "WarningStatus"),
                               "Warning Status", false, false, true, TagAccess.Read, TagStatus.DataTag, false, true);
            _tagCreator.AddTag(new TagId(_deviceName, "TotalSlagPercentage"),
                               "Total Slag", (0.0), (0.0), 1000, TagAccess.Read, TagStatus.DataTag, false, true);
            _tagCreator.AddTag(new TagId(_deviceName, "TotalSteelPercentage"),
                               "Total Steel", (0.0), (0.0), 1000, TagAccess.Read, TagStatus.DataTag, false, true);
            _tagCreator.AddTag(new TagId(_deviceName, "IsTapInProgress"),
                                "Tap Inprogress", false, false, true, TagAccess.Read, TagStatus.DataTag, false, false);
            _tagCreator.AddTag(new TagId(_deviceName, "TapRunTime"),
                               "Tap Run Time", 0.0, 0.0, 10000000, TagAccess.Read, TagStatus.DataTag, false, false);
            _tagCreator.AddTag(new TagId(_deviceName, "TapNumber"),
                                "Tap Number", 0, 0, Int32.MaxValue, TagAccess.Read, TagStatus.DataTag, true, true);
            _tagCreator.AddTag(new TagId(_deviceName, "TapStatus"),
                                "Tap Status", 0, 0, Int32.MaxValue, TagAccess.Read, TagStatus.DataTag, true, true);

            _tagCreator.AddTag(new TagId(_deviceName, "UserDataTag1"),
                                "User Data Tag 1", 0.0, 0.0, double.MaxValue, TagAccess.Read, TagStatus.DataTag, true, true);
            _tagCreator.AddTag(new TagId(_deviceName, "UserDataTag2"),
                                "User Data Tag 2", 0.0, 0.0, double.MaxValue, TagAccess.Read, TagStatus.DataTag, true, true);
            _tagCreator.AddTag(new TagId(_deviceName, "UserDataTag3"),
                                "User Data Tag 3", 0.0, 0.0, double.MaxValue, TagAccess.Read, TagStatus.DataTag, true, true);
            _tagCreator.AddTag(new TagId(_deviceName, "UserDataTag4"),
                                "User Data Tag 4", 0.0, 0.0, double.MaxValue, TagAccess.Read, TagStatus.DataTag, true, true);
            _tagCreator.AddTag(new TagId(_deviceName, "UserDataTag5"),
                                "User Data Tag 5", 0.0, 0.0, double.MaxValue, TagAccess.Read, TagStatus.DataTag, true, true);

            _tagCreator.AddTag(new TagId(_deviceName, "DetectionAreaLeft"),
                               "Detection Area Left", 0, 0, Int32.MaxValue, TagAccess.Read, TagStatus.DataTag, false, false);
            _tagCreator.AddTag(new TagId(_deviceName, "DetectionAreaWidth"),
                               "Detection Area Width", 0, 0, Int32.MaxValue, TagAccess.Read, TagStatus.DataTag, false, false);
        }
        /// <summary>
        /// Removes the tags for this device
        /// </summary>
        private void RemoveTags()
        {
            // Builds ids from the current _deviceName, so it must run before the name changes.
            if(_tagCreator != null)
            {
                _tagCreator.RemoveTag(new TagId(_deviceName, "SlagPercentage"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "SteelPercentage"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "SlagSteelPercentage"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "AlarmStatus"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "WarningStatus"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "TotalSlagPercentage"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "TotalSteelPercentage"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "IsTapInProgress"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "TapRunTime"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "TapNumber"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "TapStatus"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "UserDataTag1"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "UserDataTag2"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "UserDataTag3"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "UserDataTag4"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "UserDataTag5"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "DetectionAreaLeft"));
                _tagCreator.RemoveTag(new TagId(_deviceName, "DetectionAreaWidth"));
            }
        }

        /// <summary>
        /// Creates a video receiver
        /// </summary>
        private void SetVideoReceiver()
        {
            // The old subscription is released first, so frames arrive from only one receiver at a
            // time.
            if(_videoReceiver != null)
            {
                _videoReceiver.Dispose();
                _videoReceiver = null;
            }

            // If no receiver exists for the device, no frames arrive until a VideoServerChanged
            // event for this name calls this again.
            VideoReceiver receiver = _videoService.GetReceiver(_deviceName);
            if(receiver != null)
            {
                _videoReceiver = receiver.Subscribe(this);
            }
        }

        /// <summary>
        /// Updates tags with calculated values
        /// </summary>
        private void UpdateTags()
        {
            // Publishes the latest per-frame percentages and the running slag total.
            _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "SlagPercentage"), _slagPercent);
            _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "SteelPercentage"), _steelPercent);
            _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "SlagSteelPercentage"),
                                  new TagsSet(_slagPercent, _steelPercent));
            _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "TotalSlagPercentage"), _totalSlagPercent);
            // Total steel is derived as 100 minus total slag rather than from _totalSteelPixels.
            // Right after TapStarted, both totals are 0, so this tag reads 100.
            _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "TotalSteelPercentage"), 100 - _totalSlagPercent);
        }

        /// <summary>
        /// Check to see if there is currently a tap in progress
        /// </summary>
        /// <param name="numHotPixels"></param>
        private bool CheckForTapInProgress(int numHotPixels)
        {
            // Returns false whenever IsAutoTap is off, so frames then never calculate or publish
            // values; only StartTapRecording does. With AutoTapPixelCount 500 and
            // TriggerFrameCount 3, the counts 600, 700, 800 start the tap on the third frame, and
            // a 400 in between resets the count.
            bool inProgress = false;

            if(_slagSettings.IsAutoTap)
            {
                if(!_tapDetected)
                {
                    // Strictly greater is needed to count toward a start, and strictly less toward
                    // an end; a count exactly equal to AutoTapPixelCount resets the counter in
                    // either phase.
                    if(numHotPixels > _slagSettings.AutoTapPixelCount)
                    {
                        if(++_tapFrameCount >= _slagSettings.TriggerFrameCount)
                        {
                            inProgress = true;
                            _tapDetected = true;
                            // The in-progress tag is published before TapStarted resets the
                            // values, and this frame is then calculated because inProgress is
                            // true.
                            _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "IsTapInProgress"), inProgress);
                            TapStarted();
                        }
                    }
                    else
                    {
                        _tapFrameCount = 0;
                    }
                }
                else
                {
                    // Once started, every frame reports a tap in progress. Without auto-end, only
                    // the timer or StopTapRecording can end it.
                    inProgress = true;
                    if(_slagSettings.IsAutoEndTap)
                    {
                        if(numHotPixels < _slagSettings.AutoTapPixelCount)
                        {
                            if(++_tapFrameCount >= _slagSettings.TriggerFrameCount)
                            {
                                // The ending frame returns false, so it is neither calculated nor
                                // published.
                                inProgress = false;
                                TapEnded();
                            }
                        }
                        else
                        {
                            _tapFrameCount = 0;
                        }
                    }
                }
            }

            return inProgress;
        }

        /// <summary>
        /// Reset slag and steel calculations and start the timer
        /// </summary>
        private void TapStarted()
        {
            // Clears the pixel counts, percentages and running totals, so the totals cover only
            // the new tap.
            _tapElapsedTime = 0;
            _slagPixels = 0;
            _steelPixels = 0;
            _slagPercent = 0;
            _steelPercent = 0;
            _totalSlagPixels = 0;
            _totalSteelPixels = 0;
            _totalSlagPercent = 0;

            _tapTimer.Start();
        }

        /// <summary>
        /// Update tags and stop the timer
        /// </summary>
        private void TapEnded()
        {
            // The timer stops first, so a tick cannot add run time after the tap is cleared.
            _tapTimer.Stop();
            _tapDetected = false;
            _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "IsTapInProgress"), _tapDetected);

            _alarmStatus = false;
            _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "AlarmStatus"), _alarmStatus);
            // The warning flag is cleared and the WarningStatus tag published here, like the
            // alarm.
            _warningStatus = false;
            // Publishes the cleared warning flag.
            _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "WarningStatus"), _warningStatus);

            // The change handler ignores settings while a tap runs, so reloading here applies any
            // edits made during the tap to the next one.
            _slagSettings = SlagSettings.FromString(_settings.ApplicationSettings.GetSetting(SlagSettings.SettingsName).Value);
        }

        /// <summary>
        /// Timer for checking for most recent tap duration
        /// </summary>
        private void TapTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Exceptions thrown on the timer thread are logged here, not propagated.
            try
            {
                if(_tapDetected)
                {
                    _tapElapsedTime++;
                    _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "TapRunTime"), _tapElapsedTime);

                    if(!_slagSettings.IsAutoEndTap)
                    {
                        // EndTapTime is truncated to whole seconds: 90.7 s ends the tap on the
                        // 90th tick, and any time under one second ends it on the first tick.
                        if(_tapElapsedTime >= (int)_slagSettings.EndTapTime.TotalSeconds)
                        {
                            TapEnded();
                        }
                    }
                }
                else
                {
                    // A tick that finds the tap already cleared, for example by auto-end, stops
                    // the timer itself.
                    _tapTimer.Stop();
                }
            }
            catch(Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error in tap detection", ex);
            }
        }

        /// <summary>
        /// Count the number of hot pixels in the scan range
        /// </summary>
        private int CountHotPixels()
        {
            // Counts are rebuilt from zero on every frame, and the sum is what tap detection
            // compares with AutoTapPixelCount.
            _slagPixels = 0;
            _steelPixels = 0;

            // T1 to T3 are in Celsius and the pixels in deci-Kelvin, so the limits are converted
            int steelLowTemp = TemperatureConverter.ConvertCelsiusToDeciKelvin(_slagSettings.T1);
            int steelHighTemp = TemperatureConverter.ConvertCelsiusToDeciKelvin(_slagSettings.T2);
            int slagHighTemp = TemperatureConverter.ConvertCelsiusToDeciKelvin(_slagSettings.T3);
            
            // Without tracking, columns come from the detection area's Left up to, but not
            // including, Right.
            int startX = _slagSettings.DetectionArea.Left;
            int endX = _slagSettings.DetectionArea.Right;

            if(_slagSettings.IsAutoTrack)
            {
                // Tracking replaces only the column range; rows still come from the detection
                // area.
                startX = AutoTrackAoILeft;
                endX = AutoTrackAoILeft + AutoTrackAoIWidth;
            }
            for(int y = _slagSettings.DetectionArea.Y; y < _slagSettings.DetectionArea.Bottom; y++)
            {
                for(int x = startX; x < endX; x++)
                {
                    // Reads each pixel in deci-Kelvin through the frame-data indexer, using the
                    // current stride.
                    var temp = _imageFrame.FrameData[y * _imageWidth + x, DalneTec.DALTATO.Common.TemperatureUnits.DeciKelvin];

                    // Bands: values from T1 to T2 inclusive are steel, values above T2 up to T3
                    // are slag, and pixels below T1 or above T3 are not counted.
                    if(temp >= steelLowTemp && temp <= steelHighTemp)
                    {
                        _steelPixels++;
                    }
                    else if(temp > steelHighTemp && temp <= slagHighTemp)
                    {
                        _slagPixels++;
                    }
                }
            }
            
            return _steelPixels + _slagPixels;
        }

        /// <summary>
        /// Calculate Slag vs Steel density over the detection area
        /// </summary>
        private void CalculateSlagAndSteelValues()
        {
            // Percentages are shares of the counted pixels only. For 30 slag and 90 steel pixels,
            // slag is 30/120*100 = 25 and steel 75; with no counted pixels, both stay 0.
            _slagPercent = 0;
            _steelPercent = 0;

            if(_slagPixels > 0)
            {
                // Each frame's counts are added to the running totals until the next TapStarted.
                _totalSlagPixels += _slagPixels;
                _slagPercent = (float)_slagPixels / (_slagPixels + _steelPixels) * 100;
            }

            if(_steelPixels > 0)
            {
                _totalSteelPixels += _steelPixels;
                _steelPercent = (float)_steelPixels / (_slagPixels + _steelPixels) * 100;
            }

            // The running total is recomputed once both totals include this frame's pixels.
            if(_totalSlagPixels + _totalSteelPixels > 0)
            {
                // For frames of 10 slag with 90 steel and then 50 with 50, the totals are 60 and
                // 140, giving 60/200*100 = 30.
                _totalSlagPercent = (_totalSlagPixels / (_totalSlagPixels + _totalSteelPixels)) * 100;
            }

            // Check the slag or steel percentage against the alarm threshold
            if(_slagSettings.IsSteelAlarm)
            {
                // The setting picks whether the steel or the slag share drives the alarm and
                // warning.
                CheckAlarmStatus(_steelPercent);
            }
            else
            {
                CheckAlarmStatus(_slagPercent);
            }

        }

        /// <summary>
        /// Check to see if the alarm and warning status should be changed
        /// </summary>
        void CheckAlarmStatus(double percent)
        {
            //Check alarms
            if(!_alarmStatus)
            {
                // Starting from a zeroed counter, AlarmFrameCount 2 needs three consecutive frames
                // above the threshold, because the comparison is strictly greater. A frame at
                // exactly the threshold resets the counter in either state.
                if(percent > _slagSettings.AlarmThreshold)
                {
                    if(++_alarmFrameCount > _slagSettings.AlarmFrameCount)
                    {
                        _alarmStatus = true;
                        _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "AlarmStatus"), _alarmStatus);
                    }
                }
                else
                {
                    _alarmFrameCount = 0;
                }
            }
            else
            {
                // In the alarm state, frames below the threshold count toward clearing it in the
                // same way.
                if(percent < _slagSettings.AlarmThreshold)
                {
                    if(++_alarmFrameCount > _slagSettings.AlarmFrameCount)
                    {
                        _alarmStatus = false;
                        _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "AlarmStatus"), _alarmStatus);
                    }
                }
                else
                {
                    _alarmFrameCount = 0;
                }
            }

            //Check warnings
            if(!_warningStatus)
            {
                // Warnings use their own counter and WarningThreshold, but the same
                // AlarmFrameCount as the alarm.
                if(percent > _slagSettings.WarningThreshold)
                {
                    if(++_warningFrameCount > _slagSettings.AlarmFrameCount)
                    {
                        _warningStatus = true;
                        _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "WarningStatus"), _warningStatus);
                    }
                }
                else
                {
                    _warningFrameCount = 0;
                }
            }
            else
            {
                if(percent < _slagSettings.WarningThreshold)
                {
                    if(++_warningFrameCount > _slagSettings.AlarmFrameCount)
                    {
                        _warningStatus = false;
                        _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "WarningStatus"), _warningStatus);
                    }
                }
                else
                {
                    _warningFrameCount = 0;
                }
            }
        }

        /// <summary>
        /// Tracks and changes the aoi if enabled. 
        /// Code is taken from legacy SDS and refactored to work with current project.
        /// </summary>
        private void TrackStreamWidth()
        { 
            // Tracking runs only during a tap, so the tracked area stays at its last value between
            // taps.
            if(_tapDetected)// Track various lines/params for center stream only for faster algo execution
            {
                // Rows are computed on the first tracking frame after InitializeProcessor marked
                // them unset.
                if(_detLinePosArr[0, 0] == -1)
                {
                    CalculateLinePositions();
                }

                // Stream pixels are those above T1, read in raw deci-Kelvin from DeciKValues.
                ushort threshold = TemperatureConverter.ConvertCelsiusToDeciKelvin(_slagSettings.T1);

                for(int l = 0; l < _numDetLines; ++l)//detection of left and right boundaries of stream for each line
                {
                    // curPos starts at the first pixel of this line's row and advances one column
                    // per step. The whole row is scanned, not just the tracked area.
                    int curPos = _detLinePosArr[l, 0] * _imageWidth;
                    int _l = -1, _r = -1;
                    for(int j = 0; j < _imageWidth; ++j)
                    {
                        if(_imageFrame.FrameData.DeciKValues[curPos] > threshold)
                        {
                            if(_l == -1)
                            {
                                _l = j;
                            }

                            // _l keeps the first hot column and _r the last; gaps between them are
                            // ignored.
                            _r = j;
                        }

                        ++curPos;
                    }

                    _detLinePosArr[l, 1] = _l;
                    _detLinePosArr[l, 2] = _r;
                }

                // Left edges are tallied in buckets of 10 columns, bucket 4 holding 40 to 49. The
                // 100 buckets cover columns 0 through 999.
                int uNumCalcLines = 0;//for calculation average values (new AOI pos) we use crossing point between lines
                byte[] idxArr = new byte[100];
                for(int l = 0; l < _numDetLines; ++l)//calculation of number of boundaries in gap [0, 9], [10, 19], [20, 29], [30, 39], ... [990, 999]
                {
                    int val = _detLinePosArr[l, 1];
                    if(val != -1)
                    {
                        ++idxArr[val / 10];
                        ++uNumCalcLines;
                    }
                }
                // Strictly greater keeps the lowest-numbered bucket among ties. If no line found
                // an edge, bucket 0 wins.
                int mx = -1, idx = -1;
                for(int i = 0; i < 100; ++i)//getting max number and its index
                {
                    if(idxArr[i] > mx)
                    {
                        mx = idxArr[i];
                        idx = i;
                    }
                }
                int up = idx * 10;//left bound

                // Takes the smallest left edge inside the winning bucket. For edges 42, 45, 47 and
                // 118, bucket 4 wins with three, so minPos is 42. If no edge falls in the bucket,
                // minPos stays 999.
                int minPos = 999;
                for(int l = 0; l < _numDetLines; ++l)//calculation min val for left boundary of stream
                {
                    int pos = _detLinePosArr[l, 1];
                    if(pos >= up && pos < up + 10 && pos < minPos)
                    {
                        minPos = pos;
                    }
                }

                // The first tracking frame seeds the smoothed left edge with its raw value.
                if(_firstAvg == -1.0f)
                {
                    _firstAvg = minPos;
                }
                // The same buffer is reused for the right edges, so it must be zeroed first.
                Array.Clear(idxArr, 0, idxArr.Length);//clear buffer for right boundary

                for(int l = 0; l < _numDetLines; ++l)
                {
                    var val = _detLinePosArr[l, 2];
                    if(val != -1)
                    {
                        ++idxArr[val / 10];
                        ++uNumCalcLines;
                    }
                }

                mx = -1; idx = -1;
                for(int i = 0; i < 100; ++i)
                {
                    // Greater-or-equal keeps the highest-numbered bucket among ties. If no right
                    // edges exist, this selects bucket 99, and mx below stays 0.
                    if(idxArr[i] >= mx)
                    {
                        mx = idxArr[i];
                        idx = i;
                    }
                }
                up = idx * 10;//right bound
                mx = 0;
                // Takes the largest right edge inside the winning bucket, mirroring the left-edge
                // search.
                for(int l = 0; l < _numDetLines; ++l)//calculation max val for right boundary of stream
                {
                    int pos = _detLinePosArr[l, 2];
                    if(pos >= up && pos < up + 10 && pos > mx)
                    {
                        mx = pos;
                    }
                }

                if(_lastAvg == -1.0f)
                {
                    _lastAvg = mx;
                }

                // For MinStreamWidth 20 and width 384, this is 7680/100 = 76 columns after integer
                // division.
                int minStreamWidth = _slagSettings.MinStreamWidth * _imageWidth / 100;
                int curWidth = mx - minPos;
                float avgPercentage = 0.75f;// weight of previous AOI pos
                float newValPercentage = 0.25f;
                // When the stream narrows, each new frame counts for 0.125 instead of 0.25, so the
                // area shrinks more slowly than it widens.
                if(curWidth < _lastWidth)
                {
                    avgPercentage = 0.875f;
                    newValPercentage = 0.125f;
                }

                _lastWidth = curWidth;
                if(_slagSettings.StreamBoundary > 0)
                {
                    // Adds half the margin to each side: StreamBoundary 20 on a width of 100 gives
                    // 10 columns each way, clamped to the frame.
                    int boundary = (_slagSettings.StreamBoundary * curWidth / 100) / 2;
                    minPos -= boundary;
                    if(minPos < 0)
                    {
                        minPos = 0;
                    }
                    mx += boundary;
                    if(mx > _imageWidth)
                    {
                        mx = _imageWidth;
                    }
                }

                // A too-narrow reading, including the no-edge case (0 - 999), leaves the averages
                // alone. Only after more than 10 consecutive such frames are they pulled toward
                // the full frame width.
                if(curWidth < minStreamWidth)
                {
                    ++_streamErrorCount;
                    if(_streamErrorCount > 10)
                    {
                        minPos = 0;
                        mx = _imageWidth;

                        _firstAvg = avgPercentage * _firstAvg + newValPercentage * minPos;
                        _lastAvg = avgPercentage * _lastAvg + newValPercentage * mx;
                    }
                }
                else
                {
                    _streamErrorCount = 0;
                    // Exponential blend: a smoothed left edge of 40 with a new minPos of 60
                    // becomes 0.75*40 + 0.25*60 = 45.
                    _firstAvg = avgPercentage * _firstAvg + newValPercentage * minPos;
                    _lastAvg = avgPercentage * _lastAvg + newValPercentage * mx;
                }
                // The area changes only when the smoothed width exceeds the minimum. Left is set
                // before width, so each setter checks against the other's old value; a move that
                // fits only with the new width is rejected and can take effect a frame later.
                if(_lastAvg - _firstAvg > minStreamWidth)
                {
                    AutoTrackAoILeft = (int)_firstAvg;
                    AutoTrackAoIWidth = (int)_lastAvg - (int)_firstAvg;
                    // Tags get the property values, which stay unchanged if a setter rejected the
                    // new value.
                    _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "DetectionAreaLeft"),
                                         AutoTrackAoILeft);
                    _tagCreator.UpdateTag(TagId.TagIdFromString(_deviceName, "DetectionAreaWidth"),
                                         AutoTrackAoIWidth);
                }
            }
        }

        /// <summary>
        /// Divide the area into "n" lines equally on the Y axis
        /// </summary>
        private void CalculateLinePositions()
        {
            // Fills the row column of the first _numDetLines entries; the step does not depend on
            // the outer index, so every pass writes the same rows.
            for(int l = 0; l < _numDetLines; ++l)//left
            {
                int curPos = _slagSettings.DetectionArea.Y;
                // The span from the area's top row to its last row is split into _numDetLines - 1
                // equal steps, so the first and last lines sit on those rows. For example, Y=100,
                // Height=141 and 15 lines give a step of 10, so the rows run 100, 110 and so on up
                // to 240.
                float stepY = (float)(_slagSettings.DetectionArea.Y + _slagSettings.DetectionArea.Height - 1 - curPos) / (_numDetLines - 1);
                for(int i = 0; i < _numDetLines; ++i)
                {
                    // The cast rounds each offset down to a whole row.
                    _detLinePosArr[i, 0] = curPos + (int)(i * stepY);
                }
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// The left edge of the tracked column range used by CountHotPixels.
        /// </summary>
        public int AutoTrackAoILeft
        {
            get
            {
                return _autoTrackAoILeft;
            }
            set
            {
                // Negative values and values that would put left plus the current width past
                // _imageWidth are ignored, keeping the old left.
                if(value < 0)
                {
                    return;
                }

                if(value + _autoTrackAoIWidth <= _imageWidth)
                {
                    _autoTrackAoILeft = value;
                }
            }
        }

        /// <summary>
        /// min value is 0, max is the image width value
        /// </summary>
        public int AutoTrackAoIWidth
        {
            get
            {
                return _autoTrackAoIWidth;
            }
            set
            {
                // Rejected values are ignored the same way, checked against the current left edge.
                if(value < 0)
                {
                    return;
                }

                if(value + _autoTrackAoILeft <= _imageWidth)
                {
                    _autoTrackAoIWidth = value;
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Update the slag settings
        /// </summary>
        private void ApplicationSettings_SettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Changes made during a tap are ignored here; TapEnded reloads the settings instead.
            if(e.SettingName == SlagSettings.SettingsName && !_tapDetected)
            {
                _slagSettings = SlagSettings.FromString(_settings.ApplicationSettings.GetSetting(SlagSettings.SettingsName).Value);
            }
        }

        /// <summary>
        /// Set the receiver if there is a change in a video server
        /// </summary>
        private void _videoService_VideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            // Only a server matching this device name triggers a new subscription.
            if(e.Name == _deviceName)
            {
                SetVideoReceiver();
            }
        }
        #endregion
    }
}

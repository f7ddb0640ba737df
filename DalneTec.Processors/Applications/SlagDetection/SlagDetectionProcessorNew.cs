/*
 * Runs slag detection for one device on a dedicated background thread and publishes each frame's
 * outcome as tag values and through the NewResultsAvailable event. PushFrame fills a single frame
 * slot and wakes the thread, and SetDetectionSettings parks settings that the thread swaps in at
 * its next frame. For each frame the thread locks the frame's buffers, applies pending settings,
 * finds the detection region, thresholds the image through SlagImageProcessor and advances a tap
 * state machine: waiting, start delay, running, end delay, ended. All tap state lives in one
 * ProcessVariables object owned by the thread, and Dispose cancels that thread before saving the
 * settings.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Constant;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api;
using DalneTec.Processors.Logging;
using DalneTec.Tags;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace DalneTec.Processors.Applications.SlagDetection
{
    // The slag settings of DalneTec.Common.Settings.SlagDetection, not the older Applications.SlagSettings.
    using SlagSettings = DalneTec.Common.Settings.SlagDetection.SlagSettings;

    /// <summary>
    /// Each instance owns its thread from construction until Dispose. The public methods only fill
    /// the frame and settings slots or raise the event, and state transitions and the per-frame tag
    /// writes are made on the processing thread.
    /// </summary>
    public class SlagDetectionProcessorNew : IDisposable
    {
        /// <summary>
        /// Seconds that TapEnded holds before it may return to WaitingForTap. TapEnded multiplies
        /// this by 1000 and adds it to the tap-end timestamp.
        /// </summary>
        private const int EndTapInterval = 3;

        /// <summary>
        /// Started in the constructor and runs the loop in SlagProcessThread until Dispose cancels
        /// the token from the cancel source below.
        /// </summary>
        private readonly Thread _slagProcessThread;
        private readonly CancellationTokenSource _slagProcessThreadCancelSource;
        /// <summary>
        /// PushFrame sets this when a frame lands in the empty slot. The thread waits on it with a
        /// one-second timeout and resets it after each wait, because a ManualResetEventSlim stays
        /// signalled until it is reset.
        /// </summary>
        private readonly ManualResetEventSlim _slagThreadTrigger;

        /// <summary>
        /// The settings the thread is using. Only the processing thread replaces it, taking the
        /// value from _pendingSettings, so the handlers all read one object within a frame.
        /// </summary>
        private SlagSettings _slagSettings;
        private TagStore _tagStore;
        private SlagDetectionTagConfiguration _tagConfiguration;
        /// <summary>
        /// Single-slot handoff. PushFrame fills it only while it is null, and the thread clears it
        /// only at the top of each loop pass, so frames pushed while another frame is being
        /// processed are dropped rather than queued.
        /// </summary>
        private ImageFrame _activeFrame;

        /// <summary>
        /// Instance number taken from the shared static counter: the first processor built gets 1,
        /// the second gets 2, and so on across all devices.
        /// </summary>
        private readonly int _thisId;
        private bool _disposed;
        /// <summary>
        /// Latest settings passed to SetDetectionSettings that the thread has not yet taken. The
        /// thread empties it with Interlocked.Exchange, and Dispose saves it in preference to
        /// _slagSettings while it is still present.
        /// </summary>
        private SlagSettings _pendingSettings;
        private static int _counter;

        private SDSLogProcess _logProcess;
        /// <summary>
        /// Shared application settings. It supplies the recording path used as a log folder and
        /// receives the slag settings when they are saved.
        /// </summary>
        private readonly SettingsBase _settings;
        private readonly string _deviceName;
        /// <summary>
        /// False only when the device name equals the player constant. It gates the device lookup,
        /// the enabled checks, the player-only file-unload handling, tap-number auto-increment and
        /// CSV summaries.
        /// </summary>
        private readonly bool _isLiveDevice;

        /// <summary>
        /// Does the thresholding, temperature, tracking and overspill work on the result and state
        /// objects; this class decides when each step runs.
        /// </summary>
        private readonly SlagImageProcessor _imageProcessor;

        public delegate void NewResultsAvailableDelegate(SlagDetectionProcessorNew processor, SlagResults results);
        /// <summary>
        /// Raised on the processing thread for each thresholded frame and from EndTapAndReset, and
        /// on the caller's thread by PushResults.
        /// </summary>
        public event NewResultsAvailableDelegate NewResultsAvailable;

        public SlagDetectionTagConfiguration TagConfiguration => _tagConfiguration;


        /// <summary>
        /// Tags this processor publishes, keyed by id. GenerateTags fills it when the thread starts
        /// and RemoveTags empties it on cancellation. Handlers index into it directly, so it must
        /// be filled before any frame is processed.
        /// </summary>
        private readonly Dictionary<SlagDetectionTagId, Tag> _tagCache = new();


        /// <summary>
        /// Rejects a null or blank name with ArgumentNullException. The name also selects the
        /// device, the tag ids and whether this is the player instance.
        /// </summary>
        public SlagDetectionProcessorNew(string deviceName)
        {
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                throw new ArgumentNullException(nameof(deviceName), "Device name should not be empty");
            }

            _slagSettings = new SlagSettings();
            _deviceName = deviceName;
            _slagThreadTrigger = new ManualResetEventSlim();
            _slagProcessThreadCancelSource = new CancellationTokenSource();
            _slagProcessThread = new Thread(SlagProcessThread);
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            _tagConfiguration = new SlagDetectionTagConfiguration(deviceName);
            _thisId = Interlocked.Increment(ref _counter);
            _isLiveDevice = _deviceName != Constants.SDS_PLAYER_NAME;
            _imageProcessor = new SlagImageProcessor();

            _slagProcessThread.Name = "Slag Processing Thread";
            _slagProcessThread.Start(_slagProcessThreadCancelSource.Token);

            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();

            InitializeLogging(deviceName);
        }

        /// <summary>
        /// Queues settings for the thread rather than applying them. Null settings, or settings
        /// missing their detection, tracking or recording parts, are ignored without an error. When
        /// this is called twice before the next frame, only the second object is applied.
        /// </summary>
        public void SetDetectionSettings(SlagSettings settings)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);

            if (settings == null) return;
            if (settings.DetectionSettings == null) return;
            if (settings.TrackingSettings == null) return;
            if (settings.RecordingSettings == null) return;

            _pendingSettings = settings;
        }

        /// <summary>
        /// For the player instance, the thread reads this flag once per loop pass, ends any running
        /// tap and then clears it.
        /// </summary>
        public bool IsPreviousFileUnloaded {get;set;}

        /// <summary>
        /// Accepts the frame only when the slot is empty, then wakes the thread. A frame offered
        /// while the previous one is still held is ignored, and the caller gets no sign of that.
        /// </summary>
        public void PushFrame(ImageFrame frame)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);

            if (_activeFrame == null)
            {
                _activeFrame = frame;
                _slagThreadTrigger.Set();
            }
        }

        /// <summary>
        /// Raises NewResultsAvailable with results built elsewhere, on the caller's thread. Unlike
        /// PushFrame it has no disposed check.
        /// </summary>
        public void PushResults(SlagResults slagResults)
        {
            NewResultsAvailable?.Invoke(this, slagResults);
        }

        /// <summary>
        /// Body of the processing thread. Thread.Start passes its argument as an object, so the
        /// cancellation token arrives boxed, and anything else throws.
        /// </summary>
        private void SlagProcessThread(object o)
        {
            if (!(o is CancellationToken token))
            {
                throw new Exception("Invalid cancellation token");
            }

            int lockIndex = -1;
            ImageFrame currentFrame = null;
            var stateVariables = new ProcessVariables();
            // One entry per possible 16-bit value.
            stateVariables.TemperatureHistogram = new int[65536];
            stateVariables.Timer = new Stopwatch();
            // Started before any frame arrives and carried in stateVariables to the overspill
            // alarm logic.
            stateVariables.OverspillAlarmTimer = new Stopwatch();
            stateVariables.OverspillAlarmTimer.Start();

            // Enters WaitingForTap through ChangeProcessingState so that its exit and entry hooks
            // run.
            ChangeProcessingState(SlagProcessingStates.WaitingForTap, stateVariables);
            // Overwritten after the hooks have run, so PreviousState starts as None instead of
            // whatever the entry call recorded.
            stateVariables.PreviousState = SlagProcessingStates.None;
            // A live device with no matching device ends the thread here. No tags are generated,
            // and frames pushed later are never processed.
            stateVariables.Device = ServiceLocator.Current.GetInstance<DeviceService>().GetDevice(_deviceName);

            if (_isLiveDevice && stateVariables.Device == null)
            {
                ErrorLogService.Error(GetType(), "No device found for SDS processor", "SlagProcessThread");
                return;
            }

            try
            {
                // Registers all tags before the loop. An exception from GenerateTags is outside
                // the OperationCanceledException catch below, so it ends the thread.
                GenerateTags();

                while (true)
                {
                    // Releases the buffers locked on the previous pass and reopens the slot, both
                    // before the wait, so a frame pushed from this point on is kept for this pass.
                    currentFrame?.ReleaseLock(lockIndex);
                    _activeFrame = null;
                    // Player only: once a file is unloaded, a tap still in progress is ended and
                    // published before any frame of the next file arrives. The flag is cleared on
                    // every pass, so it acts once.
                    if (!_isLiveDevice)
                    {
                        if (IsPreviousFileUnloaded 
                            && stateVariables.CurrentState != SlagProcessingStates.WaitingForTap
                            && stateVariables.CurrentState != SlagProcessingStates.TapEnded)
                        {
                            EndTapAndReset(stateVariables);
                        }
                        IsPreviousFileUnloaded = false;
                    }
                    // Live only: disabling the device ends an active tap even when no frames
                    // arrive, because the wait below times out at least once a second.
                    if (_isLiveDevice && stateVariables.Device != null && !stateVariables.Device.DeviceConfiguration.IsEnabled)
                    {
                        if (stateVariables.CurrentState != SlagProcessingStates.WaitingForTap
                            && stateVariables.CurrentState != SlagProcessingStates.TapEnded)
                        {
                            EndTapAndReset(stateVariables);
                        }
                    }

                    // Waits up to 1000 ms for PushFrame. Cancellation throws
                    // OperationCanceledException, which leaves the loop through the catch at the
                    // bottom. A timeout returns false, and the loop goes straight to the next
                    // pass.
                    bool newFrame = _slagThreadTrigger.Wait(1000, token);
                    _slagThreadTrigger.Reset();

                    if (!newFrame)
                    {
                        continue;
                    }

                    // The slot stays filled while this frame is processed. That is why PushFrame
                    // drops frames until the next pass clears it.
                    currentFrame = _activeFrame;

                    // Frames without metadata or ROI metadata are skipped before their buffers are
                    // locked.
                    if (currentFrame?.MetaData == null)
                    {
                        continue;
                    }

                    if (currentFrame.RoiMetaData == null)
                    {
                        continue;
                    }

                    // The returned index must be handed back to ReleaseLock, which happens at the
                    // next loop top or in the catch.
                    lockIndex = currentFrame.LockBuffers();

                    SlagSettings settings = _slagSettings;
                    // Exchange takes and clears the slot in one atomic step. Settings set at the
                    // same moment are either taken now or left in place for the next frame, never
                    // lost.
                    var pending = Interlocked.Exchange(ref _pendingSettings, null);
                    if (pending != null)
                    {
                        _slagSettings = pending;

                        settings = _slagSettings;

                        // Applies the logging options: the summary CSV flag, then the log folder,
                        // which is either the shared recording path or the custom location.
                        _logProcess.IsSaveSummaryToCsv = settings?.LogSettings?.IsLogToCSV ?? false;
                        // Captured before the folder is changed, so the check below can see
                        // whether the path actually moved.
                        var oldPath = _logProcess.LogSettings.LogStorageConfiguration.FilePath;
                        if (settings.LogSettings.IsUseSameFolderAsErfx)
                        {
                            _logProcess.LogSettings.LogStorageConfiguration.FilePath = _settings.DataManagementSettings.RecordingPath;
                        }
                        else
                        {
                            _logProcess.LogSettings.LogStorageConfiguration.FilePath = settings.LogSettings.CustomLogFileLocation;
                        }
                        // Holds the interval from the new settings. The check below compares it
                        // with the log process's current interval.
                        var oldInterval = settings.LogSettings.SelectedLogInterval;


                        // The log process is reinitialised only when the folder, the interval or
                        // the tag list changed, so sending identical settings again does not
                        // restart logging.
                        if (oldPath != _logProcess.LogSettings.LogStorageConfiguration.FilePath
                        || oldInterval != _logProcess.LogInterval
                        || Helper.AreListsNotEqual(settings.LogSettings.SelectedTagIds, _logProcess.LogSettings.TagIDs))
                        {
                            _logProcess.LogSettings.TagIDs = settings.LogSettings.SelectedTagIds;
                            _logProcess.ReInitialize(_logProcess.LogSettings);
                        }

                        // Every settings swap pushes DefaultTapNumber into the tag, overwriting
                        // whatever value the tag held.
                        var tapNumberTag = _tagCache[SlagDetectionTagId.TapNumber];
                        tapNumberTag.SetValue(settings.RecordingSettings.DefaultTapNumber);
                        _tagStore.NotifyTagChanged(tapNumberTag);

                        // With the Trigger end condition and no trigger name, the frame is
                        // skipped. The slot has already been emptied, so the settings that follow
                        // are not applied until SetDetectionSettings is called again.
                        if (settings.DetectionSettings.TapEndCondition == TapEndConditions.Trigger)
                        {
                            if (string.IsNullOrWhiteSpace(settings.DetectionSettings.TriggerName))
                            {
                                continue;
                            }
                            // Stored so RunTap can look up the trigger tag on each running frame.
                            // The id combines the trigger prefix with the configured name.
                            stateVariables.StopTriggerTagId = new TagId(Constants.TagPrefixTriggers, settings.DetectionSettings.TriggerName);
                        }

                        // Clears the cached region object when the configured name changes, so a
                        // region found under the old name is not kept. The overspill region below
                        // follows the same rule.
                        if (settings.OverspillDetectionSettings.EvaluationRoi != stateVariables.CachedEvaluationRoiName)
                        {
                            stateVariables.CachedEvaluationRoiName = settings.OverspillDetectionSettings.EvaluationRoi;
                            stateVariables.EvaluationRoi = null;
                        }

                        if (settings.OverspillDetectionSettings.OverspillRoi != stateVariables.CachedOverspillRoiName)
                        {
                            stateVariables.CachedOverspillRoiName = settings.OverspillDetectionSettings.OverspillRoi;
                            stateVariables.OverspillRoi = null;
                        }

                        // The remaining settings values are mirrored into their tags, with a
                        // timestamp for the tap temperature. Each write is followed by
                        // NotifyTagChanged so listeners on the store see it.
                        var tapTemperatureTag = _tagCache[SlagDetectionTagId.TapTemperature];
                        tapTemperatureTag.SetValue(new TimedDouble(settings.DetectionSettings.TapTemperatureInput, DateTime.Now));
                        _tagStore.NotifyTagChanged(tapTemperatureTag);

                        var userTag1 = _tagCache[SlagDetectionTagId.UserDataTag1];
                        userTag1.SetValue(settings.UserDataTagSettings.UserDataTag1);
                        _tagStore.NotifyTagChanged(userTag1);

                        var userTag2 = _tagCache[SlagDetectionTagId.UserDataTag2];
                        userTag2.SetValue(settings.UserDataTagSettings.UserDataTag2);
                        _tagStore.NotifyTagChanged(userTag2);

                        var userTag3 = _tagCache[SlagDetectionTagId.UserDataTag3];
                        userTag3.SetValue(settings.UserDataTagSettings.UserDataTag3);
                        _tagStore.NotifyTagChanged(userTag3);

                        var userTag4 = _tagCache[SlagDetectionTagId.UserDataTag4];
                        userTag4.SetValue(settings.UserDataTagSettings.UserDataTag4);
                        _tagStore.NotifyTagChanged(userTag4);

                        var userTag5 = _tagCache[SlagDetectionTagId.UserDataTag5];
                        userTag5.SetValue(settings.UserDataTagSettings.UserDataTag5);
                        _tagStore.NotifyTagChanged(userTag5);

                        var alarmSlagThresholdTag = _tagCache[SlagDetectionTagId.AlarmSlagThreshold];
                        alarmSlagThresholdTag.SetValue(settings.DetectionSettings.AlarmThresholdForSlag);
                        _tagStore.NotifyTagChanged(alarmSlagThresholdTag);

                        var alarmSteelThresholdTag = _tagCache[SlagDetectionTagId.AlarmSteelThreshold];
                        alarmSteelThresholdTag.SetValue(settings.DetectionSettings.AlarmThresholdForSteel);
                        _tagStore.NotifyTagChanged(alarmSteelThresholdTag);
                    }

                    // Checks the settings in use, since only SetDetectionSettings validated these
                    // parts for settings passed in.
                    if (settings?.DetectionSettings == null)
                    {
                        continue;
                    }

                    if (settings.TrackingSettings == null)
                    {
                        continue;
                    }

                    // The detection region is searched again when the stored index no longer fits
                    // this frame's ROI list or points at a different ROI object. The check is by
                    // reference, so an equal but new ROI object still triggers a search.
                    if (stateVariables.DetectRegionROIIndex >= 0)
                    {
                        if (stateVariables.DetectRegionROIIndex >= currentFrame.RoiMetaData.Length
                            || !ReferenceEquals(currentFrame.RoiMetaData[stateVariables.DetectRegionROIIndex].Roi, stateVariables.DetectRegion))
                        {
                            RegionOfInterest detectRegion = null;
                            // Every SDS region seen is remembered, but the loop stores its index
                            // and stops only at the first free-form one. With ROIs [SDS rectangle,
                            // other, SDS free-form] the result is index 2 and the free-form
                            // region. With two SDS rectangles the second is used and the index
                            // stays unchanged, so the search repeats on the next frame. With no
                            // SDS region the result is null.
                            for (int index = 0; index < currentFrame.RoiMetaData.Length; index++)
                            {
                                if (currentFrame.RoiMetaData[index].Roi.RoiApplicationType == RoiApplicationType.SDS)
                                {
                                    detectRegion = currentFrame.RoiMetaData[index].Roi;

                                    if (detectRegion.RoiType == Common.Roi.RoiType.FreeForm)
                                    {
                                        stateVariables.DetectRegionROIIndex = index;
                                        break;
                                    }
                                }
                            }

                            stateVariables.DetectRegion = detectRegion;
                        }
                    }

                    // A fresh result object for each frame. It is also stored in stateVariables,
                    // because the state entry and exit hooks and EndTapAndReset work on
                    // status.Result.
                    var pendingResults = new SlagResults();
                    stateVariables.Result = pendingResults;
                    pendingResults.DetectionFrame = currentFrame;
                    pendingResults.DetectionRegion = stateVariables.DetectRegion;
                    pendingResults.TemperatureCorrection = currentFrame.MetaData.FrameLUT.Correction;

                    // A frame that fails thresholding produces no state change, no tag update and
                    // no event.
                    if (!_imageProcessor.PerformThreshold(pendingResults, stateVariables, _slagSettings.DetectionSettings))
                    {
                        continue;
                    }

                    // A handler may move the machine to another state, but the new state's handler
                    // runs only on the next frame. AllStates and the tag update below run for
                    // every frame that passes thresholding.
                    switch (stateVariables.CurrentState)
                    {
                        case SlagProcessingStates.WaitingForTap:
                            WaitForTap(pendingResults, stateVariables);
                            break;
                        case SlagProcessingStates.StartDelay:
                            StartDelay(pendingResults, stateVariables);
                            break;
                        case SlagProcessingStates.TapRunning:
                            RunTap(pendingResults, stateVariables);
                            break;
                        case SlagProcessingStates.EndDelay:
                            TapEndDelay(pendingResults, stateVariables);
                            break;
                        case SlagProcessingStates.TapEnded:
                            TapEnded(pendingResults, stateVariables);
                            break;
                    }

                    AllStates(pendingResults, stateVariables);
                    UpdateTagsEachFrame(pendingResults, stateVariables);

                    // Subscribers are called on the processing thread, and the frame's buffers
                    // stay locked until the next loop pass.
                    NewResultsAvailable?.Invoke(this, pendingResults);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation cleanup: releases the last lock, empties the slot and removes every
                // tag from the store.
                currentFrame?.ReleaseLock(lockIndex);
                _activeFrame = null;
                RemoveTags();
            }
        }

        /// <summary>
        /// Pushes this frame's results into the store. TapStatus is written only when detection is
        /// off or automatic. In the other mode it is the external input that WaitForTap, RunTap and
        /// TapEnded read, so it is left to outside writers.
        /// </summary>
        private void UpdateTagsEachFrame(SlagResults results, ProcessVariables status)
        {
            TagStore tagStore = _tagStore;
            var tagIds = _tagConfiguration.SlagDetectionTagIds;

            tagStore.UpdateTag(tagIds[SlagDetectionTagId.SlagPercentage], (double)results.SlagPercentage);
            tagStore.UpdateTag(tagIds[SlagDetectionTagId.SteelPercentage], (double)results.SteelPercentage);
            tagStore.UpdateTag(tagIds[SlagDetectionTagId.TotalSlagPercentage], (double)results.TotalSlagPercentage);
            tagStore.UpdateTag(tagIds[SlagDetectionTagId.TotalSteelPercentage], (double)results.TotalSteelPercentage);
            tagStore.UpdateTag(tagIds[SlagDetectionTagId.AlarmStatus], results.AlarmStatus);
            tagStore.UpdateTag(tagIds[SlagDetectionTagId.IsTapInProgress], results.IsTapInProgress);
            tagStore.UpdateTag(tagIds[SlagDetectionTagId.SteelTemperature], new TimedDouble(results.SteelTempC, DateTime.Now));
            tagStore.UpdateTag(tagIds[SlagDetectionTagId.TapRunTime], results.TapRunTime);
            tagStore.UpdateTag(tagIds[SlagDetectionTagId.OverspillAlarmStatus], status.OverspillAlarmActive);

            SlagDetectionSettings detectionSettings = _slagSettings.DetectionSettings;
            if (detectionSettings.IsTapDetectionOff || detectionSettings.IsAutoTap)
            {
                tagStore.UpdateTag(tagIds[SlagDetectionTagId.TapStatus], results.IsTapInProgress);
            }
        }

        /// <summary>
        /// Builds every tag first and adds them to the store only after the whole set exists.
        /// Dictionary.Add throws on a key that is already present, so this must not run again until
        /// RemoveTags has cleared the cache.
        /// </summary>
        private void GenerateTags()
        {
             var tags = _tagCache;
            var tagIds = _tagConfiguration.SlagDetectionTagIds;
            TagStore tagStore = _tagStore;

            // An empty id table from the tag configuration stops the processor before any frame is
            // handled.
            if (tags == null || tagIds == null || tagIds.Count == 0)
            {
                throw new Exception("Error in SDS processor state.  Unable to run processor");
            }

            tags.Add(SlagDetectionTagId.SlagPercentage, new Tag(tagIds[SlagDetectionTagId.SlagPercentage],
                                                                     "Slag %",
                                                                     typeof(double), 0, 0, 100));
            tags.Add(SlagDetectionTagId.SteelPercentage, new Tag(tagIds[SlagDetectionTagId.SteelPercentage],
                                                                       "Steel %",
                                                                       typeof(double), 0, 0, 100));
            tags.Add(SlagDetectionTagId.AlarmStatus, new Tag(tagIds[SlagDetectionTagId.AlarmStatus],
                                                                  "SDS Alarm Status",
                                                                  typeof(bool), false, false, true,
                                                                  TagState.Good, TagAccess.Read, TagUserLevel.FieldEngg, TagStatus.DataTag, false));
            tags.Add(SlagDetectionTagId.TotalSlagPercentage, new Tag(tagIds[SlagDetectionTagId.TotalSlagPercentage],
                                                                           "Total Slag %",
                                                                           typeof(double), 0, 0, 100));
            tags.Add(SlagDetectionTagId.TotalSteelPercentage, new Tag(tagIds[SlagDetectionTagId.TotalSteelPercentage],
                                                                            "Total Steel %",
                                                                            typeof(double), 0, 0, 100));
            tags.Add(SlagDetectionTagId.IsTapInProgress, new Tag(tagIds[SlagDetectionTagId.IsTapInProgress],
                                                                      "SDS Tap in Progress",
                                                                      typeof(bool), false, false, true,
                                                                      TagState.Good, TagAccess.Read, TagUserLevel.FieldEngg, TagStatus.DataTag, false));
            // Written from TapTemperatureInput whenever new settings are taken in, and stamped
            // with the time of that swap.
            tags.Add(SlagDetectionTagId.TapTemperature, new Tag(tagIds[SlagDetectionTagId.TapTemperature],
                                                                     "SDS Tap Temperature Setting",
                                                                     typeof(TimedDouble),
                                                                     new TimedDouble(0),
                                                                     new TimedDouble(20),
                                                                     new TimedDouble(3000),
                                                                     TagState.Good,
                                                                     TagAccess.Write,
                                                                     TagUserLevel.FieldEngg,
                                                                     TagStatus.DataTag,
                                                                     true,
                                                                     true,
                                                                     true,
                                                                     TagDataContext.Unknown));
            // UpdateTagsEachFrame writes this in detection-off or automatic mode. In the other
            // mode only outside writers change it, and its value then starts and ends taps.
            tags.Add(SlagDetectionTagId.TapStatus, new Tag(tagIds[SlagDetectionTagId.TapStatus],
                                                                "SDS External Tap input",
                                                                 typeof(bool), false, false, true,
                                                                 TagState.Good, TagAccess.Write, TagUserLevel.FieldEngg, TagStatus.DataTag, false));

            tags.Add(SlagDetectionTagId.TapRunTime, new Tag(tagIds[SlagDetectionTagId.TapRunTime],
                                                                 "Tap Run Time",
                                                                 typeof(double), 0, 0, 3000, TagState.Good, TagAccess.Write));

            tags.Add(SlagDetectionTagId.TapNumber, new Tag(tagIds[SlagDetectionTagId.TapNumber],
                                                                "Tap Number",
                                                                typeof(int),0,0,100000, TagState.Good, TagAccess.Write));

            tags.Add(SlagDetectionTagId.SteelTemperature, new Tag(tagIds[SlagDetectionTagId.SteelTemperature],
                                                                       "Calculated Steel Temperature",
                                                                       typeof(TimedDouble),
                                                                       new TimedDouble(0),
                                                                        new TimedDouble(20),
                                                                        new TimedDouble(3000)));
            tags.Add(SlagDetectionTagId.UserDataTag1, new Tag(tagIds[SlagDetectionTagId.UserDataTag1],
                                                                      "User DataTag 1",
                                                                      typeof(double),
                                                                       0,
                                                                        0,
                                                                       100000, TagState.Good, TagAccess.Write));
            tags.Add(SlagDetectionTagId.UserDataTag2, new Tag(tagIds[SlagDetectionTagId.UserDataTag2],
                                                                     "User DataTag 2",
                                                                     typeof(double),
                                                                     0
                                                                     ,0,
                                                                       100000, TagState.Good, TagAccess.Write));
            tags.Add(SlagDetectionTagId.UserDataTag3, new Tag(tagIds[SlagDetectionTagId.UserDataTag3],
                                                                      "User DataTag 3",
                                                                      typeof(double),
                                                                       0,
                                                                      0,
                                                                      100000, TagState.Good, TagAccess.Write));
            tags.Add(SlagDetectionTagId.UserDataTag4, new Tag(tagIds[SlagDetectionTagId.UserDataTag4],
                                                                      "User DataTag 4",
                                                                      typeof(double), 
                                                                      0,
                                                                      0,
                                                                      100000, TagState.Good, TagAccess.Write));
            tags.Add(SlagDetectionTagId.UserDataTag5, new Tag(tagIds[SlagDetectionTagId.UserDataTag5],
                                                                      "User DataTag 5",
                                                                      typeof(double),
                                                                      0,
                                                                      0,
                                                                      100000, TagState.Good, TagAccess.Write));
            tags.Add(SlagDetectionTagId.LiveAngle, new Tag(tagIds[SlagDetectionTagId.LiveAngle],
                                                                     "Live Angle",
                                                                     typeof(double),
                                                                     0,
                                                                     -360,
                                                                     360, TagState.Good, TagAccess.Write));
            tags.Add(SlagDetectionTagId.OverspillAlarmStatus, new Tag(tagIds[SlagDetectionTagId.OverspillAlarmStatus],
                                                                           "Overspill Alarm Status",
                                                                           typeof(bool),
                                                                           false,
                                                                           false,
                                                                           true,
                                                                           TagState.Good,
                                                                           TagAccess.Read,
                                                                           TagUserLevel.FieldEngg,
                                                                           TagStatus.DataTag,
                                                                           false));

            // The two threshold tags mirror AlarmThresholdForSlag and AlarmThresholdForSteel on
            // each settings swap. UpdateAlarms reads the settings, not these tags.
            tags.Add(SlagDetectionTagId.AlarmSlagThreshold, new Tag(tagIds[SlagDetectionTagId.AlarmSlagThreshold],
                                                                         "Slag alarm threshold %",
                                                                         typeof(double),
                                                                         0,
                                                                         0,
                                                                         100));
            tags.Add(SlagDetectionTagId.AlarmSteelThreshold, new Tag(tagIds[SlagDetectionTagId.AlarmSteelThreshold],
                                                                          "Steel alarm threshold %",
                                                                          typeof(double),
                                                                          0,
                                                                          0,
                                                                          100
                                 ));
            foreach (var tag in tags.Values)
            {
                tagStore.AddTag(tag);
            }
        }

        /// <summary>
        /// Runs when the machine leaves TapEnded. For a live device with auto-increment on, it
        /// reads the tag, adds one, stores the result in both the tag and the settings'
        /// DefaultTapNumber, and saves the settings. A tag holding 41 becomes 42.
        /// </summary>
        private void UpdateTapNumber()
        {
            SlagRecordingSettings recordingSettings = _slagSettings.RecordingSettings;

            if (!recordingSettings.IsTapNumberAutoIncrement || !_isLiveDevice)
            {
                return;
            }

            var tapNumberTag = _tagCache[SlagDetectionTagId.TapNumber];
            int tapNumber = tapNumberTag.GetValue<int>();
            tapNumber++;
            recordingSettings.DefaultTapNumber = tapNumber;
            tapNumberTag.SetValue(tapNumber);
            _tagStore.NotifyTagChanged(tapNumberTag);

            // The player instance has already returned above, so this always picks SettingsName
            // here.
            string configName = _deviceName == Constants.SDS_PLAYER_NAME ? SlagSettings.PlaybackSettingsName : SlagSettings.SettingsName;
            _settings.ApplicationSettings.UpdateSetting(new SimpleConfiguration(configName, _slagSettings.AsString()));
            // Assigning the property to itself runs its setter again with the updated collection.
            _settings.ApplicationSettings = _settings.ApplicationSettings;            
        }

        /// <summary>
        /// Unregisters each tag's write delegate before removing the tag from the store, then
        /// clears the cache so GenerateTags can add the same keys again.
        /// </summary>
        private void RemoveTags()
        {
            var tags = _tagCache;
            TagStore tagStore = _tagStore;

            if (tags == null)
            {
                throw new Exception("Error in SDS processor state.  Unable to run processor");
            }
            foreach (var tag in tags.Values)
            {
                tag.UnRegisterWriteDelegate();
                tagStore.RemoveTag(tag.Id);
            }

            tags.Clear();
        }

        /// <summary>
        /// Records the new state before calling the hooks, so an exit hook sees the state being
        /// entered and an entry hook sees the state just left. Only WaitingForTap and TapEnded have
        /// hooks, and a transition to the same state still runs both.
        /// </summary>
        private void ChangeProcessingState(SlagProcessingStates state, ProcessVariables status)
        {
            status.PreviousState = status.CurrentState;
            status.CurrentState = state;
            StateExit(status.PreviousState, status);
            StateEntry(status.CurrentState, status);
        }

        private void StateExit(SlagProcessingStates state, ProcessVariables status)
        {
            switch (state)
            {
                case SlagProcessingStates.WaitingForTap:
                    WaitForTapExit(status);
                    break;
                case SlagProcessingStates.TapEnded:
                    TapEndedExit(status);
                    break;
            }
        }

        private void StateEntry(SlagProcessingStates state, ProcessVariables status)
        {
            switch (state)
            {
                case SlagProcessingStates.WaitingForTap:
                    WaitForTapEntry(status);
                    break;
                case SlagProcessingStates.TapEnded:
                    TapEndedEntry();
                    break;
            }
        }

        /// <summary>
        /// Work done for every thresholded frame, whatever the state. Totals: with 250 slag and 750
        /// steel pixels accumulated, steel is 75 % and slag 25 %. With nothing accumulated, steel
        /// is reported as 100 % and slag as 0 %.
        /// </summary>
        private void AllStates(SlagResults results, ProcessVariables status)
        {
            // Steel temperature comes from the running tap-temperature average. It is converted
            // from deci-Kelvin to Celsius, then corrected with the frame's LUT correction and the
            // configured steel emissivity.
            double calcSteelTemp = _slagSettings.CalculateTemperatureFromApparent(
                                                 results.TemperatureCorrection,
                                                 TemperatureConverter.ConvertDeciKelvinToCelsius(status.TapTempAveragedK),
                                                 _slagSettings.DetectionSettings.CalculatedSteelEmissivity);
            results.SteelTempC = calcSteelTemp;
            long totalPx = status.AccumulatedSlagPx + status.AccumulatedSteelPx;
            results.TotalSteelPercentage = 100;
            if (totalPx > 0)
            {
                results.TotalSteelPercentage = (float)100 * (float)status.AccumulatedSteelPx / (float)totalPx;
            }
            results.TotalSlagPercentage = 100 - results.TotalSteelPercentage;
            results.TapRunTime = status.TapRunTime;
            // Overspill handling runs in every state, so the overspill alarm and its ROI keep
            // updating between taps.
            SlagImageProcessor.UpdateOverspillRoiPosition(results, status, _slagSettings.OverspillDetectionSettings, _tagConfiguration.SlagDetectionTagIds, _tagStore);
            _imageProcessor.UpdateOverspillAlarm(results, status, _slagSettings.OverspillDetectionSettings);
        }

        /// <summary>
        /// Runs on each frame while waiting. The frame count and timer are reset on every such
        /// frame, so once a tap or start delay begins, the timer counts from the frame that began
        /// it.
        /// </summary>
        private void WaitForTap(SlagResults results, ProcessVariables status)
        {
            status.TapFrameCount = 0;
            status.Timer.Restart();
            results.IsTapInProgress = false;

            bool startTap = false;

            SlagDetectionSettings slagDetectionSettings = _slagSettings.DetectionSettings;

            // With detection off, the machine never leaves this state.
            if (slagDetectionSettings.IsTapDetectionOff)
            {
                return;
            }

            if (slagDetectionSettings.IsAutoTap)
            {
                // Automatic mode starts on enough valid pixels, and a count equal to
                // AutoTapPixelCount is enough. A positive start delay goes through StartDelay
                // first.
                if (results.TotalValidPixels >= slagDetectionSettings.AutoTapPixelCount)
                {
                    if (slagDetectionSettings.AutoTapStartDelay > 0)
                    {
                        ChangeProcessingState(SlagProcessingStates.StartDelay, status);
                        return;
                    }
                    startTap = true;
                }
            }
            else if ((bool)_tagCache[SlagDetectionTagId.TapStatus].GetUnconvertedValue())
            {
                // External mode: a true TapStatus tag starts the tap at once, with no start delay.
                startTap = true;
            }

            if (startTap)
            {
                // Leaving WaitingForTap runs WaitForTapExit, which clears the accumulators before
                // the first running frame.
                ChangeProcessingState(SlagProcessingStates.TapRunning, status);
            }
        }

        /// <summary>
        /// Widens the ROI to nearly the full frame when arriving from another state, if auto
        /// tracking is on and overspill is off. With a 640-pixel frame, the left edge is 1 and the
        /// width is 637.
        /// </summary>
        private void WaitForTapEntry(ProcessVariables status)
        {
            if (status.PreviousState != SlagProcessingStates.WaitingForTap)
            {
                SlagTrackingSettings slagTrackingSettings = _slagSettings.TrackingSettings;
                var overspillSettings = _slagSettings.OverspillDetectionSettings;
                if (slagTrackingSettings.IsAutoTrack && !overspillSettings.IsOverspillEnabled)
                {
                    SlagResults results = status.Result;
                    results.RoiChanged = true;
                    results.RoiLeft = 1;
                    results.RoiWidth = results.DetectionFrame.MetaData.FrameWidth - 3;
                }
            }
        }

        /// <summary>
        /// Prepares a new tap: zeroes the accumulators and run time, and seeds the temperature
        /// average with the midpoint of the two apparent range starts. Starts of 15000 and 13000
        /// deci-Kelvin give 14000.
        /// </summary>
        private void WaitForTapExit(ProcessVariables status)
        {
            status.AccumulatedSlagPx = 0;
            status.AccumulatedSteelPx = 0;
            status.TapRunTime = 0;

            SlagDetectionSettings slagDetectionSettings = _slagSettings.DetectionSettings;
            // Both starts are cast to ushort, so they must fit in 0 to 65535 deci-Kelvin.
            ushort steelRangeStart = (ushort)slagDetectionSettings.ApparentSteelTempRangeStartInDeciK;
            ushort slagRangeStart = (ushort)slagDetectionSettings.ApparentSlagTempRangeStartInDeciK;
            float averageRange = steelRangeStart + (slagRangeStart - steelRangeStart) * 0.5f;
            status.TapTempAveragedK = averageRange;
        }

        /// <summary>
        /// Holds an automatic start until AutoTapStartDelay seconds have passed, measured from the
        /// frame that entered this state. A delay of 2 starts the tap once more than 2000 ms have
        /// passed.
        /// </summary>
        private void StartDelay(SlagResults results, ProcessVariables status)
        {
            results.IsTapInProgress = false;

            SlagDetectionSettings slagDetectionSettings = _slagSettings.DetectionSettings;
            // Switching away from automatic mode during the delay abandons it.
            if (!slagDetectionSettings.IsAutoTap)
            {
                ChangeProcessingState(SlagProcessingStates.WaitingForTap, status);
                return;
            }

            if (status.Timer.ElapsedMilliseconds > 1000 * slagDetectionSettings.AutoTapStartDelay)
            {
                ChangeProcessingState(SlagProcessingStates.TapRunning, status);
                // The restart makes the tap's run time and end timeout count from the start of
                // running, not from the start of the delay.
                status.Timer.Restart();
            }
            else if (results.TotalValidPixels < slagDetectionSettings.AutoTapPixelCount)
            {
                // A single frame below the count sends the machine back to waiting, and the delay
                // starts over from there.
                ChangeProcessingState(SlagProcessingStates.WaitingForTap, status);
            }
        }

        /// <summary>
        /// On each running frame, accumulates pixels, evaluates alarms, updates the tap temperature
        /// and tracks the stream. It then checks the end conditions in order: maximum tap time,
        /// device disabled, then the configured condition.
        /// </summary>
        private void RunTap(SlagResults results, ProcessVariables status)
        {
            UpdateTapValues(results, status);
            UpdateAlarms(results, status);
            _imageProcessor.CalcTapTemperature(results, status);
            _imageProcessor.TrackStream(results, status, _slagSettings.TrackingSettings, _slagSettings.OverspillDetectionSettings.IsOverspillEnabled);

            SlagDetectionSettings slagDetectionSettings = _slagSettings.DetectionSettings;
            long currentTicks = status.Timer.ElapsedMilliseconds;
            // Both timestamps follow every running frame, so the end delay and TapEnded's
            // three-second hold count from the last frame spent running.
            status.TimestampEndDelay = currentTicks;
            status.TimestampTapEnd = currentTicks;

            // EndTapTime caps the tap length in seconds and ends the tap without an end delay.
            if (currentTicks > 1000 * slagDetectionSettings.EndTapTime)
            {
                ChangeProcessingState(SlagProcessingStates.TapEnded, status);
                return;
            }

            if (_isLiveDevice && !status.Device.DeviceConfiguration.IsEnabled)
            {
                ChangeProcessingState(SlagProcessingStates.TapEnded, status);
                return;
            }

            // AutoTap and Alarm endings pass through EndDelay when EndTapDelayTime is positive.
            // Trigger and External endings take effect at once.
            switch (slagDetectionSettings.TapEndCondition)
            {
                case TapEndConditions.AutoTap:
                    if (results.TotalValidPixels < slagDetectionSettings.AutoTapPixelCount)
                    {
                        ChangeProcessingState(slagDetectionSettings.EndTapDelayTime > 0 ? SlagProcessingStates.EndDelay : SlagProcessingStates.TapEnded, status);
                    }
                    break;
                case TapEndConditions.Alarm:
                    if (results.AlarmStatus)
                    {
                        ChangeProcessingState(slagDetectionSettings.EndTapDelayTime > 0 ? SlagProcessingStates.EndDelay : SlagProcessingStates.TapEnded, status);
                    }
                    break;
                case TapEndConditions.Trigger:
                    Tag trigger = _tagStore.GetTag(status.StopTriggerTagId);
                    // A trigger tag missing from the store ends the tap, just as a true trigger
                    // does.
                    if (trigger == null || trigger.GetValue<bool>())
                    {
                        ChangeProcessingState(SlagProcessingStates.TapEnded, status);
                    }
                    break;
                case TapEndConditions.External:
                    if (!_tagCache[SlagDetectionTagId.TapStatus].GetValue<bool>())
                    {
                        ChangeProcessingState(SlagProcessingStates.TapEnded, status);
                    }
                    break;
            }
        }

        /// <summary>
        /// Run time is in whole seconds, truncated: 12.9 seconds on the timer gives 12.
        /// </summary>
        private static void UpdateTapValues(SlagResults results, ProcessVariables status)
        {
            status.AccumulatedSlagPx += results.SlagPxCount;
            status.AccumulatedSteelPx += results.SteelPxCount;
            status.TapFrameCount++;

            results.IsTapInProgress = true;

            status.TapRunTime = (int)status.Timer.Elapsed.TotalSeconds;
        }

        /// <summary>
        /// No alarm until AlarmDelayTime seconds into the tap. After that the alarm compares either
        /// the slag or the steel percentage against its threshold, strictly above, so a slag
        /// percentage equal to a threshold of 10 does not raise the alarm.
        /// </summary>
        private void UpdateAlarms(SlagResults results, ProcessVariables status)
        {
            SlagDetectionSettings detectionSettings = _slagSettings.DetectionSettings;

            if (status.Timer.ElapsedMilliseconds < 1000 * detectionSettings.AlarmDelayTime)
            {
                results.AlarmStatus = false;
                return;
            }

            bool alarm;

            if (detectionSettings.IsSlagAlarm)
            {
                alarm = (results.SlagPercentage > detectionSettings.AlarmThresholdForSlag);
            }
            else
            {
                alarm = (results.SteelPercentage > detectionSettings.AlarmThresholdForSteel);
            }

            results.AlarmStatus = alarm;
        }

        /// <summary>
        /// Keeps accumulating as RunTap does, but without tap temperature or tracking updates,
        /// while waiting to see whether the end condition lasts.
        /// </summary>
        private void TapEndDelay(SlagResults results, ProcessVariables status)
        {
            UpdateTapValues(results, status);
            UpdateAlarms(results, status);

            SlagDetectionSettings slagDetectionSettings = _slagSettings.DetectionSettings;
            long currentTicks = status.Timer.ElapsedMilliseconds;
            status.TimestampTapEnd = currentTicks;
            // The deadline is the last running timestamp plus the delay. A last running frame at
            // 30000 ms with a delay of 5 gives 35000 ms.
            double endDelayMs = status.TimestampEndDelay + 1000 * slagDetectionSettings.EndTapDelayTime;

            if (currentTicks > endDelayMs)
            {
                ChangeProcessingState(SlagProcessingStates.TapEnded, status);
                return;
            }

            if (_isLiveDevice && !status.Device.DeviceConfiguration.IsEnabled)
            {
                ChangeProcessingState(SlagProcessingStates.TapEnded, status);
                return;
            }

            // If the cause clears, the tap resumes: a pixel count strictly above
            // AutoTapPixelCount, or the alarm going off. RunTap sends Trigger and External endings
            // straight to TapEnded, and with those conditions only the deadline or a disabled
            // device ends this delay.
            switch (slagDetectionSettings.TapEndCondition)
            {
                case TapEndConditions.AutoTap:
                    if (results.TotalValidPixels > slagDetectionSettings.AutoTapPixelCount)
                    {
                        ChangeProcessingState(SlagProcessingStates.TapRunning, status);
                    }
                    break;
                case TapEndConditions.Alarm:
                    if (!results.AlarmStatus)
                    {
                        ChangeProcessingState(SlagProcessingStates.TapRunning, status);
                    }
                    break;
            }
        }

        /// <summary>
        /// Holds for EndTapInterval seconds after the last running or delay frame. In external mode
        /// it then also waits for the TapStatus input to go false, so an input that is still high
        /// does not start a new tap straight away.
        /// </summary>
        private void TapEnded(SlagResults results, ProcessVariables status)
        {
            results.IsTapInProgress = false;

            long currentTime = status.TimestampTapEnd + 1000 * EndTapInterval;
            if (status.Timer.ElapsedMilliseconds > currentTime)
            {
                if (!_slagSettings.DetectionSettings.IsAutoTap && _tagCache[SlagDetectionTagId.TapStatus].GetValue<bool>())
                {
                    return;
                }
                ChangeProcessingState(SlagProcessingStates.WaitingForTap, status);
            }
        }

        /// <summary>
        /// Writes the tap summary to CSV for a live device when that option is on. Logging errors
        /// are recorded and not passed on, so they cannot stop the state change.
        /// </summary>
        private void TapEndedEntry()
        {
            try
            {
                if (_logProcess.IsSaveSummaryToCsv && _isLiveDevice)
                {
                    _logProcess.ValidateFilePath();
                    _logProcess.AddDataTag();
                    _logProcess.Log(_logProcess.TagLogQueue);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while updating the logging in SDS reporting", ex, nameof(TapEndedEntry));
            }
        }

        /// <summary>
        /// Resets for the next tap: restarts the timer, parks both timestamps at long.MaxValue,
        /// clears the frame count and tracking averages, and advances the tap number. When auto
        /// tracking is on it also widens the ROI, whether or not overspill is enabled.
        /// </summary>
        private void TapEndedExit(ProcessVariables status)
        {
            status.Timer.Restart();
            status.TimestampEndDelay = long.MaxValue;
            status.TimestampTapEnd = long.MaxValue;
            status.TapFrameCount = 0;
            status.TrackMidAvg = 0;
            status.TrackWidthAvg = 0;

            SlagTrackingSettings slagTrackingSettings = _slagSettings.TrackingSettings;
            if (slagTrackingSettings.IsAutoTrack)
            {
                SlagResults results = status.Result;
                results.RoiChanged = true;
                results.RoiLeft = 1;
                results.RoiWidth = results.DetectionFrame.MetaData.FrameWidth - 3;
            }
            UpdateTapNumber();
        }

        /// <summary>
        /// Built from the settings the constructor creates. The log folder, interval and tags are
        /// adjusted later, when the thread swaps in new settings.
        /// </summary>
        private void InitializeLogging(string deviceName)
        {
            _logProcess = new(_slagSettings, deviceName);
        }

        /// <summary>
        /// Forces TapEnded outside the frame path and publishes the last result object with the tap
        /// flag cleared. Subscribers and tags then learn that the tap stopped even when no new
        /// frame arrives.
        /// </summary>
        private void EndTapAndReset(ProcessVariables stateVariables)
        {
            ChangeProcessingState(SlagProcessingStates.TapEnded, stateVariables);
            SlagResults results = stateVariables.Result;
            results.IsTapInProgress = false;
            NewResultsAvailable?.Invoke(this, results);
            UpdateTagsEachFrame(results, stateVariables);
        }

        /// <summary>
        /// Repeated calls return at once. After cancellation, the thread gets up to 5 seconds to
        /// exit before the settings are saved and the handles disposed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
           

            // Cancel and wait for thread to exit
            _slagProcessThreadCancelSource?.Cancel();
            if (_slagProcessThread != null && _slagProcessThread.IsAlive)
            {
                _slagProcessThread.Join(TimeSpan.FromSeconds(5));
            }

            try
            {
                // The player instance and live devices are stored under different configuration
                // names.
                string configName = _deviceName == Constants.SDS_PLAYER_NAME ? SlagSettings.PlaybackSettingsName : SlagSettings.SettingsName;
                // Settings from SetDetectionSettings that were never applied take precedence, so
                // the last settings a caller sent are the ones saved.
                SlagSettings settingsToSave = _pendingSettings ?? _slagSettings;
                _settings.ApplicationSettings.UpdateSetting(new SimpleConfiguration(configName, settingsToSave.AsString()));
                _settings.ApplicationSettings = _settings.ApplicationSettings;
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error saving SDS settings during dispose", ex, nameof(Dispose));
            }

            _slagThreadTrigger?.Dispose();
            _slagProcessThreadCancelSource?.Dispose();

            (_logProcess as IDisposable)?.Dispose();

            // Drops subscribers and references once the thread has been asked to stop. Later calls
            // to SetDetectionSettings or PushFrame throw ObjectDisposedException.
            NewResultsAvailable = null;
            _tagStore = null;
            _tagConfiguration = null;
            _activeFrame = null;
            _pendingSettings = null;
            _logProcess = null;
        }
    }
}

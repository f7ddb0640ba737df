namespace DalneTec.Processors.Recording;

using System;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Constant;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.Tags;

/// <summary>
/// Records when the trigger tag turns true. It can wait a set delay first, stop after a fixed time,
/// and stop after a post-recording grace period once the tag turns false. Frames from before the
/// trigger are kept in a rolling buffer.
/// </summary>
public class TriggerVideoRecordingProcess : VideoRecordingProcessBase, IObserver<Tag>
{
    private TagStore _tagStore;
    private System.Timers.Timer _postRecordingTimer;
    private System.Timers.Timer _recordingDelayTimer;
    private System.Timers.Timer _stopTriggerRecordingTimer;
    private bool _isDelayedRecording;

    private TriggerSettings _trigger;

    protected TagId _triggerTag;

    private IDisposable _unsubscriber;

    private ImageFrame[] _preTriggerFrameBuffer;
    private ImageFrame[] _tempBufferForPreTrigger;
    private int _preTriggerFrameCount;

    public TriggerVideoRecordingProcess(VideoRecordingSettings videoRecordingSettings)
        : base(videoRecordingSettings)
    {
        // The subscription is made before UpdateSettings, so tag updates can reach OnNext before
        // _triggerTag has been set.
        _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
        _unsubscriber = _tagStore.Subscribe(this);

        // sets _trigger and _triggerTag
        UpdateSettings();
    }

    public TriggerSettings Trigger => _trigger;

    public override void OnVideoUpdate(string serverName, ImageFrame imageFrame)
    {
        base.OnVideoUpdate(serverName, imageFrame);

        // Frames are buffered only while idle; once recording starts, new frames go through the
        // base class and the buffer stays frozen as the pre-trigger snapshot.
        if (!IsRecording && _preTriggerFrameCount > 0)
        {
            // A filled last slot means the buffer is full, so the oldest frame is dropped by
            // shifting everything left one place. Example: with 3 slots [A,B,C], a new frame D
            // gives [B,C,D].
            if (_preTriggerFrameBuffer[_preTriggerFrameCount - 1] != null)
            {
                // pre-fill the copy buffer with the frames that we're keeping
                Array.ConstrainedCopy(_preTriggerFrameBuffer, 1, _tempBufferForPreTrigger, 0, _preTriggerFrameCount - 1);

                // put the newly filled buffer into _frames
                _preTriggerFrameBuffer = _tempBufferForPreTrigger;

                // add the newest frame to the end of _preTriggerFrameBuffer
                _preTriggerFrameBuffer[_preTriggerFrameCount - 1] = imageFrame;
            }
            else
            {
                // look for an empty index
                for (int i = 0; i < _preTriggerFrameCount; i++)
                {
                    // Slots fill from index 0 upward until the buffer is full, so the first null
                    // marks the next free position.
                    if (_preTriggerFrameBuffer[i] == null)
                    {
                        _preTriggerFrameBuffer[i] = imageFrame;
                        break;
                    }
                }
            }
        }
    }

    public override void UpdateSettings()
    {
        if (!string.IsNullOrWhiteSpace(_recordingSettings.TriggerName))
        {
            _trigger = _settings.TriggerConfiguration.Triggers.FirstOrDefault(x => x.Name == _recordingSettings.TriggerName);

            // tag used for check upon subsequent updated data values for an IWL Start Recording Trigger value of true
            _triggerTag = new TagId(Constants.TagPrefixTriggers, _recordingSettings.TriggerName);
        }
        else
        {
            _trigger = null;

            // tag used for check upon subsequent updated data values for an IWL Start Recording Trigger value of true
            _triggerTag = null;
        }

        // The size is the pre-trigger seconds times the frame rate, truncated. Example: 2.5 s at 9
        // fps gives 22 frames. A zero pre-trigger time gives an empty buffer, and buffering is
        // then skipped.
        _preTriggerFrameCount = (int)(_recordingSettings.TriggerPreRecordingTime.TotalSeconds * _recordingSettings.FrameRate);
        // Both buffers are reallocated on every settings change, so any frames already buffered
        // are discarded.
        _preTriggerFrameBuffer = new ImageFrame[_preTriggerFrameCount];
        _tempBufferForPreTrigger = new ImageFrame[_preTriggerFrameCount];

        // The base settings must be applied before the initial trigger check, so that a recording
        // started here uses the new settings.
        base.UpdateSettings();

        // wait a moment to allow for image data to be available immediately upon changing settings and opening a different video recording process
        Thread.Sleep(500);

        // check for the trigger once when settings are being updated/changed
        if (CheckIfTriggerIsActive())
        {
            // Without this check, a trigger that is already true when settings change would not
            // start a recording until the tag changes again.
            StartTriggerRecording();
        }
    }

    // called once the recording file has been created before writing/recording the file
    protected override void RecordingFileCreated()
    {
        // The pre-trigger frames are queued as soon as the file exists, so they come before any
        // live frames.
        AddCacheFrames();
    }

    protected override string GetRecordingPath()
    {
        if (_recordingSettings.IsFileSettingsEnabled)
        {
            return _recordingSettings.FileSaveLocation;
        }

        return base.GetRecordingPath();
    }

    protected string GetTriggerName()
    {
        string triggerName = string.Empty;

        if (_recordingSettings.IsFileSettingsEnabled && _recordingSettings.IsAppendTriggerNameToFileName)
        {
            triggerName = _recordingSettings.TriggerName;
        }

        return triggerName;
    }

    protected override string GetRecordingPathAndFilename(string basePath, string fileExtension)
    {
        // The device name is cleared here and stays cleared for later calls, including other
        // formats, until something else sets it.
        if (_recordingSettings.RecordingFormat == RecordingFormat.Avi)
        {
            // We don't want the deviceName appended to the file because is has a completely different file extension
            DeviceName = string.Empty;
        }

        return Helper.GenerateRecordingFilePath(basePath,
                                                fileExtension,
                                                DeviceName,
                                                GetTriggerName(),
                                                GetTagValue(),
                                                "");
    }

    private string GetTagValue()
    {
        string tagValue = string.Empty;

        if (   _recordingSettings.IsFileSettingsEnabled
            && _recordingSettings.IsAppendTagValueToFileName
            && !string.IsNullOrEmpty(_recordingSettings.SelectedTagName))
        {
            tagValue = ProcessHelper.GetTagValueAsString(TagId.TagIdFromString(_recordingSettings.SelectedTagName));
        }

        return tagValue;
    }

    private void StartTriggerRecording()
    {
        // This lock keeps OnNext and the settings update from starting a recording twice, but the
        // timer callbacks do not take it.
        lock (this)
        {
            // no matter what, it's time to stop that darned timer no matter what
            StopPostRecordingTimer();

            if (!IsRecording)
            {
                if (_recordingSettings.TriggerRecordingDelay.TotalMilliseconds > 0)
                {
                    // wait to start recording
                    StartRecordingDelayTimer();
                }
                else
                {
                    // start recording... and check to see if recording should be stopped after a period of time
                    if (_recordingSettings.IsStopRecordingAfterTimePeriod)
                    {
                        if (_recordingSettings.TriggerRecordingStopTime.TotalMilliseconds > 0)
                        {
                            // Any running stop timer is replaced, so the fixed recording time
                            // counts from this start.
                            StopTriggerRecordingTimer();
                            StartTriggerRecordingTimer();
                        }
                    }

                    StartRecording();
                }
            }
        }
    }

    private void StartTriggerRecordingTimer()
    {
        // This value is in milliseconds, which is the unit System.Timers.Timer.Interval expects.
        double intervalISeconds = _recordingSettings.TriggerRecordingStopTime.TotalMilliseconds;
        if (intervalISeconds > 0)
        {
            this._stopTriggerRecordingTimer = new();
            this._stopTriggerRecordingTimer.Interval = intervalISeconds;
            this._stopTriggerRecordingTimer.Elapsed += TriggerRecordingTimer_Elapsed;
            // Each timer fires only once. A new one is created for every start, and the Stop
            // methods dispose of it.
            this._stopTriggerRecordingTimer.AutoReset = false;
            this._stopTriggerRecordingTimer.Enabled = true;
            this._stopTriggerRecordingTimer.Start();
        }
    }

    private bool CheckIfTriggerIsActive()
    {
        bool triggered = false;

        if (_triggerTag != null)
        {
            // query the tag store for the IWL Start Recording Trigger status value
            triggered = _tagStore.ReadTagValue<bool>(_triggerTag);
        }

        return triggered;
    }

    private void StartPostRecordingTimer()
    {
        StopPostRecordingTimer();

        double intervalISeconds = _recordingSettings.TriggerPostRecordingTime.TotalMilliseconds;
        if (intervalISeconds > 0)
        {
            this._postRecordingTimer = new();
            this._postRecordingTimer.Interval = intervalISeconds;
            this._postRecordingTimer.Elapsed += PostRecordingTimer_Elapsed;
            this._postRecordingTimer.AutoReset = false;
            this._postRecordingTimer.Enabled = true;
            this._postRecordingTimer.Start();
        }
    }

    private void StopPostRecordingTimer()
    {
        if (_postRecordingTimer != null)
        {
            _postRecordingTimer.Stop();
            _postRecordingTimer.Elapsed -= PostRecordingTimer_Elapsed;
            _postRecordingTimer.Dispose();
            _postRecordingTimer = null;
        }
    }

    private void StopTriggerRecordingTimer()
    {
        if (_stopTriggerRecordingTimer != null)
        {
            _stopTriggerRecordingTimer.Stop();
            _stopTriggerRecordingTimer.Elapsed -= TriggerRecordingTimer_Elapsed;
            _stopTriggerRecordingTimer.Dispose();
            _stopTriggerRecordingTimer = null;
        }
    }

    private void StartRecordingDelayTimer()
    {
        StopRecordingDelayTimer();

        // While this flag is set, OnNext ignores all tag updates, so a trigger that clears during
        // the delay is not seen until the delay ends.
        _isDelayedRecording = true;

        double intervalISeconds = _recordingSettings.TriggerRecordingDelay.TotalMilliseconds;
        if (intervalISeconds > 0)
        {
            this._recordingDelayTimer = new();
            this._recordingDelayTimer.Interval = intervalISeconds;
            this._recordingDelayTimer.Elapsed += RecordingDelayTimer_Elapsed;
            this._recordingDelayTimer.AutoReset = false;
            this._recordingDelayTimer.Enabled = true;
            this._recordingDelayTimer.Start();
        }
    }

    private void StopRecordingDelayTimer()
    {
        if (_recordingDelayTimer != null)
        {
            _recordingDelayTimer.Stop();
            _recordingDelayTimer.Elapsed -= RecordingDelayTimer_Elapsed;
            _recordingDelayTimer.Dispose();
            _recordingDelayTimer = null;
        }
    }

    private void PostRecordingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        try
        {
            StopRecording();
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(),
                "Error in PostRecordingTimer",
                ex,
                "PostRecordingTimer_Elapsed");
        }
    }

    private void RecordingDelayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        try
        {
            // start recording... and check to see if recording should be stopped after a period of time
            if (_recordingSettings.IsStopRecordingAfterTimePeriod)
            {
                if (_recordingSettings.TriggerRecordingStopTime.TotalMilliseconds > 0)
                {
                    StopTriggerRecordingTimer();
                    StartTriggerRecordingTimer();
                }
            }

            StartRecording();
            // The flag is cleared once StartRecording returns, or in the catch below if it throws.
            _isDelayedRecording = false;

            // if the trigger IS NOT active, start the post-recording timer (make sure we're not waiting for a periodic stop)
            if (!CheckIfTriggerIsActive() && !_recordingSettings.IsStopRecordingAfterTimePeriod)
            {
                StartPostRecordingTimer();
            }
        }
        catch (Exception ex)
        {
            _isDelayedRecording = false;
            ErrorLogService.Error(GetType(),
                "Error in RecordingDelayTimer",
                ex,
                "RecordingDelayTimer_Elapsed");
        }
    }

    private void TriggerRecordingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        try
        {
            // When the fixed time runs out, the grace period still applies if one is configured.
            // Otherwise recording stops right away.
            if (_recordingSettings.TriggerPostRecordingTime.TotalSeconds > 0)
            {
                StartPostRecordingTimer();
            }
            else
            {
                StopRecording();
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(),
                "Error in TriggerRecordingTimer",
                ex,
                "TriggerRecordingTimer_Elapsed");
        }
    }

    private void AddCacheFrames()
    {
        // Only filled slots are used, since a partly filled buffer has null slots.
        ImageFrame[] cachedFrames = _preTriggerFrameBuffer.Where(f => f != null).ToArray();
        if (cachedFrames.Length > 0)
        {
            // buffer the min/max temperature values for the recording file header 
            _fileRecordingData.SetFrameData(cachedFrames[0].MetaData.MinTempC, cachedFrames[0].MetaData.MaxTempC);
            _recordingFrames.PushRange(cachedFrames);
        }
    }


    #region IObserver<Tag>

    public void OnNext(Tag tag)
    {
        // Updates are dropped during the start delay. RecordingDelayTimer_Elapsed checks the
        // trigger again when the delay ends.
        if (_isDelayedRecording)
        {
            // don't do anything else if we're in a delayed recording!
            return;
        }

        // this function is only getting called when the specific one of course... but check just in case
        if (tag.Id == _triggerTag)
        {
            if (tag.GetValue<bool>())
            {
                StartTriggerRecording();
            }
            else
            {
                if (IsRecording)
                {
                    if (_recordingSettings.IsStopRecordingAfterTimePeriod)
                    {
                        // With a fixed stop time, the trigger turning false does not end the
                        // recording. The stop timer decides when it ends.
                        if (_recordingSettings.TriggerRecordingStopTime.TotalMilliseconds > 0)
                        {
                            // no stopping here!
                            return;
                        }
                    }

                    if (_recordingSettings.TriggerPostRecordingTime.TotalSeconds > 0)
                    {
                        // make sure we don't reset the post recording time when we get continuously triggered to false
                        if (_postRecordingTimer == null)
                        {
                            StartPostRecordingTimer();
                        }
                    }
                    else
                    {
                        StopRecording();
                    }
                }
            }
        }
    }

    public void OnError(Exception error)
    {
    }

    public void OnCompleted()
    {
    }

    #endregion

    public override void Dispose()
    {
        // The timers are stopped before unsubscribing, so that no callback starts or stops a
        // recording during teardown.
        StopPostRecordingTimer();
        StopRecordingDelayTimer();
        StopTriggerRecordingTimer();

        if (_unsubscriber != null)
        {
            _unsubscriber.Dispose();
            _unsubscriber = null;
        }

        base.Dispose();
    }
}

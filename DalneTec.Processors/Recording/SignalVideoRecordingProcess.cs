/*
 * Records according to the "IsRecording" tag of the configured device, which it receives by
 * subscribing itself to the TagStore as an observer. In plain mode, a true value starts recording
 * once the path is valid, and a false value stops it. In timed mode, a true value starts recording
 * only when nothing is being recorded, and a one-shot timer then stops it after
 * SignalRecordingStopTime and writes false back to the tag. Dispose removes the timer and ends the
 * subscription before base disposal.
 */
using System.Timers;

using CommonServiceLocator;

using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Tags;

namespace DalneTec.Processors.Recording;

public class SignalVideoRecordingProcess : VideoRecordingProcessBase, IObserver<Tag>
{
    private readonly TagStore _tagStore;
    private IDisposable _unsubscriber;
    private System.Timers.Timer _stopSignalRecordingTimer;
    private readonly string errorMessage = string.Empty;

    public SignalVideoRecordingProcess(VideoRecordingSettings videoRecordingSettings) : base(videoRecordingSettings)
    {
        _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
        _unsubscriber = _tagStore.Subscribe(this);
    }

    public void OnNext(Tag tag)
    {
        // Tags with any other name, or from any other device, are ignored.
        if (tag.Id.TagName == "IsRecording")
        {
            if (tag.Id.DeviceName == _recordingSettings.DeviceName)
            {
                bool record = tag.GetValue<bool>();

                if (!_recordingSettings.IsSignalStopRecordingAfterTimePeriod)
                {
                    if (record)
                    {
                        if (ValidateRecordingPath(out string errText))
                        {
                            StartRecording();
                        }
                        else
                        {
                            ShowFileError(errText);
                        }
                    }
                    else
                    {
                        StopRecording();
                    }

                    // For every format except Erfx, the tag is written back to false after each
                    // signal, so the device must set it to true again to request the next start.
                    if (_recordingSettings.RecordingFormat != RecordingFormat.Erfx)
                    {
                        _tagStore.UpdateTag(new TagId(_recordingSettings.DeviceName, "IsRecording"), false);
                    }
                }
                else
                {
                    // A true value that arrives during a recording is ignored, so the stop timer
                    // is not extended. False values are ignored in this mode, and only the timer
                    // ends recording.
                    if (record && !IsRecording)
                    {
                        StartSignalRecording();
                    }
                }
            }
        }
    }

    private void StartSignalRecording()
    {
        // Any earlier stop timer is removed first, so at most one stop timer exists at a time.
        StopSignalRecording();

        double period = _recordingSettings.SignalRecordingStopTime.TotalMilliseconds;

        // A zero or negative period creates no timer and does not start recording either.
        if (period > 0)
        {
            _stopSignalRecordingTimer = new System.Timers.Timer()
            {
                Interval = period,
            };
            _stopSignalRecordingTimer.Elapsed += StopSignalRecordingTimer_Elapsed;
            _stopSignalRecordingTimer.AutoReset = false;
            _stopSignalRecordingTimer.Enabled = true;
            _stopSignalRecordingTimer.Start();

            if (ValidateRecordingPath(out string errText))
            {
                StartRecording();
            }
            else
            {
                ShowFileError(errText);
            }
        }
    }

    private void StopSignalRecording()
    {
        if (_stopSignalRecordingTimer != null)
        {
            _stopSignalRecordingTimer.Stop();
            _stopSignalRecordingTimer.Elapsed -= StopSignalRecordingTimer_Elapsed;
            _stopSignalRecordingTimer.Dispose();
            _stopSignalRecordingTimer = null;
        }
    }

    private void StopSignalRecordingTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        try
        {
            StopRecording();

            // Reset silent
            _tagStore.UpdateTag(new TagId(_recordingSettings.DeviceName, "IsRecording"), false);
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error in StopSignalRecordingTimer", ex);
        }
    }

    public override void UpdateSettings()
    {
        base.UpdateSettings();

        // While timed mode is on and a recording is running, the timer is rebuilt with the new
        // period and the countdown starts again from the full period. For example, if a 60 s
        // period is changed 40 s into a recording, recording stops 60 s after the change.
        if (_recordingSettings.IsSignalStopRecordingAfterTimePeriod && IsRecording)
        {
            StartSignalRecording();
        }
        else
        {
            StopSignalRecording();
        }
    }

    /// <summary>
    /// Completion and error notifications from the tag stream are ignored.
    /// </summary>
    public void OnCompleted() { }
    public void OnError(Exception error) { }

    public override void Dispose()
    {
        StopSignalRecording();

        if (_unsubscriber != null)
        {
            _unsubscriber.Dispose();
            _unsubscriber = null!;
        }

        base.Dispose();
    }
}

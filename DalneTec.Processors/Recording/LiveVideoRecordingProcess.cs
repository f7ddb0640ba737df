/*
 * Recording that the user starts by hand, built on trigger recording, with an optional auto-stop
 * timer and a stopwatch for the current file. StartLiveRecording checks the target path before
 * starting. StopLiveRecording stops recording, the timer and the stopwatch, then reports live
 * recording as off to VideoRecordingService. The timer is rebuilt on every UpdateSettings. It is
 * started, and the stopwatch restarted, whenever the base signals a new recording file, and when
 * it fires it runs the same stop.
 */
using System.Diagnostics;
using System.Timers;

using CommonServiceLocator;

using DalneTec.Common.Settings;

namespace DalneTec.Processors.Recording;

public class LiveVideoRecordingProcess : TriggerVideoRecordingProcess
{
    private System.Timers.Timer _recordingTimer;
    private readonly Stopwatch _recordingStopWatch;

    public LiveVideoRecordingProcess(VideoRecordingSettings settings) : base(settings)
    {
        _recordingStopWatch = new Stopwatch();
        _videoRecordingService = ServiceLocator.Current.GetInstance<VideoRecordingService>();
    }

    public ulong CurrentFrame { get { return _fileRecordingData.Count; } }
    public string LastRecordFilePath { get { return _openFilePath; } }
    public TimeSpan RecordTime { get { return _recordingStopWatch.Elapsed; } }

    public void StartLiveRecording()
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

    public void StopLiveRecording()
    {
        StopRecording();

        _recordingTimer?.Stop();
        _recordingStopWatch.Stop();
        _videoRecordingService.LiveRecording(false);
    }

    public void UpdateSettings(VideoRecordingSettings settings, PaletteSettings paletteSettings)
    {
        _recordingSettings = settings;
        _paletteSettings = paletteSettings;
        UpdateSettings();
    }

    public override void UpdateSettings()
    {
        DestroyTimer();

        // A zero or negative TriggerRecordingStopTime creates no timer, so recording runs until
        // stopped by hand. In that case base.UpdateSettings is not called.
        if (_recordingSettings.TriggerRecordingStopTime.TotalMilliseconds > 0)
        {
            _recordingTimer = new System.Timers.Timer(_recordingSettings.TriggerRecordingStopTime.TotalMilliseconds);
            // One-shot timer that each new file restarts through RecordingFileCreated. For
            // example, a 30 s stop time ends a live recording 30 s after its file is created.
            _recordingTimer.AutoReset = false;
            _recordingTimer.Elapsed += RecordingTimer_Elapsed;
            base.UpdateSettings();
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        DestroyTimer();
    }

    protected override void RecordingFileCreated()
    {
        _recordingTimer?.Start();
        _recordingStopWatch.Restart();
    }

    private void RecordingTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        StopLiveRecording();
    }

    /// <summary>
    /// The field is cleared once the timer is disposed, so every null-conditional use skips it until
    /// it is replaced.
    /// </summary>
    private void DestroyTimer()
    {
        if (_recordingTimer != null)
        {
            _recordingTimer.Stop();
            _recordingTimer.Elapsed -= RecordingTimer_Elapsed;
            _recordingTimer.Dispose();
            _recordingTimer = null;
        }
    }
}

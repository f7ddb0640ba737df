/*
 * Starts a recording on a repeating interval taken from TimeAcquiredInterval, with the first start
 * one interval after construction. For the Erfx format, each start also creates a one-shot timer
 * that stops the recording after RecordDuration and then disposes itself. Other formats get no
 * stop timer here. Files are saved to FileSaveLocation, and when IsPrefixNameToFileName is set,
 * the file name is built from the device name and RecordingName.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;

using System.Timers;

using Timer = System.Timers.Timer;

namespace DalneTec.Processors.Recording;

internal class TimedAcquisitionRecordingProcess : VideoRecordingProcessBase
{
    private Timer _startTimer;
    private Timer _stopTimer;
    private TimeSpan _recordDuration;
    private readonly VideoRecordingSettings _videoRecordingSettings;

    public TimedAcquisitionRecordingProcess(VideoRecordingSettings videoRecordingSettings) : base(videoRecordingSettings)
    {
        _videoRecordingSettings = videoRecordingSettings;
        _recordDuration = _videoRecordingSettings.RecordDuration;
        InitializeStartTimer();
    }

    private void InitializeStartTimer()
    {
        // The interval is cut to whole milliseconds, so 1500.7 ms becomes 1500. A zero interval
        // makes the Timer throw.
        _startTimer = new Timer
        {
            Interval = (int)_videoRecordingSettings.TimeAcquiredInterval.TotalMilliseconds,
            AutoReset = true
        };
        _startTimer.Elapsed += OnStartTimerElapsed;
        _startTimer.Start();
    }

    private void OnStartTimerElapsed(object sender, ElapsedEventArgs e)
    {
        StartRecording();

        if (_videoRecordingSettings.RecordingFormat == RecordingFormat.Erfx)
        {
            // Example: with a 10 min interval and a 2 min duration, Erfx recordings run from 10 to
            // 12 min, from 20 to 22 min, and so on after construction.
            _stopTimer = new Timer(_recordDuration.TotalMilliseconds)
            {
                AutoReset = false
            };
            _stopTimer.Elapsed += OnStopTimerElapsed;
            _stopTimer.Start();
        }
    }

    private void OnStopTimerElapsed(object sender, ElapsedEventArgs e)
    {
        StopRecording();
        DisposeStopTimer();
    }

    protected override string GetRecordingPath() => _recordingSettings.FileSaveLocation;

    /// <summary>
    /// Rereads the duration and rebuilds the start timer, so the interval counts again from the
    /// moment of the update. The settings object read here is the one passed to the constructor.
    /// </summary>
    public override void UpdateSettings()
    {
        _recordDuration = _videoRecordingSettings.RecordDuration;

        DisposeStartTimer();
        InitializeStartTimer();

        base.UpdateSettings();
    }

    protected override string GetRecordingPathAndFilename(string basePath, string fileExtension)
    {
        if (_videoRecordingSettings.IsPrefixNameToFileName)
        {
            return Helper.GenerateRecordingFilePath(basePath, fileExtension, DeviceName, "", "", _videoRecordingSettings.RecordingName);
        }
        else
        {
            return base.GetRecordingPathAndFilename(basePath, fileExtension);
        }
    }

    private void DisposeStartTimer()
    {
        if (_startTimer != null)
        {
            _startTimer.Stop();
            _startTimer.Dispose();
            _startTimer.Elapsed -= OnStartTimerElapsed;
            _startTimer = null;
        }
    }

    private void DisposeStopTimer()
    {
        if (_stopTimer != null)
        {
            _stopTimer.Stop();
            _stopTimer.Dispose();
            _stopTimer.Elapsed -= OnStopTimerElapsed;
            _stopTimer = null;
        }
    }

    public override void Dispose()
    {
        DisposeStartTimer();
        DisposeStopTimer();
        base.Dispose();
    }
}

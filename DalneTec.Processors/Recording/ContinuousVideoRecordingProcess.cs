/*
 * Switches recording on or off to follow a daily time window from the recording settings. The
 * local clock is checked once at construction and then every second by an auto-resetting timer.
 * Each check calls StartRecording or StopRecording, so either can be called over and over while
 * the state stays the same.
 */
using System.Timers;
using DalneTec.Common.Settings;

namespace DalneTec.Processors.Recording;

public class ContinuousVideoRecordingProcess : VideoRecordingProcessBase
{
    private System.Timers.Timer _updateTimer;

    public ContinuousVideoRecordingProcess(VideoRecordingSettings videoRecordingSettings) : base(videoRecordingSettings)
    {
        UpdateRecordingState();

        _updateTimer = new System.Timers.Timer();
        _updateTimer.Interval = 1000;
        _updateTimer.Elapsed += OnTimer;
        _updateTimer.AutoReset = true;
        _updateTimer.Enabled = true;
        _updateTimer.Start();
    }

    private void OnTimer(object sender, ElapsedEventArgs e)
    {
        UpdateRecordingState();
    }

    private void UpdateRecordingState()
    {
        TimeSpan currentTime = DateTime.Now.TimeOfDay;

        // Example: start 08:00 and stop 17:00 records from 08:00 through 17:00, with both ends
        // included.
        if (_recordingSettings.ContinuousStopTime > _recordingSettings.ContinuousStartTime)
        {
            // Normal time range within the same day
            if (currentTime >= _recordingSettings.ContinuousStartTime && currentTime <= _recordingSettings.ContinuousStopTime)
            {
                StartRecording();
            }
            else
            {
                StopRecording();
            }
        }
        else if (_recordingSettings.ContinuousStartTime > _recordingSettings.ContinuousStopTime)
        {
            // Overnight time range that spans across two days
            if (currentTime <= _recordingSettings.ContinuousStopTime || currentTime >= _recordingSettings.ContinuousStartTime)
            {
                // Example: start 22:00 and stop 06:00 records at 23:30 and at 02:00, but stops at
                // 12:00.
                StartRecording();
            }
            else
            {
                StopRecording();
            }
        }
        else if (_recordingSettings.ContinuousStartTime == _recordingSettings.ContinuousStopTime)
        {
            // Exact match, stop recording once the time reaches the start time
            if ((int)currentTime.TotalSeconds == (int)_recordingSettings.ContinuousStartTime.TotalSeconds)
            {
                // When start and stop are equal, recording runs all day except during the one
                // whole second that matches the start time. For example, a start of 00:00:00 stops
                // recording from 00:00:00.000 through 00:00:00.999.
                StopRecording();
            }
            else
            {
                StartRecording();
            }
        }
    }

    /// <summary>
    /// Disposes the per-second check timer before base disposal runs.
    /// </summary>
    public override void Dispose()
    {
        _updateTimer?.Dispose();
        _updateTimer = null!;

        base.Dispose();
    }
}

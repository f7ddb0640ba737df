/*
 * Switches logging on and off by the local time of day, inside a start/stop window taken from
 * LogSettings. The state is set once in the constructor and then rechecked by a timer each second.
 */
using DalneTec.Common.Settings;
using System;
using System.Timers;

namespace DalneTec.Processors.Logging;

public class ContinuousLogProcess : LogProcessBase
{
    private System.Timers.Timer _updateTimer;

    public ContinuousLogProcess(LogSettings logSettings) : base(logSettings)
    {
        // This first call sets the correct state at once, without waiting for the first tick a
        // second later.
        UpdateRecordingState();
        InitializeUpdateTimer();
    }
    private void InitializeUpdateTimer()
    {
        _updateTimer = new System.Timers.Timer();
        _updateTimer.Interval = 1000;

        // System.Timers raises Elapsed on a thread-pool thread, so StartLogging and StopLogging
        // run off the constructing thread.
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
        var time = DateTime.Now.TimeOfDay;
        // A normal window logs from start to stop inclusive. When start is later than stop, the
        // window wraps midnight: with start 22:00 and stop 06:00, logging runs at 23:00 and 05:00
        // and stops at 12:00.
        if (_logSettings.ContinuousStopTime > _logSettings.ContinuousStartTime)
        {
            if (time >= _logSettings.ContinuousStartTime && time <= _logSettings.ContinuousStopTime)
                StartLogging();
            else StopLogging();
        }
        else if (_logSettings.ContinuousStartTime > _logSettings.ContinuousStopTime)
        {
            if (time <= _logSettings.ContinuousStopTime || time >= _logSettings.ContinuousStartTime)
                StartLogging();
            else StopLogging();
        }
        else if (_logSettings.ContinuousStartTime == _logSettings.ContinuousStopTime)
        {
            // With equal times, logging runs all day except during the one whole second that
            // matches the start time.
            if (((int)time.TotalSeconds) == (int)_logSettings.ContinuousStartTime.TotalSeconds)
                StopLogging();
            else StartLogging();
        }
    }

    //just in case, Dispose is called by library not by user
    public override void Dispose()
    {
        _updateTimer?.Dispose();
        _updateTimer = null;
        base.Dispose();
    }
}

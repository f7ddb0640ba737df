/*
 * Contract for a device that replays a recorded image file. A caller loads a file, then changes
 * the position with play, pause, seeks, steps and jumps to either end, and reads frames, metadata
 * and timing. Changes to the frame position, the playback state and the loaded file are reported
 * through three separate events. The contract also carries camera-style setters for frame rate,
 * emissivity and background temperature.
 */
using System;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Common.Settings;

namespace DalneTec.Devices.Api.Level2;

public interface IPlaybackDevice
{
    /// <summary>
    /// Reports success as a bool rather than throwing, and IsFileLoaded exposes the resulting
    /// state.
    /// </summary>
    bool LoadFile(string filePath);
    event EventHandler<FramePositionChangedEventArgs> FramePositionChanged;
    event EventHandler<PlaybackStateChangedEventArgs> PlaybackStateChanged;
    event EventHandler<FileLoadedChangedEventArgs> FileLoadedChanged;
    string CurrentFilePath { get; }
    ImageFileMetaData CurrentMetaData { get; }
    int TotalFrameCount { get; }
    int ImageWidth { get; }
    int ImageHeight { get; }
    double FileFrameRate { get; }
    /// <summary>
    /// PlaybackSpeed is read-write and separate from FileFrameRate, which only reports the rate
    /// stored in the file.
    /// </summary>
    double PlaybackSpeed { get; set; }
    bool IsLooping { get; set; }
    bool IsPaused { get; }
    bool IsFileLoaded { get; }
    /// <summary>
    /// The position can be changed both by setting this property and through SeekToFrame.
    /// </summary>
    int CurrentFrameIndex { get; set; }
    void Play();
    void Pause();
    void SeekToFrame(int frameIndex);
    void StepForward();
    void StepBackward();
    void GoToStart();
    void GoToEnd();
    TimeSpan GetEstimatedDuration();
    TimeSpan GetCurrentPlaybackTime();
    ImageFrame GetCurrentFrame();
    DateTime GetRecordingStartTime();
    FrameIntegration GetFrameIntegrationSettings();
    void SetFrameIntegrationSettings(FrameIntegration frameIntegration);
    DeviceConfiguration DeviceConfiguration { get; }
    bool IsConnected { get; }
    /// <summary>
    /// SetFrameRate and GetFrameRate form their own pair, apart from FileFrameRate and
    /// PlaybackSpeed.
    /// </summary>
    void SetFrameRate(double frameRate);
    void SetEmissivity(double emissivity);
    void SetBackgroundTemperatureMode(DalneTec.Common.Enumerations.BackgroundMode temperatureMode);
    void SetBackgroundTemperature(double temperature);
    double GetFrameRate();
}

/*
 * Holds descriptive details of a playback file as bindable properties, each storing its value and
 * raising PropertyChanged through Prism's BindableBase. Setters notify on every assignment, even
 * when the value is unchanged, because they call RaisePropertyChanged directly rather than
 * SetProperty. No property is computed from another; Duration, for example, is stored as given
 * rather than derived from TotalFrames and PlaybackFPS.
 */
using System;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf;

public class PlaybackFileInformation : BindableBase
{
    private string _cameraType;

    public string CameraType
    {
        get => _cameraType;
        set
        {
            _cameraType = value;
            RaisePropertyChanged(nameof(CameraType));
        }
    }

    private string _fileName;

    public string FileName
    {
        get => _fileName;
        set
        {
            _fileName = value;
            RaisePropertyChanged(nameof(FileName));
        }
    }

    private int _width;

    public int Width
    {
        get => _width;
        set
        {
            _width = value;
            RaisePropertyChanged(nameof(Width));
        }
    }

    private int _height;

    public int Height
    {
        get => _height;
        set
        {
            _height = value;
            RaisePropertyChanged(nameof(Height));
        }
    }

    private int _totalFrames;

    public int TotalFrames
    {
        get => _totalFrames;
        set
        {
            _totalFrames = value;
            RaisePropertyChanged(nameof(TotalFrames));
        }
    }

    private double _playbackFPS;

    public double PlaybackFPS
    {
        get => _playbackFPS;
        set
        {
            _playbackFPS = value;
            RaisePropertyChanged(nameof(PlaybackFPS));
        }
    }

    private int _duration;

    public int Duration
    {
        get => _duration;
        set
        {
            _duration = value;
            RaisePropertyChanged(nameof(Duration));
        }
    }

    /// <summary>
    /// Defaults to true, so the duration shows unless a caller hides it.
    /// </summary>
    private bool _isDurationVisible = true;

    public bool IsDurationVisible
    {
        get { return _isDurationVisible; }
        set
        {
            _isDurationVisible = value;
            RaisePropertyChanged(nameof(IsDurationVisible));
        }
    }

    /// <summary>
    /// Unsigned 64-bit, so sizes above 4 GB fit and negative sizes cannot be stored.
    /// </summary>
    private ulong _fileSizeBytes;

    public ulong FileSizeBytes
    {
        get => _fileSizeBytes;
        set
        {
            _fileSizeBytes = value;
            RaisePropertyChanged(nameof(FileSizeBytes));
        }
    }

    /// <summary>
    /// Kept apart from TimeZoneOffSet; this type never combines the two.
    /// </summary>
    private DateTime _creationDate;

    public DateTime CreationDate
    {
        get => _creationDate;
        set
        {
            _creationDate = value;
            RaisePropertyChanged(nameof(CreationDate));
        }
    }

    /// <summary>
    /// Stored as text rather than a TimeSpan, so its format is whatever the caller supplies and it
    /// is not validated here.
    /// </summary>
    private string _timeZoneOffSet;

    public string TimeZoneOffSet
    {
        get { return _timeZoneOffSet; }
        set
        {
            _timeZoneOffSet = value;
            RaisePropertyChanged(nameof(TimeZoneOffSet));
        }
    }
}

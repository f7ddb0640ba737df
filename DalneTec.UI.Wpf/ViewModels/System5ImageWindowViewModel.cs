/*
 * Drives a popup window that shows an image from a named spot thermometer: it looks the device up,
 * works out once whether the device can stream images, and gives the view commands to play or
 * pause, rotate and save. Image data comes either as one JPEG stream or as a SpotCameraStream
 * built from the device's IP address. Saving only raises an event for the view to handle.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf.SpotImageStreaming;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels;

public class System5ImageWindowViewModel : BindableBase
{
    private DeviceService _deviceService;
    private SpotThermometerBase _spotDevice;

    private string _deviceName;
    private bool _supportsImageStream;
    private bool _supportQueried;
    public event EventHandler<EventArgs> SaveImageRequested;

    private bool _isImageLoading = true;
    private bool _isPlaying = true;
    private int _rotationAngle;

    public System5ImageWindowViewModel(string deviceName)
    {
        // The DeviceName setter resolves the service and the device by itself, so it still works
        // when it runs before the next line assigns _deviceService.
        DeviceName = deviceName;
        _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
        PlayCommand = new DelegateCommand(OnPlay);
        RotateCommand = new DelegateCommand(OnRotate);
        SaveCommand = new DelegateCommand(OnSave);
    }
    public string DeviceName
    {
        get { return _deviceName; }
        set
        {
            _deviceName = value;
            RaisePropertyChanged(nameof(DeviceName));
            _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
            _spotDevice = _deviceService.GetDevice(_deviceName) as SpotThermometerBase;
            // Clearing the cached flag makes the next read of SupportsImageStream query the newly
            // selected device.
            _supportQueried = false;
            RaisePropertyChanged(nameof(SupportsImageStream));
        }
    }

    public bool SupportsImageStream
    {
        get
        {
            var supports = false;

            // The hardware revision is queried on the first read only. If no device was found,
            // false is returned without caching, so a later read tries again.
            if (_supportQueried)
            {
                supports = _supportsImageStream;
            }
            else if (_spotDevice != null)
            {
                // Only the SpotPlus revision counts as supporting an image stream.
                if (_spotDevice.GetSpotHardwareRevision() == SpotThermometerBase.SpotHardwareRevisions.SpotPlus)
                {
                    supports = true;
                }

                _supportsImageStream = supports;
                _supportQueried = true;
            }

            return supports;
        }
    }

    public bool IsImageLoading
    {
        get { return _isImageLoading; }
        set
        {
            _isImageLoading = value;
            RaisePropertyChanged(nameof(IsImageLoading));
        }
    }

    public bool IsRotated
    {
        get { return _rotationAngle != 0; }
    }

    public int RotationAngle
    {
        get
        {
            return _rotationAngle;
        }
        set
        {
            _rotationAngle = value;
            RaisePropertyChanged(nameof(RotationAngle));
            RaisePropertyChanged(nameof(IsRotated));
        }
    }

    public bool IsPlaying
    {
        get { return _isPlaying; }
        set
        {
            _isPlaying = value;
            RaisePropertyChanged(nameof(IsPlaying));
        }
    }

    public ICommand PlayCommand { get; }

    public ICommand RotateCommand { get; }

    public ICommand SaveCommand { get; }

    public IDialogService ExceptionWindowDialog { get; set; }

    internal async Task<Stream> RequestJpeg()
    {
        // This assumes a device was resolved; _spotDevice is null when DeviceName matched no spot
        // thermometer.
        return await _spotDevice.RequestJPEGAsync();
    }

    private void OnPlay()
    {
        IsPlaying = !IsPlaying;
    }

    private void OnRotate()
    {
        // The angle cycles 0, 90, 180, 270 and back to 0: for example, (270 + 90) % 360 = 0, which
        // also makes IsRotated false again.
        RotationAngle = (RotationAngle + 90) % 360;
    }

    private void OnSave()
    {
        SaveImageRequested?.Invoke(this, new EventArgs());
    }

    public SpotCameraStream GetCameraStream()
    {
        if (_spotDevice == null)
        {
            return null;
        }

        if (!SupportsImageStream)
        {
            return null;
        }

        // Returns null for a missing device, an unsupported revision or an address that IPAddress
        // cannot parse, so callers must check the result for null.
        if (!IPAddress.TryParse(_spotDevice.GetCurrentIPAddress(), out var ipAddress))
        {
            return null;
        }

        return new SpotCameraStream(ipAddress);
    }
}

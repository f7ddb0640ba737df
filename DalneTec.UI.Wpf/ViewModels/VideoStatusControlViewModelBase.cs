/*
 * Base view model for a video status panel that exposes device name, camera type, camera and
 * thermocouple temperatures, ambient alarm status, emissivity and frame rate as bindable
 * properties. The device name comes in through the constructor, and derived classes fill most
 * other values from an ImageFrame in UpdateStatus. Most value setters raise PropertyChanged only
 * when the value differs, so repeated frames with the same readings don't refresh bindings.
 * DeviceName and CameraType raise PropertyChanged on every set. Cursor readout lives in one
 * CursorStatus object created by the constructor. The two internal methods rewrite all three of
 * its fields and then notify once.
 */
using DalneTec.Common.Imaging;
using Prism.Mvvm;
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.ViewModels
{
  public abstract class VideoStatusControlViewModelBase : BindableBase
  {
    private string _deviceName = string.Empty;
    /// <summary>
    /// Protected so derived UpdateStatus methods can read it directly; Tau makes them report no
    /// thermocouple temperature.
    /// </summary>
    protected Cameras _cameraType = Cameras.Lepton;
    private double _cameraTemperature = 0;
    private int _thermocoupleStatus = 3;
    /// <summary>
    /// Empty until the first UpdateStatus call sets it.
    /// </summary>
    private double? _thermocoupleTemperature = null;
    private AlarmStatus _ambientAlarmStatus;
    private double _emissivity;
    private double _fps = 0;

    #region Constructors
    public VideoStatusControlViewModelBase(string deviceName)
    {
      _deviceName = deviceName;
      CursorStatus = new CursorStatus();
    }
    #endregion

    #region Properties
    public string DeviceName
    {
      get => _deviceName;
      set
      {
        _deviceName = value;
        RaisePropertyChanged(nameof(DeviceName));
      }
    }

    public Cameras CameraType
    {
      get => _cameraType;
      set
      {
        _cameraType = value;
        RaisePropertyChanged(nameof(CameraType));
      }
    }

    public double CameraTemperature
    {
      get => _cameraTemperature;
      set
      {
        if (_cameraTemperature != value)
        {
          _cameraTemperature = value;
          RaisePropertyChanged(nameof(CameraTemperature));
        }
      }
    }

    public AlarmStatus AmbientAlarmStatus
    {
      get => _ambientAlarmStatus;
      set
      {
        if (_ambientAlarmStatus != value)
        {
          _ambientAlarmStatus = value;
          RaisePropertyChanged(nameof(AmbientAlarmStatus));
        }
      }
    }

    public int ThermocoupleStatus
    {
      get => _thermocoupleStatus;
      set
      {
        if (_thermocoupleStatus != value)
        {
          _thermocoupleStatus = value;
          RaisePropertyChanged(nameof(ThermocoupleStatus));
        }
      }
    }

    public double? ThermocoupleTemperature
    {
      get => _thermocoupleTemperature;
      set
      {
        // Nullable comparison treats null against null as equal, so a Tau camera sending null on
        // every frame raises no repeated notification.
        if (_thermocoupleTemperature != value)
        {
          _thermocoupleTemperature = value;
          RaisePropertyChanged(nameof(ThermocoupleTemperature));
        }
      }
    }


    public double Emissivity
    {
      get => _emissivity;
      set
      {
        if (_emissivity != value)
        {
          _emissivity = value;
          RaisePropertyChanged(nameof(Emissivity));
        }
      }
    }

    public double FPS
    {
      get => _fps;
      set
      {
        if (_fps != value)
        {
          _fps = value;
          RaisePropertyChanged(nameof(FPS));
        }
      }
    }

    public CursorStatus CursorStatus { get; private set; }
    #endregion

    #region Public Methods

    /// <summary>
    /// Derived classes copy readings from the frame into the properties above through their
    /// setters, so the change checks apply.
    /// </summary>
    public abstract void UpdateStatus(ImageFrame frame);
    #endregion

    #region Internal Methods
    internal void UpdateCursorStatus(string x, string y, string temperature)
    {
      if (CursorStatus is not null)
      {
        CursorStatus.X = x;
        CursorStatus.Y = y;
        CursorStatus.Temperature = temperature;
        CursorStatus.RaisePropertyChanged();
      }
    }

    /// <summary>
    /// Uses empty strings rather than null, so bound text shows blank.
    /// </summary>
    internal void ClearCursorStatus()
    {
      if (CursorStatus is not null)
      {
        CursorStatus.X = string.Empty;
        CursorStatus.Y = string.Empty;
        CursorStatus.Temperature = string.Empty;
        CursorStatus.RaisePropertyChanged();
      }
    }
    #endregion
  }
}

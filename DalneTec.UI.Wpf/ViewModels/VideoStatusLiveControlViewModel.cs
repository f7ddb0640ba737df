/*
 * Live-view status model that adds IP address, recording state, detector alarm and a
 * retract-status flag to the shared fields. UpdateStatus copies one frame's readings into the base
 * properties. Unlike most base setters, these added properties raise a notification on every set,
 * even when unchanged.
 */
using System;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;

namespace DalneTec.UI.Wpf.ViewModels
{
  public class VideoStatusLiveControlViewModel : VideoStatusControlViewModelBase
  {
    private string _ipAddress = string.Empty;
    private bool _isRecording = false;
    private AlarmStatus _detectorAlarmStatus;
    private bool _showRetractError = false;

    #region Constructors
    public VideoStatusLiveControlViewModel(string deviceName) : base(deviceName)
    {
    }
    #endregion

    #region Properties
    public string IPAddress
    {
      get => _ipAddress;
      set
      {
        _ipAddress = value;
        RaisePropertyChanged(nameof(IPAddress));
      }
    }

    public bool IsRecording
    {
      get => _isRecording;
      set
      {
        _isRecording = value;
        RaisePropertyChanged(nameof(IsRecording));
      }
    }

    public AlarmStatus DetectorAlarmStatus
    {
      get => _detectorAlarmStatus;
      set
      {
        _detectorAlarmStatus = value;
        RaisePropertyChanged(nameof(DetectorAlarmStatus));
      }
    }
    public bool RetractStatusVisible
    {
      get => _showRetractError;
      set
      {
        _showRetractError = value;
        RaisePropertyChanged(nameof(RetractStatusVisible));
      }
    }
    #endregion

    #region Public Methods

    public override void UpdateStatus(ImageFrame frame)
    {
      AmbientAlarmStatus = frame.AmbientAlarm.Status;
      CameraTemperature = frame.AmbientC;
      // Tau cameras get null, so the thermocouple reading is empty; other cameras take the frame's
      // value.
      ThermocoupleTemperature = _cameraType == Cameras.Tau ? (double?)null : frame.ThermocoupleTempC;
      Emissivity = frame.MetaData.Emissivity;
      ThermocoupleStatus = frame.ThermocoupleStatus;
      // Rounds down to a whole number: 29.97 becomes 29, so the FPS setter's equality check skips
      // changes within the same integer.
      FPS = Math.Floor(frame.FrameRate);
    }
    #endregion
  }
}

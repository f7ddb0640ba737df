/*
 * Playback status model that adds an integrated-frame count and an image-integration flag, both
 * notifying on every set. Its UpdateStatus matches the live version but never sets FPS, which
 * stays at its last value, initially 0.
 */
using DalneTec.Common.Imaging;

namespace DalneTec.UI.Wpf.ViewModels
{
  public class VideoStatusPlayBackControlViewModel : VideoStatusControlViewModelBase
  {
    private int _integratedFrames = 0;
    private bool _isImageIntegrationEnabled = false;

    #region Constructors
    public VideoStatusPlayBackControlViewModel(string deviceName) : base(deviceName)
    {
    }
    #endregion

    #region Properties
    public int IntegratedFrames
    {
      get => _integratedFrames;
      set
      {
        _integratedFrames = value;
        RaisePropertyChanged(nameof(IntegratedFrames));
      }
    }

    public bool IsImageIntegrationEnabled
    {
      get => _isImageIntegrationEnabled;
      set
      {
        _isImageIntegrationEnabled = value;
        RaisePropertyChanged(nameof(IsImageIntegrationEnabled));
      }
    }
    #endregion

    #region Public Methods

    public override void UpdateStatus(ImageFrame frame)
    {
      AmbientAlarmStatus = frame.AmbientAlarm.Status;
      CameraTemperature = frame.AmbientC;
      // Same Tau rule as the live view: the thermocouple temperature is null rather than the
      // frame's value.
      ThermocoupleTemperature = _cameraType == Common.Enumerations.Cameras.Tau ? (double?)null : frame.ThermocoupleTempC;
      Emissivity = frame.MetaData.Emissivity;
      ThermocoupleStatus = frame.ThermocoupleStatus;
    }
    #endregion
  }
}

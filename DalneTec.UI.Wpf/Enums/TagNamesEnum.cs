/*
 * Lists tag names as plain members, numbered from zero, without any localized descriptions.
 */
namespace DalneTec.UI.Wpf.Enums;
public enum TagNamesEnum
{
    Default,
    IsConnected,
    IsDeviceEnabled,
    ConnectionStatus,
    DetectorAlarm,
    NUCInhibit,
    IsPlaying,
    IsVideoRecording,
    IsSaveImage,
    SaveImgx,
    LoadROIConfiguration,
    SaveROIConfiguration,
    ContinuousPaletteAutoRange
}

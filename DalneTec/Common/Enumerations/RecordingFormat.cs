namespace DalneTec.Common.Enumerations;

/// <summary>
/// Output formats for recording and capture.
/// </summary>
public enum RecordingFormat
{
    Erfx,
    Imgx,
    Csv,
    Png,
    CaptureFullScreen,
    Jpeg,
    Bmp,
    /// <summary>
    /// A video file written through ffmpeg.
    /// </summary>
    Avi
}

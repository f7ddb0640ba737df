/*
 * Holds whether taps are recorded, at what frame rate, and how tap numbers start, advance and
 * appear in file names. The parameterless constructor passes the defaults to the full one.
 */
namespace DalneTec.Common.Settings.SlagDetection;

/// <summary>
/// Whether taps are recorded, at what rate, and how the tap number is kept and used.
/// </summary>
public class SlagRecordingSettings
{
    /// <summary>
    /// Default settings: taps are recorded at 7.5 frames per second, numbering starts at 1 and
    /// increments automatically, and the trend graph and the tap number in the file name are off.
    /// </summary>
    public SlagRecordingSettings()
        : this(true, false, 1, true, false, 7.5)
    {
    }

    public SlagRecordingSettings(bool isRecordTaps, bool isSaveTrendGraph, int defaultTapNumber, bool isTapNumberAutoIncrement,
        bool isUseTapNumberInFileName, double recordingFPS)
    {
        IsRecordTaps = isRecordTaps;
        IsSaveTrendGraph = isSaveTrendGraph;
        DefaultTapNumber = defaultTapNumber;
        IsTapNumberAutoIncrement = isTapNumberAutoIncrement;
        IsUseTapNumberInFileName = isUseTapNumberInFileName;
        RecordingFPS = recordingFPS;
    }

    public bool IsRecordTaps { get; set; }
    public bool IsSaveTrendGraph { get; set; }
    public int DefaultTapNumber { get; set; }
    public bool IsTapNumberAutoIncrement { get; set; }
    public bool IsUseTapNumberInFileName { get; set; }
    public double RecordingFPS { get; set; }
}

using System.Windows.Media;

namespace DalneTec.Common.Settings.SlagDetection;

/// <summary>
/// How steel, slag, the detection area and the alarm thresholds are coloured.
/// </summary>
public class SlagDisplaySettings
{
    public SlagDisplaySettings()
        : this(true, Colors.Red, false, Colors.SlateGray, Colors.SteelBlue, Colors.Blue, Colors.Goldenrod, Colors.Red, true, true)
    {
    }

    public SlagDisplaySettings(bool useSlagColor, Color slagColor, bool useSteelColor, Color steelColor, Color detectionColor,
        Color thresholdIndicatorColor, Color warningThresholdIndicatorColor, Color playbackSliderColor,
        bool showRemainingTime, bool showLastTapTime)
    {
        UseSlagColor = useSlagColor;
        SlagColor = slagColor;
        UseSteelColor = useSteelColor;
        SteelColor = steelColor;
        DetectionColor = detectionColor;
        ThresholdIndicatorColor = thresholdIndicatorColor;
        WarningThresholdIndicatorColor = warningThresholdIndicatorColor;
        PlaybackSliderColor = playbackSliderColor;
        ShowRemainingTime = showRemainingTime;
        ShowLastTapTime = showLastTapTime;
    }

    public bool UseSlagColor { get; set; }
    public Color SlagColor { get; set; }
    public bool UseSteelColor { get; set; }
    public Color SteelColor { get; set; }
    public Color DetectionColor { get; set; }
    public Color ThresholdIndicatorColor { get; set; }
    public Color WarningThresholdIndicatorColor { get; set; }
    public Color PlaybackSliderColor { get; set; }
    public bool ShowRemainingTime { get; set; }
    public bool ShowLastTapTime { get; set; }
}

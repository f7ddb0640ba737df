using System.Xml.Linq;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;

namespace DalneTec.Common.Settings.SlagDetection;

/// <summary>
/// The slag detection application's settings, kept as text under SettingsName (live) or
/// PlaybackSettingsName (playback) in the application settings.
/// </summary>
public class SlagSettings
{
    public const string SettingsName = "SlagSettings";
    public const string PlaybackSettingsName = "SlagPlaybackSettings";

    public SlagSettings()
        : this(new SlagDetectionSettings(), new SlagTrackingSettings(), new SlagDisplaySettings(), new SlagLogSettings(),
            new SlagRecordingSettings(), new SlagUserDataTagSettings(), new SlagOverspillDetectionSettings())
    {
    }

    public SlagSettings(SlagDetectionSettings detectionSettings, SlagTrackingSettings trackingSettings,
        SlagDisplaySettings displaySettings, SlagLogSettings logSettings, SlagRecordingSettings recordingSettings,
        SlagUserDataTagSettings userDataTagSettings, SlagOverspillDetectionSettings overspillDetectionSettings)
    {
        DetectionSettings = detectionSettings;
        TrackingSettings = trackingSettings;
        DisplaySettings = displaySettings;
        LogSettings = logSettings;
        RecordingSettings = recordingSettings;
        UserDataTagSettings = userDataTagSettings;
        OverspillDetectionSettings = overspillDetectionSettings;
    }

    public SlagDetectionSettings DetectionSettings { get; set; }
    public SlagTrackingSettings TrackingSettings { get; set; }
    public SlagDisplaySettings DisplaySettings { get; set; }
    public SlagLogSettings LogSettings { get; set; }
    public SlagRecordingSettings RecordingSettings { get; set; }
    public SlagUserDataTagSettings UserDataTagSettings { get; set; }
    public SlagOverspillDetectionSettings OverspillDetectionSettings { get; set; }

    /// <summary>
    /// The temperature the camera sees (emissivity 1) for a true temperature: the true
    /// temperature's brightness scaled by the emissivity and the factor.
    /// </summary>
    public int CalculateApparentTemperature(TemperatureCorrection correction, double temperatureC, double emissivity, double factor)
    {
        var scaleShape = correction.TemperatureToScaleShape(temperatureC) * emissivity * factor;
        return (int)Math.Round(correction.ScaleShapeToTemperature((ulong)Math.Round(scaleShape)));
    }

    /// <summary>
    /// The true temperature of a surface with the given emissivity that the camera sees at the
    /// apparent temperature.
    /// </summary>
    public double CalculateTemperatureFromApparent(TemperatureCorrection correction, double apparentTemperatureC, double emissivity)
    {
        var scaleShape = correction.TemperatureToScaleShape(apparentTemperatureC) / emissivity;
        return correction.ScaleShapeToTemperature((ulong)Math.Round(scaleShape));
    }

    /// <summary>
    /// Empty text gives the default settings.
    /// </summary>
    public static SlagSettings FromString(string settings)
    {
        return string.IsNullOrWhiteSpace(settings) ? new SlagSettings() : FromXml(XElement.Parse(settings));
    }

    public static SlagSettings FromXml(XElement element)
    {
        return SettingsBase.FromXml<SlagSettings>(element);
    }

    public string AsString()
    {
        return AsXml().ToString(SaveOptions.DisableFormatting);
    }

    public XElement AsXml()
    {
        return SettingsBase.ToXml(this);
    }
}

/*
 * Holds a camera's frame-integration and alarm settings and converts them to and from XML. The
 * constructor fills every field with fixed defaults. FromXml starts from those defaults and
 * overwrites only the sections whose elements are present. AsXml writes the element names FromXml
 * looks for, with FrameIntegration stored as one semicolon-separated string from AsString and read
 * back by FromString.
 */
using System.Xml.Linq;
using DalneTec.Common.AoiAlarms;
using DalneTec.Common.Enumerations;

namespace DalneTec.Devices.Api.Level2;

public class CameraSettings
{
    /// <summary>
    /// Uses a FrameIntegration from its parameterless constructor: integration off, 2 frames, both
    /// filters off at 1500 and 500.
    /// </summary>
    public CameraSettings()
        : this(new FrameIntegration()) {}

    public CameraSettings(FrameIntegration frameIntegration)
    {
        FrameIntegration = frameIntegration;
        // These defaults stay in effect for any section FromXml does not find; the Roc period
        // starts at one minute, the Roc parameter at Max and lens correction off.
        FrameAlarmConfiguration = new AlarmConfiguration(AlarmParameter.Max, 9999, 9998, 0, -20);
        AmbientAlarmConfiguration = new AlarmConfiguration(AlarmParameter.Max, 66, 60, 0, -1);
        FrameRocAlarmConfiguration = new RocAlarmConfiguration(2000, -20);
        FrameRocTimePeriod = TimeSpan.FromMinutes(1);
        FrameRocAlarmParameter = AlarmParameter.Max;
        LensCorrectionEnabled = false;
    }

    public FrameIntegration FrameIntegration { get; set; }

    public AlarmConfiguration FrameAlarmConfiguration { get; set; }

    public AlarmConfiguration AmbientAlarmConfiguration { get; set; }

    public RocAlarmConfiguration FrameRocAlarmConfiguration { get; set; }

    public TimeSpan FrameRocTimePeriod { get; set; }

    public AlarmParameter FrameRocAlarmParameter { get; set; }

    public bool LensCorrectionEnabled { get; set; }

    public static CameraSettings FromXml(XElement xSettings)
    {
        // A missing FrameIntegration element casts to a null string, which FromString turns into
        // default integration settings.
        var cs = new CameraSettings(FrameIntegration.FromString(
            (string)xSettings.Element("FrameIntegration")));

        var xFrameAlarm = xSettings.Element("FrameAlarmSettings");

        if (xFrameAlarm != null)
            cs.FrameAlarmConfiguration
                = AlarmConfiguration.FromXml(xFrameAlarm.Element("Alarm"));

        var xAmbientAlarm = xSettings.Element("AmbientAlarmSettings");

        if (xAmbientAlarm != null)
            cs.AmbientAlarmConfiguration
                = AlarmConfiguration.FromXml(xAmbientAlarm.Element("Alarm"));

        var xFrameRocAlarm = xSettings.Element("FrameRocAlarmSettings");

        if (xFrameRocAlarm != null)
        {
            cs.FrameRocAlarmConfiguration
                = RocAlarmConfiguration.FromXml(xFrameRocAlarm.Element("RocAlarm"));

            var xFrameRocTimePeriod = xFrameRocAlarm.Element("FrameRocTimePeriod");

            // The XElement to TimeSpan cast reads an XML duration such as PT1M, the form AsXml
            // writes for one minute; other text throws FormatException.
            if (xFrameRocTimePeriod != null)
                cs.FrameRocTimePeriod = (TimeSpan)xFrameRocTimePeriod;

            var xFrameRocAlarmParameter = xFrameRocAlarm.Element("FrameRocAlarmParameter");

            if (xFrameRocAlarmParameter != null)
            {
                // Only the names Max, Min and Mean are recognised; any other text leaves the
                // constructor's Max in place.
                if (xFrameRocAlarmParameter.Value == AlarmParameter.Max.ToString())
                    cs.FrameRocAlarmParameter = AlarmParameter.Max;
                else if (xFrameRocAlarmParameter.Value == AlarmParameter.Min.ToString())
                    cs.FrameRocAlarmParameter = AlarmParameter.Min;
                else if (xFrameRocAlarmParameter.Value == AlarmParameter.Mean.ToString())
                    cs.FrameRocAlarmParameter = AlarmParameter.Mean;
            }
        }

        var xLensCorrectionEnabled = xSettings.Element("LensCorrectionEnabled");

        // The bool cast accepts true, false, 1 or 0 regardless of case and throws on other text.
        if (xLensCorrectionEnabled != null)
            cs.LensCorrectionEnabled = (bool)xLensCorrectionEnabled;

        return cs;
    }

    public XElement AsXml()
    {
        // The Roc period and parameter are nested inside FrameRocAlarmSettings, where FromXml
        // looks for them; a null alarm configuration is written as an empty wrapper element.
        return new XElement("CameraSettings",
            new XElement("FrameIntegration", FrameIntegration.AsString()),
            new XElement("FrameAlarmSettings", FrameAlarmConfiguration?.AsXml()),
            new XElement("AmbientAlarmSettings", AmbientAlarmConfiguration?.AsXml()),
            new XElement("FrameRocAlarmSettings",
                FrameRocAlarmConfiguration?.AsXml(),
                new XElement("FrameRocTimePeriod", FrameRocTimePeriod),
                new XElement("FrameRocAlarmParameter", FrameRocAlarmParameter)),
            new XElement("LensCorrectionEnabled", LensCorrectionEnabled));
    }
}
/// <summary>
/// Frame-integration options with a text form of six values joined by semicolons: enabled, frame
/// count, filter-above flag, filter-above value, filter-below flag, filter-below value.
/// </summary>
public class FrameIntegration
{
    public FrameIntegration()
        : this(false, 2, false, 1500, false, 500) {}

    public FrameIntegration(bool isImageIntegrationEnabled, int integratedFrames, bool isFilterAbove, int filterAbove,
        bool isFilterBelow, int filterBelow)
    {
        IsImageIntegrationEnabled = isImageIntegrationEnabled;
        IntegratedFrames = integratedFrames;
        IsFilterAbove = isFilterAbove;
        FilterAbove = filterAbove;
        IsFilterBelow = isFilterBelow;
        FilterBelow = filterBelow;
    }

    public bool IsImageIntegrationEnabled { get; set; }

    public int IntegratedFrames { get; set; }

    public bool IsFilterAbove { get; set; }

    public int FilterAbove { get; set; }

    public bool IsFilterBelow { get; set; }

    public int FilterBelow { get; set; }

    public static FrameIntegration FromString(string frameIntegrationString)
    {
        if (string.IsNullOrWhiteSpace(frameIntegrationString))
            return new FrameIntegration();

        // Fewer than four parts falls back to all defaults; four or five parts leave the missing
        // filter-below values at false and 500. Example: "True;3;False;1200" gives integration on,
        // 3 frames, filter-above off at 1200, filter-below off at 500.
        var parts = frameIntegrationString.Split(';');

        if (parts.Length < 4)
            return new FrameIntegration();

        var isImageIntegrationEnabled = false;
        var integratedFrames = 2;
        var isFilterAbove = false;
        var filterAbove = 1500;
        var isFilterBelow = false;
        var filterBelow = 500;

        // TryParse writes its out value even on failure, so an unparsable part yields false or 0
        // rather than the preset default; bool parsing ignores case, so the True and False that
        // AsString writes read back.
        bool.TryParse(parts[0], out isImageIntegrationEnabled);
        int.TryParse(parts[1], out integratedFrames);
        bool.TryParse(parts[2], out isFilterAbove);
        int.TryParse(parts[3], out filterAbove);
        if (parts.Length > 4)
            bool.TryParse(parts[4], out isFilterBelow);
        if (parts.Length > 5)
            int.TryParse(parts[5], out filterBelow);

        return new FrameIntegration(isImageIntegrationEnabled, integratedFrames, isFilterAbove, filterAbove, isFilterBelow, filterBelow);
    }

    public string AsString()
    {
        return $"{IsImageIntegrationEnabled};{IntegratedFrames};{IsFilterAbove};{FilterAbove};{IsFilterBelow};{FilterBelow}";
    }
}

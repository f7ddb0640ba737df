/*
 * Describes how a gauge for one tag is drawn: its range, title and text brushes, set point, four
 * threshold levels with per-level show flags, recorded-value markers and rounding. The settings
 * travel as a one-line XML string: FromString parses it and hands the root to FromXml, and
 * AsString serializes the element built by AsXml. WarningColor, AlarmColor and the four
 * Is...Enabled flags are not part of that XML, so a loaded instance always carries their initial
 * values.
 */
namespace DalneTec.UI.Wpf.DisplaySettings;

#region

using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Common;
using Tags;

#endregion

public class GaugeControlSettings
{
    #region Public Constructors

    public GaugeControlSettings()
    {
    }

    /// <summary>
    /// Copies every argument as given; nothing checks that MinRange is below MaxRange or that the
    /// thresholds are in order.
    /// </summary>
    public GaugeControlSettings(
        int minRange,
        int maxRange,
        TagId tagId,
        string title,
        Brush textBackgroundColor,
        Brush textColor,
        int setPoint,
        bool showSetPoint,
        bool showHighAlarm,
        bool showHighWarning,
        bool showLowWarning,
        bool showLowAlarm,
        int maxUpperThreshold,
        int normalUpperThreshold,
        int minUpperThreshold,
        int minMinUpperThreshold,
        int markerPeriod,
        bool showLowestRecordedMarker,
        bool showHighestRecordedMarker,
        int roundDigits)
    {
        MaxRange = maxRange;
        MinRange = minRange;
        TagId = tagId;
        Title = title;
        TextBackgroundColor = textBackgroundColor;
        TextColor = textColor;
        SetPoint = setPoint;
        ShowSetPoint = showSetPoint;
        ShowHighAlarm = showHighAlarm;
        ShowHighWarning = showHighWarning;
        ShowLowWarning = showLowWarning;
        ShowLowAlarm = showLowAlarm;
        MaxUpperThreshold = maxUpperThreshold;
        NormalUpperThreshold = normalUpperThreshold;
        MinUpperThreshold = minUpperThreshold;
        MinMinUpperThreshold = minMinUpperThreshold;
        MarkerPeriod = markerPeriod;
        ShowLowestRecordedMarker = showLowestRecordedMarker;
        ShowHighestRecordedMarker = showHighestRecordedMarker;
        RoundDigits = roundDigits;
    }

    #endregion

    #region Public Properties

    public int MaxRange { get; set; } = 4000;
    public int MinRange { get; set; }
    public TagId TagId { get; set; } = new ("", "");
    public string Title { get; set; } = "";
    public Brush TextBackgroundColor { get; set; } = Brushes.WhiteSmoke;
    public Brush TextColor { get; set; } = Brushes.Black;
    public int SetPoint { get; set; } = 3200;
    public bool ShowSetPoint { get; set; } = true;
    public bool ShowHighAlarm { get; set; } = true;
    public bool ShowHighWarning { get; set; } = true;
    public bool ShowLowWarning { get; set; } = true;
    public bool ShowLowAlarm { get; set; } = true;
    /// <summary>
    /// The defaults form an ascending ladder inside 0..4000 (800, 1600, 2400, 3200), with the set
    /// point on the top level at 3200.
    /// </summary>
    public int MaxUpperThreshold { get; set; } = 3200;
    public int NormalUpperThreshold { get; set; } = 2400;
    public int MinUpperThreshold { get; set; } = 1600;
    public int MinMinUpperThreshold { get; set; } = 800;
    public int MarkerPeriod { get; set; } = 1;

    /// <summary>
    /// Looked up in the application resources at construction time, which requires
    /// Application.Current; neither color is written to or read from XML.
    /// </summary>
    public Brush WarningColor { get; set; } = (Brush)Application.Current.Resources["AlarmYellowBrush"];
    public Brush AlarmColor { get; set; } = (Brush)Application.Current.Resources["AlarmRedBrush"];

    public bool ShowLowestRecordedMarker { get; set; } = true;
    public bool ShowHighestRecordedMarker { get; set; } = true;

    /// <summary>
    /// A new instance rounds to 2 digits, but FromXml uses 1 when the RoundDigits element is
    /// absent.
    /// </summary>
    public int RoundDigits { get; set; } = 2;


    #region Alarm High/Low Enabled Fields

    public bool IsHighAlarmsEnabled { get; set; } = true;
    public bool IsHighWarningEnabled { get; set; } = true;
    public bool IsLowWarningEnabled { get; set; } = true;
    public bool IsLowAlarmsEnabled { get; set; } = true;

    #endregion

    #endregion

    /// <summary>
    /// Blank or null input yields a default instance; any other text must be well-formed XML or
    /// XElement.Parse throws.
    /// </summary>
    public static GaugeControlSettings FromString(string settings)
    {
        if (string.IsNullOrWhiteSpace(settings))
        {
            return new GaugeControlSettings();
        }

        return FromXml(XElement.Parse(settings));
    }

    public string AsString()
    {
        // DisableFormatting keeps the XML on one line without indentation.
        return AsXml().ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// The root element's name is not checked. The explicit int and bool casts throw when their
    /// element is missing, so every element up to MarkerPeriod is required; only TagId, the two
    /// recorded-marker flags and RoundDigits are optional.
    /// </summary>
    internal static GaugeControlSettings FromXml(XElement settingsRoot)
    {
        var settings = new GaugeControlSettings();
        var brushConverter = new BrushConverter();

        settings.MinRange = (int)settingsRoot.Element("MinRange");
        settings.MaxRange = (int)settingsRoot.Element("MaxRange");
        // A missing or blank TagId keeps the default empty TagId instead of calling
        // TagIdFromString; AsXml writes an empty string for a null TagId, so such a value lands
        // here.
        var tagIdStr = (string)settingsRoot.Element("TagId");
        if (!string.IsNullOrWhiteSpace(tagIdStr))
        {
            settings.TagId = TagId.TagIdFromString(tagIdStr);
        }

        // The string cast gives null, not an exception, when Title is absent.
        settings.Title = (string)settingsRoot.Element("Title");
        // Brushes are stored as BrushConverter strings; for example, WhiteSmoke is written as
        // #FFF5F5F5 and parsed back into an equivalent solid brush.
        settings.TextBackgroundColor =
            (Brush)brushConverter.ConvertFromString((string)settingsRoot.Element("TextBackgroundColor"));
        settings.TextColor = (Brush)brushConverter.ConvertFromString((string)settingsRoot.Element("TextColor"));
        settings.SetPoint = (int)settingsRoot.Element("SetPoint");
        settings.ShowSetPoint = (bool)settingsRoot.Element("ShowSetPoint");
        settings.ShowHighAlarm = (bool)settingsRoot.Element("ShowHighAlarm");
        settings.ShowHighWarning = (bool)settingsRoot.Element("ShowHighWarning");
        settings.ShowLowWarning = (bool)settingsRoot.Element("ShowLowWarning");
        settings.ShowLowAlarm = (bool)settingsRoot.Element("ShowLowAlarm");
        settings.MaxUpperThreshold = (int)settingsRoot.Element("MaxUpperThreshold");
        settings.NormalUpperThreshold = (int)settingsRoot.Element("NormalUpperThreshold");
        settings.MinUpperThreshold = (int)settingsRoot.Element("MinUpperThreshold");
        settings.MinMinUpperThreshold = (int)settingsRoot.Element("MinMinUpperThreshold");
        settings.MarkerPeriod = (int)settingsRoot.Element("MarkerPeriod");
        // Absent marker flags become true, the same as the property initializers.
        settings.ShowLowestRecordedMarker = settingsRoot.Element("ShowLowestRecordedMarker") != null
            ? (bool)settingsRoot.Element("ShowLowestRecordedMarker")
            : true;
        settings.ShowHighestRecordedMarker = settingsRoot.Element("ShowHighestRecordedMarker") != null
            ? (bool)settingsRoot.Element("ShowHighestRecordedMarker")
            : true;
        settings.RoundDigits = settingsRoot.Element("RoundDigits") != null
            ? (int)settingsRoot.Element("RoundDigits")
            : 1;

        return settings;
    }

    /// <summary>
    /// Writes the element names FromXml reads under a GaugeDisplay root; bools become lowercase
    /// true/false and ints plain text, which the explicit XElement casts parse back.
    /// </summary>
    internal XElement AsXml()
    {
        var brushConverter = new BrushConverter();

        return new XElement("GaugeDisplay",
            new XElement("MinRange", MinRange),
            new XElement("MaxRange", MaxRange),
            new XElement("TagId", TagId is not null ? TagId.ToString() : ""),
            new XElement("Title", Title),
            new XElement("TextBackgroundColor", brushConverter.ConvertToString(TextBackgroundColor)),
            new XElement("TextColor", brushConverter.ConvertToString(TextColor)),
            new XElement("SetPoint", SetPoint),
            new XElement("ShowSetPoint", ShowSetPoint),
            new XElement("ShowHighAlarm", ShowHighAlarm),
            new XElement("ShowHighWarning", ShowHighWarning),
            new XElement("ShowLowWarning", ShowLowWarning),
            new XElement("ShowLowAlarm", ShowLowAlarm),
            new XElement("MaxUpperThreshold", MaxUpperThreshold),
            new XElement("NormalUpperThreshold", NormalUpperThreshold),
            new XElement("MinUpperThreshold", MinUpperThreshold),
            new XElement("MinMinUpperThreshold", MinMinUpperThreshold),
            new XElement("MarkerPeriod", MarkerPeriod),
            new XElement("ShowLowestRecordedMarker", ShowLowestRecordedMarker),
            new XElement("ShowHighestRecordedMarker", ShowHighestRecordedMarker),
            new XElement("RoundDigits", RoundDigits)
        );
    }
}

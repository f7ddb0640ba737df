/*
 * Holds the histogram display settings: host and ROI, X range, two cursors, frame averaging and
 * label font size. It converts them to and from a single-line XML string. FromString parses the
 * text and hands the element to FromXml, which feeds every value through the long constructor;
 * AsString writes AsXml without formatting. Both cursors live in parallel two-element arrays,
 * index 0 for the first and index 1 for the second, and the XML flattens them into separate
 * elements such as CursorMin and SecondCursorMin. Older XML that lacks the newer elements still
 * loads, with fallback values.
 */
using System.Windows.Media;
using System.Xml.Linq;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class HistogramControlSettings
{
    public string SelectedHost { get; set; } = string.Empty;

    public string SelectedRoi { get; set; } = string.Empty;

    public int HistogramMin { get; set; } = 500;

    public int HistogramMax { get; set; } = 2000;

    public bool AutoScaleX { get; set; }

    public bool ShowCursor { get; set; }

    /// <summary>
    /// Index 0 holds the first cursor and index 1 the second. The constructor and AsXml index both
    /// slots directly, so a replacement array must keep at least two elements or they throw
    /// IndexOutOfRangeException.
    /// </summary>
    public int[] CursorMin { get; set; } = new[] { 600, 1200 };

    public int[] CursorMax { get; set; } = new[] { 1200, 1500 };

    /// <summary>
    /// Paired with CursorMin and CursorMax by index. AsXml writes each color's string form, and
    /// FromXml turns it back with ColorConverter.
    /// </summary>
    public Color[] MarkerColor { get; set; } = new[] { Colors.LightGreen, Colors.LightBlue };

    /// <summary>Gets or sets whether to enable average frame range.</summary>
    public bool IsAverageFrameRange { get; set; }

    /// <summary>Gets or sets number of frames to average range for.</summary>
    public int AverageFrameRangeCount { get; set; } = 30;

    public bool ShowFirstCursor { get; set; }

    public bool ShowSecondCursor { get; set; }

    /// <summary>
    /// IsShowRangesEnabled, FirstRangeLabel and SecondRangeLabel are not written by AsXml or read
    /// by FromXml, so they return to these defaults after a round trip.
    /// </summary>
    public bool IsShowRangesEnabled { get; set; } = true;

    public int PercentageLabelFontSize { get; set; } = 20;

    public string FirstRangeLabel { get; set; } = StringResources.Histogram_FirstRange;

    public string SecondRangeLabel { get; set; } = StringResources.Histogram_SecondRange;

    public HistogramControlSettings() { }

    /// <summary>
    /// Takes the second cursor as separate scalars and writes them into slot 1 of the arrays that
    /// the initializers have already created for this instance. The labels and IsShowRangesEnabled
    /// keep their initializer values.
    /// </summary>
    public HistogramControlSettings(string selectedHost, string selectedRoi, bool autoScaleX,
                                    int histogramMin, int histogramMax,
                                    bool showCursor, int cursorMin, int cursorMax, Color markerColor,
                                    bool isAverageFrameRange, int averageFrameRangeCount,
                                    bool showFirstCursor, bool showSecondCursor,
                                    int secondCursorMin, int secondCursorMax, Color secondMarkerColor,
                                    int percentageLabelFontSize)
    {
        SelectedHost = selectedHost;
        SelectedRoi = selectedRoi;
        AutoScaleX = autoScaleX;
        HistogramMin = histogramMin;
        HistogramMax = histogramMax;
        ShowCursor = showCursor;
        // Writes into the existing elements instead of assigning new arrays, so both cursor slots
        // are filled from the arguments.
        CursorMin[0] = cursorMin;
        CursorMin[1] = secondCursorMin;
        CursorMax[0] = cursorMax;
        CursorMax[1] = secondCursorMax;
        MarkerColor[0] = markerColor;
        MarkerColor[1] = secondMarkerColor;
        IsAverageFrameRange = isAverageFrameRange;
        AverageFrameRangeCount = averageFrameRangeCount;
        ShowFirstCursor = showFirstCursor;
        ShowSecondCursor = showSecondCursor;
        PercentageLabelFontSize = percentageLabelFontSize;
    }

    public static HistogramControlSettings FromString(string settings)
    {
        // Null or whitespace text gives all property defaults. Any other text must be well-formed
        // XML, or XElement.Parse throws.
        if (string.IsNullOrWhiteSpace(settings))
        {
            return new HistogramControlSettings();
        }

        return FromXml(XElement.Parse(settings));
    }

    public string AsString()
    {
        return AsXml().ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// HistogramMin, HistogramMax, ShowCursor, CursorMin, CursorMax and MarkerColor must be
    /// present, because a direct int or bool cast of a missing element throws. A missing
    /// SelectedHost or SelectedRoi casts to null.
    /// </summary>
    internal static HistogramControlSettings FromXml(XElement settingsRoot)
    {
        var isAverageFrameRange = false;
        var averageFrameRangeCount = 30;

        // The averaging pair is read only when IsAverageFrameRange exists, and then
        // AverageFrameRangeCount must exist too. Without them the values are false and 30, which
        // match the property defaults.
        if (settingsRoot.Element("IsAverageFrameRange") != null)
        {
            isAverageFrameRange = (bool)settingsRoot.Element("IsAverageFrameRange");
            averageFrameRangeCount = (int)settingsRoot.Element("AverageFrameRangeCount");
        }

        // Each newer element falls back when absent. A missing ShowFirstCursor copies ShowCursor,
        // so older files keep their single-cursor visibility. Without second-cursor data the
        // second cursor loads as 1000..1500 in LightGreen, not as the initializer values of
        // 1200..1500 in LightBlue.
        return new HistogramControlSettings((string)settingsRoot.Element("SelectedHost"),
                                            (string)settingsRoot.Element("SelectedRoi"),
                                            (bool?)settingsRoot.Element("AutoScaleX") ?? false,
                                            (int)settingsRoot.Element("HistogramMin"),
                                            (int)settingsRoot.Element("HistogramMax"),
                                            (bool)settingsRoot.Element("ShowCursor"),
                                            (int)settingsRoot.Element("CursorMin"),
                                            (int)settingsRoot.Element("CursorMax"),
                                            (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("MarkerColor")),
                                            isAverageFrameRange,
                                            averageFrameRangeCount,
                                            settingsRoot.Element("ShowFirstCursor") != null
                                                ? (bool)settingsRoot.Element("ShowFirstCursor")
                                                : (bool)settingsRoot.Element("ShowCursor"),
                                            settingsRoot.Element("ShowSecondCursor") != null
                                                ? (bool)settingsRoot.Element("ShowSecondCursor")
                                                : false,
                                            settingsRoot.Element("SecondCursorMin") != null
                                                ? (int)settingsRoot.Element("SecondCursorMin")
                                                : 1000,
                                            settingsRoot.Element("SecondCursorMax") != null
                                                ? (int)settingsRoot.Element("SecondCursorMax")
                                                : 1500,
                                            settingsRoot.Element("SecondMarkerColor") != null
                                                ? (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("SecondMarkerColor"))
                                                : Colors.LightGreen,
                                            settingsRoot.Element("PercentageLabelFontSize") != null
                                                ? (int)settingsRoot.Element("PercentageLabelFontSize")
                                                : 20);
    }

    /// <summary>
    /// Writes every value the constructor takes, so FromXml reads it back unchanged. The first
    /// cursor keeps the original element names, and the second uses the Second* names.
    /// </summary>
    internal XElement AsXml()
    {
        return new XElement("HistogramDisplay",
                            new XElement("SelectedHost", SelectedHost),
                            new XElement("SelectedRoi", SelectedRoi),
                            new XElement("AutoScaleX", AutoScaleX),
                            new XElement("HistogramMin", HistogramMin),
                            new XElement("HistogramMax", HistogramMax),
                            new XElement("ShowCursor", ShowCursor),
                            new XElement("CursorMin", CursorMin[0]),
                            new XElement("CursorMax", CursorMax[0]),
                            new XElement("MarkerColor", MarkerColor[0].ToString()),
                            new XElement("IsAverageFrameRange", IsAverageFrameRange),
                            new XElement("AverageFrameRangeCount", AverageFrameRangeCount),
                            new XElement("ShowFirstCursor", ShowFirstCursor),
                            new XElement("ShowSecondCursor", ShowSecondCursor),
                            new XElement("SecondCursorMin", CursorMin[1]),
                            new XElement("SecondCursorMax", CursorMax[1]),
                            new XElement("SecondMarkerColor", MarkerColor[1].ToString()),
                            new XElement("PercentageLabelFontSize", PercentageLabelFontSize));
    }
}

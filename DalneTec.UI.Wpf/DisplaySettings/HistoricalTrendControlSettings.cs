/*
 * Holds the trend chart settings: the display window, Y-axis scaling and per-tag series settings.
 * It hands out fallback series colors from a fixed palette. GetSeriesColor prefers a color stored
 * in SeriesSettings, then a palette color already given to that tag, then the next unused palette
 * entry. The palette bookkeeping is per instance and is not serialized, so default colors depend
 * on the order in which tags are first queried. Conversion to and from text goes through XML, as
 * with the other display settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using DalneTec.Common;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class HistoricalTrendControlSettings
{
    /// <summary>
    /// Defaults to auto-scaled Y with a manual range of 0..2000.
    /// </summary>
    public HistoricalTrendControlSettings() : this(true, 0, 2000) { }

    public HistoricalTrendControlSettings(bool autoScaleY, double minY, double maxY)
    {
        // Sets a one-minute window (0 h, 1 min, 0 s).
        DisplayPeriod = new(0, 1, 0);

        AutoScaleY = autoScaleY;
        MinY = minY;
        MaxY = maxY;
    }

    private static Color[] BuildDefaultPalette()
    {
        return new []
               {
                   Color.FromRgb(131, 177, 78),
                   Color.FromRgb(201, 68, 125),
                   Color.FromRgb(106, 109, 82),
                   Color.FromRgb(216, 185, 45),
                   Color.FromRgb(147, 54, 107),
                   Color.FromRgb(238, 82, 41),
                   Color.FromRgb(140, 79, 139),
                   Color.FromRgb(190, 105, 105),
                   Color.FromRgb(149, 210, 224),
                   Color.FromRgb(130, 183, 146),
                   Colors.Bisque,
                   Colors.Chartreuse,
                   Colors.DarkMagenta,
                   Colors.DarkSlateBlue,
                   Colors.DarkKhaki,
                   Colors.DimGray,
                   Colors.Goldenrod,
                   Colors.Plum,
                   Colors.MediumSeaGreen,
                   Colors.Olive
               };
    }

    /// <summary>
    /// Twenty colors, shared by all instances. Each instance walks through them with its own
    /// _nextPalette, so each starts from the first entry.
    /// </summary>
    private static Color[] DefaultSeriesPalette = BuildDefaultPalette();

    public TimeSpan DisplayPeriod { get; set; }

    public bool AutoScaleY { get; set; }

    public double MinY { get; set; }

    public double MaxY { get; set; }

    /// <summary>
    /// Entries are created only by the setters or by FromXml. A tag with no entry counts as showing
    /// and uses a palette color.
    /// </summary>
    public Dictionary<TagId, HistoricalTrendSeriesSettings> SeriesSettings { get; set; } = new();

    /// <summary>
    /// Remembers which palette color each tag received, so repeated calls return the same color for
    /// that tag.
    /// </summary>
    private Dictionary<TagId, Color> _usedDefaultColors = new();
    private int _nextPalette;

    public void SetSeriesColor(TagId tagId, Color color)
    {
        if (SeriesSettings.ContainsKey(tagId))
        {
            SeriesSettings[tagId].Color = color;
        }
        else
        {
            SeriesSettings.Add(tagId, new HistoricalTrendSeriesSettings(tagId) { Color = color });
        }
    }

    /// <summary>
    /// On a fresh instance, querying tags A and then B returns palette[0] and palette[1], and
    /// querying A again returns palette[0]. An entry whose Color is null falls through to the
    /// palette. A color set later takes precedence, but the palette slot it used stays consumed.
    /// </summary>
    public Color GetSeriesColor(TagId tagId)
    {
        if (SeriesSettings.ContainsKey(tagId))
        {
            if (SeriesSettings[tagId].Color != null)
            {
                return SeriesSettings[tagId].Color.Value;
            }
        }

        if (_usedDefaultColors.ContainsKey(tagId))
        {
            return _usedDefaultColors[tagId];
        }

        // After all 20 entries are handed out, every new tag gets Black. That color is not
        // recorded, so a later call for the same tag returns Black again.
        if (_nextPalette < DefaultSeriesPalette.Length)
        {
            var color = DefaultSeriesPalette[_nextPalette];
            _nextPalette++;

            _usedDefaultColors.Add(tagId, color);
            return color;
        }

        return Colors.Black;
    }

    /// <summary>
    /// A new entry starts with a null Color, so the tag keeps its palette color.
    /// </summary>
    public void SetIsShowing(TagId tagId, bool isShowing)
    {
        if (SeriesSettings.ContainsKey(tagId))
        {
            SeriesSettings[tagId].IsShowing = isShowing;
        }
        else
        {
            SeriesSettings.Add(tagId, new HistoricalTrendSeriesSettings(tagId) { IsShowing = isShowing });
        }
    }

    public bool GetIsShowing(TagId tagId)
    {
        // A missing tag counts as showing, which matches the true default of a new series entry.
        return SeriesSettings.ContainsKey(tagId) is false || SeriesSettings[tagId].IsShowing;
    }

    public static HistoricalTrendControlSettings FromString(string settings)
    {
        if (string.IsNullOrWhiteSpace(settings))
        {
            return new HistoricalTrendControlSettings();
        }

        return FromXml(XElement.Parse(settings));
    }
    
    public string AsString()
    {
        return AsXml().ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// Starts from the default constructor and then overwrites fields. DisplayPeriod, AutoScaleY,
    /// MinY and MaxY must be present, or their casts throw. The TimeSpan cast reads the XML
    /// duration text that AsXml writes.
    /// </summary>
    private static HistoricalTrendControlSettings FromXml(XElement settingsRoot)
    {
        HistoricalTrendControlSettings settings = new();

        settings.DisplayPeriod = (TimeSpan)settingsRoot.Element("DisplayPeriod");
        settings.AutoScaleY = (bool)settingsRoot.Element("AutoScaleY");
        settings.MinY = (double)settingsRoot.Element("MinY");
        settings.MaxY = (double)settingsRoot.Element("MaxY");

        // Descendants finds SeriesSetting elements at any depth. Each one needs an IsShowing
        // attribute, or the cast throws. A repeated Tag makes Add throw ArgumentException.
        foreach (var series in settingsRoot.Descendants("SeriesSetting"))
        {
            var tagString = (string)series.Attribute("Tag");
            var isShowing = (bool)series.Attribute("IsShowing");
            var colorRawValue = series.Attribute("Color");
            // A missing Color attribute becomes null, so that series keeps using the palette.
            var color = colorRawValue == null ? null : (Color?)ColorConverter.ConvertFromString(colorRawValue.Value.ToString());

            // Entries with a blank Tag are skipped rather than stored.
            if (string.IsNullOrWhiteSpace(tagString) is false)
            {
                TagId tagId = TagId.TagIdFromString(tagString);
                settings.SeriesSettings.Add(tagId, new(tagId) { Color = color, IsShowing = isShowing });
            }
        }

        return settings;
    }
    
    /// <summary>
    /// XElement drops the null content, so the Color attribute appears only when a color was set.
    /// FromXml reads its absence back as null.
    /// </summary>
    private XElement AsXml()
    {
        return new XElement("HistoricalTrendDisplay",
                            new XElement("DisplayPeriod", DisplayPeriod),
                            new XElement("AutoScaleY", AutoScaleY),
                            new XElement("MinY", MinY),
                            new XElement("MaxY", MaxY),
                            new XElement("SeriesSettings", SeriesSettings.Select(x => new XElement("SeriesSetting",
                                                                                                     new XAttribute("Tag", x.Key.ToString()),
                                                                                                     x.Value.Color.HasValue ? new XAttribute("Color", x.Value.Color.ToString()) : null,
                                                                                                     new XAttribute("IsShowing", x.Value.IsShowing)))));
    }
}

/*
 * Keeps the display state of a profile line chart (Y range and auto-scaling, five marker
 * positions, per-tag series color and visibility) and converts it to and from an XML string.
 * GetSeriesColor resolves a color in order: an explicit color in SeriesSettings, then a palette
 * color this instance already gave the tag, then the next unused entry of a shared 20-color
 * palette, then Black. Palette assignments live only in a private dictionary that AsXml never
 * writes, so after a reload tags are colored in the order they are first queried. ShowAnnotation
 * is not serialized, and FromXml always sets it true.
 */
using DalneTec.Common;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Linq;
using System.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class ProfileLineControlSettings
{
    public ProfileLineControlSettings() : this(true, 0, 2000, 1, true)
    {
    }

    private static Color[] BuildDefaultPalette()
    {
        return new[] {Color.FromRgb(131, 177,   78), 
                      Color.FromRgb(201,  68,  125), 
                      Color.FromRgb(106, 109,  82), 
                      Color.FromRgb(216, 185,  45), 
                      Color.FromRgb(147,  54,  107), 
                      Color.FromRgb(238,  82,  41), 
                      Color.FromRgb(140,  79,  139), 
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
    /// Every marker position starts at -1, the same value FromXml uses when the marker elements are
    /// absent.
    /// </summary>
    public ProfileLineControlSettings(bool autoScaleY, double minY, double maxY, int markerCount, bool showAnnotation)
    {
        AutoScaleY = autoScaleY;
        MinY = minY;
        MaxY = maxY;
        MarkerCount = markerCount;
        ShowAnnotation = showAnnotation;
        Marker1XAxis = -1;
        Marker2XAxis = -1;
        Marker3XAxis = -1;
        Marker4XAxis = -1;
        Marker5XAxis = -1;
    }

    /// <summary>
    /// Shared by all instances and never modified. Each instance walks it with its own _nextPalette
    /// index.
    /// </summary>
    private static Color[] DefaultSeriesPalette = BuildDefaultPalette();

    private Dictionary<TagId, ProfileSeriesSettings> _seriesSettings = new();
    /// <summary>
    /// Remembers the palette color each tag received, so repeated GetSeriesColor calls for a tag
    /// return the same color.
    /// </summary>
    private Dictionary<TagId, Color> _usedDefaultColors = new();
    
    public bool AutoScaleY { get; set; }
    public double MinY { get; set; }
    public double MaxY { get; set; }
    public int MarkerCount { get; set; }
    public int Marker1XAxis { get; set; }
    public int Marker2XAxis { get; set; }
    public int Marker3XAxis { get; set; }
    public int Marker4XAxis { get; set; }
    public int Marker5XAxis { get; set; }
    public bool ShowAnnotation { get; set; }

    /// <summary>
    /// Replacing the dictionary drops explicit colors and visibility, but keeps palette colors
    /// already handed out in _usedDefaultColors.
    /// </summary>
    public Dictionary<TagId, ProfileSeriesSettings> SeriesSettings
    {
        get { return _seriesSettings; }
        set { _seriesSettings = value; }
    }

    int _nextPalette;
    
    /// <summary>
    /// Creates an entry when the tag has none. The new entry starts shown, because
    /// ProfileSeriesSettings sets IsShowing true.
    /// </summary>
    public void SetSeriesColor(TagId tagId, Color color)
    {
        if (_seriesSettings.ContainsKey(tagId))     
            _seriesSettings[tagId].Color = color;
        else
          _seriesSettings.Add(tagId, new ProfileSeriesSettings(tagId) { Color = color });
    }

    /// <summary>
    /// Example: on a fresh instance, querying tags A, B, A with no explicit colors returns palette
    /// entries 0, 1, 0, and the 21st distinct such tag gets Black. An entry that exists but has no
    /// color falls through to the palette.
    /// </summary>
    public Color GetSeriesColor(TagId tagId)
    {
        if(_seriesSettings.ContainsKey(tagId))
        {
            if (_seriesSettings[tagId].Color.HasValue)
                return _seriesSettings[tagId].Color.Value;
        }
        
        if (_usedDefaultColors.ContainsKey(tagId))
            return _usedDefaultColors[tagId];

        if(_nextPalette < DefaultSeriesPalette.Length)
        {
            var color = DefaultSeriesPalette[_nextPalette];
            _nextPalette++;
            _usedDefaultColors.Add(tagId, color);
            return color;
        }

        return Colors.Black;
    }

    /// <summary>
    /// Like SetSeriesColor, this adds an entry when the tag has none. That entry has no color, so
    /// GetSeriesColor still uses the palette for it.
    /// </summary>
    public void SetIsShowing(TagId tagId, bool isShowing)
    {
        if (_seriesSettings.ContainsKey(tagId))
            _seriesSettings[tagId].IsShowing = isShowing;
        else
            _seriesSettings.Add(tagId, new ProfileSeriesSettings(tagId) { IsShowing = isShowing });
    }

    public bool GetIsShowing(TagId tagId)
    {
        return !_seriesSettings.ContainsKey(tagId) || _seriesSettings[tagId].IsShowing;
    }

    public static ProfileLineControlSettings FromString(string settings)
    {
        // Null, empty or whitespace input gives the default settings. Any other text must be
        // well-formed XML, or XElement.Parse throws.
        if (string.IsNullOrWhiteSpace(settings))
            return new ProfileLineControlSettings();

        var roiRoot = XElement.Parse(settings);
        return FromXml(roiRoot);
    }

    public string AsString()
    {
        return AsXml().ToString(SaveOptions.DisableFormatting);
    }

    internal static ProfileLineControlSettings FromXml(XElement settingsRoot)
    {
        // A missing AutoScaleY gives false here, while the parameterless constructor uses true.
        bool autoScaleY = settingsRoot.Element("AutoScaleY") == null ? false : (bool)settingsRoot.Element("AutoScaleY");
        double minY = settingsRoot.Element("MinY") == null ? 0 : (double)settingsRoot.Element("MinY");
        double maxY = settingsRoot.Element("MaxY") == null ? 2000 : (double)settingsRoot.Element("MaxY");
        int markerCount = 1;
        int marker1XAxis = -1, marker2XAxis = -1, marker3XAxis = -1, marker4XAxis = -1, marker5XAxis = -1;
        // Once MarkerCount is present, all five MarkerNXAxis elements must be present too, because
        // the non-nullable int casts throw on a missing element.
        if (settingsRoot.Element("MarkerCount") != null)
        {
            markerCount = (int)settingsRoot.Element("MarkerCount");
            marker1XAxis = (int)settingsRoot.Element("Marker1XAxis");
            marker2XAxis = (int)settingsRoot.Element("Marker2XAxis");
            marker3XAxis = (int)settingsRoot.Element("Marker3XAxis");
            marker4XAxis = (int)settingsRoot.Element("Marker4XAxis");
            marker5XAxis = (int)settingsRoot.Element("Marker5XAxis");
        }

        ProfileLineControlSettings settings = new ProfileLineControlSettings(autoScaleY, minY, maxY, markerCount, true);
        settings.Marker1XAxis = marker1XAxis;
        settings.Marker2XAxis = marker2XAxis;
        settings.Marker3XAxis = marker3XAxis;
        settings.Marker4XAxis = marker4XAxis;
        settings.Marker5XAxis = marker5XAxis;

        // Descendants finds SeriesSetting elements at any depth, not only under SeriesSettings.
        // IsShowing is required, since the bool cast throws without it. Color is optional and
        // parsed by ColorConverter. Entries with a blank Tag are skipped, and a repeated tag makes
        // Dictionary.Add throw.
        foreach (var setting in settingsRoot.Descendants("SeriesSetting"))
        {
            string tagString = (string)setting.Attribute("Tag");
            bool isShowing = (bool)setting.Attribute("IsShowing");
            Color? color = setting.Attribute("Color") == null ? null : (Color?)ColorConverter.ConvertFromString(setting.Attribute("Color").Value.ToString());
            if (!string.IsNullOrWhiteSpace(tagString))
            {
                var tagId = TagId.TagIdFromString(tagString);
                settings.SeriesSettings.Add(tagId, new ProfileSeriesSettings(tagId) { Color = color, IsShowing = isShowing });
            }
        }

        return settings;
    }

    internal XElement AsXml()
    {
        // A series without a color gets no Color attribute, because XElement ignores null content.
        // A set color is written by Color.ToString as a #AARRGGBB string, which ColorConverter
        // parses back in FromXml.
        return new XElement("ProfileLineDisplay",
            new XElement("AutoScaleY", AutoScaleY),
            new XElement("MinY", MinY),
            new XElement("MaxY", MaxY),
            new XElement("MarkerCount", MarkerCount),
            new XElement("Marker1XAxis", Marker1XAxis),
            new XElement("Marker2XAxis", Marker2XAxis),
            new XElement("Marker3XAxis", Marker3XAxis),
            new XElement("Marker4XAxis", Marker4XAxis),
            new XElement("Marker5XAxis", Marker5XAxis),
            new XElement("SeriesSettings", from x in _seriesSettings
                                           select new XElement("SeriesSetting",
                                               new XAttribute("Tag", x.Key.ToString()),
                                               x.Value.Color.HasValue ? new XAttribute("Color", x.Value.Color.ToString()) : null,
                                               new XAttribute("IsShowing", x.Value.IsShowing)
                                               )
                                           )
            );
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using DalneTec.Common;

namespace DalneTec.UI.Wpf.DisplaySettings
{
    /// <summary>
    /// Settings for a trend display
    /// </summary>
    public class TrendControlSettings
    {
        /// <summary>
        /// Creates settings instance with default values used at startup
        /// </summary>
        public TrendControlSettings() : this(new TimeSpan(0, 1, 0), true, 0, 2000, new List<TagId>())
        {

        }

        /// <summary>
        /// Creates settings instance for trend display
        /// </summary>
        /// <param name="displayPeriod">Width of time axis</param>
        /// <param name="autoScaleY">Enable auto scale in Y-Axis</param>
        /// <param name="minY">Minimum Y-Axis value</param>
        /// <param name="maxY">Maximum Y-Axis value</param>
        /// <param name="selectedTagIds">IDs of all selected tags</param>
        public TrendControlSettings(TimeSpan displayPeriod, bool autoScaleY,
            double minY, double maxY, List<TagId> selectedTagIds)
        {
            // Defaults are a one-minute period, auto-scaled Y with a 0 to 2000 range, and no
            // selected tags. MinY is not checked against MaxY.
            DisplayPeriod = displayPeriod;
            AutoScaleY = autoScaleY;
            MinY = minY;
            MaxY = maxY;
            SelectedTagIds = selectedTagIds;
        }

        /// <summary>
        /// Time to divide x-axis into
        /// </summary>
        public TimeSpan DisplayPeriod { get; set; }

        /// <summary>
        /// Use auto-scale mode for Y-axis
        /// </summary>
        public bool AutoScaleY { get; set; }

        /// <summary>
        /// Minimum Y value for trend display
        /// </summary>
        public double MinY { get; set; }

        /// <summary>
        /// Maximum Y value for trend display
        /// </summary>
        public double MaxY { get; set; }

        /// <summary>
        /// IDs of the tags to be displayed.
        /// </summary>
        public List<TagId> SelectedTagIds { get; set; }

        /// <summary>
        /// The settings related to each tag
        /// </summary>
        public Dictionary<TagId, TrendSeriesSettings> SeriesSettings
        {
            // The setter replaces the whole dictionary, but colours already handed out from the
            // palette stay in their separate map.
            get => _seriesSettings;
            set => _seriesSettings = value;
        }

        private Dictionary<TagId, TrendSeriesSettings> _seriesSettings = new Dictionary<TagId, TrendSeriesSettings>();

        /// <summary>
        /// Colors to use with the series when a color has not been explicitly assigned.
        /// </summary>
        private static Color[] BuildDefaultPalette()
        {
            // Start with a series of complimentary colors plotted around the color wheel, from:
            // http://paletton.com/#uid=10u0u0kllllaFw0g0qFqFg0w0aF
            var colors = new[]
            {
                Color.FromRgb(131, 177,  78),
                Color.FromRgb(201,  68, 125),
                Color.FromRgb(106, 109,  82),
                Color.FromRgb(216, 185,  45),
                Color.FromRgb(147,  54, 107),
                Color.FromRgb(238,  82,  41),
                Color.FromRgb(140,  79, 139),
                Color.FromRgb(190, 105, 105),
                Color.FromRgb(149, 210, 224),
                Color.FromRgb(130, 183, 146),
            };

            // Now fill out a bunch more colors using that look nice together and offer
            // increased contrast with those colors.
            var altColors = new[]
            {
                Colors.Bisque,
                Colors.Chartreuse,
                Colors.DarkMagenta,
                Colors.DarkSlateBlue,
                Colors.DarkKhaki,
                Colors.DimGray,
                Colors.Goldenrod,
                Colors.Plum,
                Colors.MediumSeaGreen,
                Colors.Olive,
            };

            // This gives 20 colours: the ten RGB colours first, then the ten named ones, so the
            // first series always receives RGB(131, 177, 78).
            return colors.Concat(altColors).ToArray();
        }

        /// <summary>
        /// The palette is shared by all instances, but the position in it is kept per instance, so
        /// each trend starts again from the first colour.
        /// </summary>
        private static Color[] DefaultSeriesPalette = BuildDefaultPalette();
        private int _nextPalette;
        private Dictionary<TagId, Color> _usedDefaultColors = new Dictionary<TagId, Color>();

        /// <summary>
        /// Get the configured series color.
        /// </summary>
        /// <param name="tagId">ID of the tag to lookup color for.</param>
        public Color GetSeriesColor(TagId tagId)
        {
            // An explicit colour in the series settings always wins over any default colour handed
            // out earlier.
            if (_seriesSettings.ContainsKey(tagId))
            {
                if (_seriesSettings[tagId].Color.HasValue)
                    return _seriesSettings[tagId].Color.Value;
            }

            // A tag keeps the same default colour on every call instead of using up a new palette
            // slot.
            if (_usedDefaultColors.ContainsKey(tagId))
                return _usedDefaultColors[tagId];

            // Each tag with no colour of its own takes the next slot. Assigned defaults are not
            // saved, so after a reload they are assigned again in request order.
            if (_nextPalette < DefaultSeriesPalette.Length)
            {
                var newColor = DefaultSeriesPalette[_nextPalette];
                _nextPalette++;
                _usedDefaultColors.Add(tagId, newColor);
                return newColor;
            }

            // From the 21st tag with no colour of its own, every tag draws black, and these tags
            // are not recorded.
            return Colors.Black;
        }

        /// <summary>
        /// Set the color to use for a tag.
        /// </summary>
        /// <param name="tagId">ID of the tag to set color for</param>
        /// <param name="color">Value of the color to set</param>
        public void SetSeriesColor(TagId tagId, Color color)
        {
            // Setting the colour of a new tag creates its entry with IsShowing true, as set by the
            // TrendSeriesSettings constructor.
            if (_seriesSettings.ContainsKey(tagId))
                _seriesSettings[tagId].Color = color;
            else
                _seriesSettings.Add(tagId, new TrendSeriesSettings(tagId) { Color = color });
        }

        /// <summary>
        /// Set a value showing whether or not a tag is being displayed.
        /// </summary>
        /// <param name="tagId">ID of the tag to be set</param>
        /// <param name="isShowing">Value indicating status</param>
        public void SetIsShowing(TagId tagId, bool isShowing)
        {
            // A new entry created here has no colour, so GetSeriesColor still uses the default
            // palette for it.
            if (_seriesSettings.ContainsKey(tagId))
                _seriesSettings[tagId].IsShowing = isShowing;
            else
                _seriesSettings.Add(tagId, new TrendSeriesSettings(tagId) { IsShowing = isShowing });
        }

        /// <summary>
        /// Gets a value indicating whether the specified tag should be displayed or not.
        /// </summary>
        /// <param name="tagId">ID of the tag to check</param>
        /// <returns></returns>
        public bool GetIsShowing(TagId tagId)
        {
            // Tags with no entry count as shown; only an explicit false hides a series.
            return _seriesSettings.ContainsKey(tagId) == false || _seriesSettings[tagId].IsShowing;
        }

        /// <summary>
        /// Creates new settings instance from given settings definition
        /// </summary>
        /// <param name="settings">Settings string to retrieve setting values from</param>
        /// <returns>Settings instance filled with values from settings</returns>
        public static TrendControlSettings FromString(string settings)
        {
            // Null, empty or whitespace text gives defaults; any other text must be well-formed
            // XML.
            if (string.IsNullOrWhiteSpace(settings))
                return new TrendControlSettings();

            return FromXml(XElement.Parse(settings));
        }

        /// <summary>
        /// Gets settings are string representing settings values.
        /// </summary>
        /// <returns>Settings as string</returns>
        public string AsString()
        {
            // Output is a single line with no indentation; FromString parses it back.
            return AsXml().ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Instance from xml
        /// </summary>
        /// <param name="settingsRoot">The xml element to be parsed</param>
        /// <returns>Instance corresponding to given xml</returns>
        private static TrendControlSettings FromXml(XElement settingsRoot)
        {
            // Scalar elements are required: each explicit cast throws when its element is missing
            // or malformed. DisplayPeriod uses the XML duration form, for example "PT1M" for one
            // minute.
            var settings = new TrendControlSettings();
            settings.DisplayPeriod = (TimeSpan)settingsRoot.Element("DisplayPeriod");
            settings.AutoScaleY = (bool)settingsRoot.Element("AutoScaleY");
            settings.MinY = (double)(double)settingsRoot.Element("MinY");
            settings.MaxY = (double)(double)settingsRoot.Element("MaxY");

            // Without SelectedTagIds the default empty list is kept; every child element is read
            // as a tag, whatever its name.
            var selectedTags = settingsRoot.Element("SelectedTagIds");
            if (selectedTags != null)
                settings.SelectedTagIds = selectedTags.Elements().Select(x => TagId.TagIdFromString((string)x)).ToList();

            // Descendants finds SeriesSetting elements at any depth, not only under
            // SeriesSettings.
            foreach (var seriesSetting in settingsRoot.Descendants("SeriesSetting"))
            {
                var tagString = (string)seriesSetting.Attribute("Tag");
                // IsShowing is required on every entry; Color is optional and, when absent, leaves
                // the series on the default palette.
                var isShowing = (bool)seriesSetting.Attribute("IsShowing");
                var colorString = seriesSetting.Attribute("Color");
                var color = colorString == null
                    ? (Color?)null
                    : (Color?)ColorConverter.ConvertFromString(colorString.Value.ToString());

                // Entries with a blank Tag are skipped. A repeated tag makes Dictionary.Add throw,
                // so the whole load fails.
                if (string.IsNullOrWhiteSpace(tagString) == false)
                {
                    var tagId = TagId.TagIdFromString(tagString);
                    settings.SeriesSettings.Add(tagId, new TrendSeriesSettings(tagId)
                    {
                        Color = color,
                        IsShowing = isShowing
                    });
                }
            }

            // Default colours are not restored, so the palette position starts again at zero for
            // the loaded instance.
            return settings;
        }

        /// <summary>
        /// Converts settings to xml
        /// </summary>
        /// <returns>The xml corresponding to settings</returns>
        private XElement AsXml()
        {
            // DisplayPeriod is written in the XML duration form that the TimeSpan cast reads back.
            // SelectedTagIds must not be null here, or the query throws.
            return new XElement("TrendDisplay",
                new XElement("DisplayPeriod", DisplayPeriod),
                new XElement("AutoScaleY", AutoScaleY),
                new XElement("MinY", MinY),
                new XElement("MaxY", MaxY),

                new XElement("SelectedTagIds",
                    from x in SelectedTagIds
                    select new XElement("TagId", x.ToString())
                    ),

                new XElement("SeriesSettings",
                    from x in _seriesSettings
                    select new XElement("SeriesSetting",
                        new XAttribute("Tag", x.Key.ToString()),
                        (x.Value.Color != null) ? new XAttribute("Color", x.Value.Color.ToString()) : null,
                        new XAttribute("IsShowing", x.Value.IsShowing)
                        )
                    )
            );
        }
    }

    /// <summary>
    /// Settings related to a trend series
    /// </summary>
    public class TrendSeriesSettings
    {
        /// <summary>
        /// Create an instance of the settings
        /// </summary>
        /// <param name="tagId">ID of the tag that this is a setting for</param>
        public TrendSeriesSettings(TagId tagId)
        {
            // New series settings count as shown with no colour until one is set.
            TagId = tagId;
            IsShowing = true;
        }

        /// <summary>
        /// The ID of the tag that the settings are defined for
        /// </summary>
        public TagId TagId { get; set; }

        /// <summary>
        /// The line color to draw for the tag
        /// </summary>
        public Color? Color { get; set; }

        /// <summary>
        /// A value that determines if the tag should be displayed
        /// </summary>
        public bool IsShowing { get; set; }
    }
}

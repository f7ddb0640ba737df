/*
 * Stores the selected tags and rounding precision for the live grid as a single-line XML string.
 * Blank input gives an empty tag list with one decimal digit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DalneTec.Common;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class LiveGridControlSettings
{
    /// <summary>
    /// Passes a new empty list, so SelectedTagIds is never null after default construction.
    /// </summary>
    public LiveGridControlSettings() : this(new()) { }
    
    public List<TagId> SelectedTagIds { get; set; }

    /// <summary>Gets or sets number of decimal places to round column data to.</summary>
    public int RoundDigits { get; set; } = 1;

    public LiveGridControlSettings(List<TagId> selectedTagIds)
    {
        SelectedTagIds = selectedTagIds;
    }

    public string AsString()
    {
        return AsXml().ToString(SaveOptions.DisableFormatting);
    }

    internal XElement AsXml()
    {
        return new XElement("LiveGridControl",
                            new XElement("SelectedTagIds", SelectedTagIds.Select(x => new XElement("TagId", x.ToString()))),
                            new XElement("RoundDigits", RoundDigits));
    }

    public static LiveGridControlSettings FromString(string settings)
    {
        if (string.IsNullOrWhiteSpace(settings))
        {
            return new();
        }

        return FromXml(XElement.Parse(settings));
    }

    /// <summary>
    /// SelectedTagIds must be present, since Elements() is called on it directly. Every child
    /// element is parsed as a tag whatever its name. A missing RoundDigits gives 1.
    /// </summary>
    internal static LiveGridControlSettings FromXml(XElement settingsRoot)
    {
        return new LiveGridControlSettings()
        {
            SelectedTagIds = settingsRoot.Element("SelectedTagIds").Elements().Select(x => TagId.TagIdFromString((string)x)).ToList(),
            RoundDigits = settingsRoot.Element("RoundDigits") != null ? (int)settingsRoot.Element("RoundDigits") : 1
        };
    }
}

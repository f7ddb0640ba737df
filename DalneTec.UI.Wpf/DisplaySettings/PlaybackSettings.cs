/*
 * Holds playback options (frame integration, above and below filtering, whether ROI, palette and
 * slag results from the file are loaded, frame-rate, emissivity and background-temperature
 * overrides, time display) and converts them to and from XML. AsXml writes each property as a
 * child of a PlaybackSettings element, nesting the four filter values in ImageFiltering. FromXml
 * reads the same children from the element it is given and falls back element by element, so files
 * that lack newer elements still load. Those fallbacks differ in places from the property
 * initializers used by the parameterless constructor.
 */
using System;
using System.Xml.Linq;
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class PlaybackSettings
{
    public PlaybackSettings()
    {
    }

    public PlaybackSettings(bool isImageIntegrated, ushort integrationFrames, bool isFilterAbove, int filterAbove, bool isFilterBelow, int filterBelow, bool loadFileRoiSettings, bool loadFilePaletteSettings, bool adjustFrameRate, double frameRate, bool adjustEmissivity, double emissivity, bool adjustBgTemp, float backgroundTemp, DisplayTime displayTime, bool loadSteelSlagResults)
    {
        IsImageIntegrated = isImageIntegrated;
        IntegrationFrames = integrationFrames;
        IsFilterAbove = isFilterAbove;
        FilterAbove = filterAbove;
        IsFilterBelow = isFilterBelow;
        FilterBelow = filterBelow;
        LoadFileRoiSettings = loadFileRoiSettings;
        LoadFilePaletteSettings = loadFilePaletteSettings;
        AdjustFrameRate = adjustFrameRate;
        FrameRate = frameRate;
        AdjustEmissivity = adjustEmissivity;
        Emissivity = emissivity;
        AdjustBgTemp = adjustBgTemp;
        BackgroundTemp = backgroundTemp;
        DisplayTime = displayTime;
        LoadSteelSlagResults = loadSteelSlagResults;
    }

    /// <summary>
    /// Initializer defaults apply only to the parameterless constructor. FromXml supplies its own
    /// fallbacks, e.g. IntegrationFrames becomes 0, not 2, when its element is missing.
    /// </summary>
    public ushort IntegrationFrames { get; set; } = 2;
    public int FilterAbove { get; set; } = 1500;
    public int FilterBelow { get; set; } = 500;

    public bool LoadFileRoiSettings { get; set; } = true;
    public bool LoadFilePaletteSettings { get; set; } = true;
    public double FrameRate { get; set; } = 30;
    public double Emissivity { get; set; } = 1;
    public float BackgroundTemp { get; set; } = 35;
    public DisplayTime DisplayTime { get; set; } = DisplayTime.Real;

    public bool LoadSteelSlagResults { get; set; } = true;

    public bool IsImageIntegrated { get; set; }
    public bool IsFilterAbove { get; set; }
    public bool IsFilterBelow { get; set; }

    public bool AdjustFrameRate { get; set; }
    public bool AdjustEmissivity { get; set; }
    public bool AdjustBgTemp { get; set; }

    internal static PlaybackSettings FromXml(XElement recordingRoot)
    {
        //before adding new item in this class, must check old version file still work need to add ?? 0 for new item
        var isFilterAbove = false;
        var filterAbove = 1500;
        var isFilterBelow = false;
        var filterBelow = 500;
        // The filter fallbacks depend on whether ImageFiltering exists. With no ImageFiltering
        // element the limits stay 1500 and 500, but inside an existing ImageFiltering a missing
        // FilterAbove or FilterBelow gives 0.
        var imageFiltering = recordingRoot.Element("ImageFiltering");
        if (imageFiltering != null)
        {
            isFilterAbove = (bool?)imageFiltering.Element("IsFilterAbove") ?? false;
            filterAbove = (int?)imageFiltering.Element("FilterAbove") ?? 0;
            isFilterBelow = (bool?)imageFiltering.Element("IsFilterBelow") ?? false;
            filterBelow = (int?)imageFiltering.Element("FilterBelow") ?? 0;
        }
        var displayTime = DisplayTime.Real;
        var displayTimeElement = recordingRoot.Element("DisplayTime");
        // A present DisplayTime is parsed case-sensitively by enum name, which matches the name
        // AsXml writes. When the parse fails, TryParse sets displayTime to the enum's zero value
        // rather than keeping Real.
        if (displayTimeElement != null)
            Enum.TryParse(displayTimeElement.Value, out displayTime);

        bool loadFileRoiSettings = true, loadFilePaletteSettings = true;
        var loadFileRoiSettingsElement = recordingRoot.Element("LoadFileRoiSettings");
        // The palette flag is read only when LoadFileRoiSettings exists. With neither element both
        // flags stay true, but with the ROI element and no palette element the palette flag
        // becomes false. The plain bool cast is used because the element's presence was just
        // checked.
        if (loadFileRoiSettingsElement != null)
        {
            loadFileRoiSettings = (bool)loadFileRoiSettingsElement;
            loadFilePaletteSettings = (bool?)recordingRoot.Element("LoadFilePaletteSettings") ?? false;
        }
        // Missing flags fall back one by one: slag results to true, integration to false.
        // IntegrationFrames is read as an int and narrowed to ushort.
        var loadSteelSlagResults = (bool?)recordingRoot.Element("LoadSteelSlagResults") ?? true;
        var isImageIntegrated = (bool?)recordingRoot.Element("IsImageIntegrated") ?? false;
        var integrationFrames = (ushort)((int?)recordingRoot.Element("IntegrationFrames") ?? 0);

        // A file without an Emissivity element gets 1, the property default, as 0 is no valid
        // emissivity. FrameRate and BackgroundTemp default to 0, not 30 and 35.
        return new PlaybackSettings(isImageIntegrated, integrationFrames, isFilterAbove, filterAbove, isFilterBelow, filterBelow, loadFileRoiSettings, loadFilePaletteSettings,
           (bool?)recordingRoot.Element("AdjustFrameRate") ?? false, (double?)recordingRoot.Element("FrameRate") ?? 0d, (bool?)recordingRoot.Element("AdjustEmissivity") ?? false, (double?)recordingRoot.Element("Emissivity") ?? 1d, (bool?)recordingRoot.Element("AdjustBgTemp") ?? false, (float?)recordingRoot.Element("BackgroundTemp") ?? 0.0f, displayTime, loadSteelSlagResults);
    }

    internal XElement AsXml()
    {
        // Values go through XElement's content conversion, so bools, numbers and the enum name
        // come out in forms the casts in FromXml read back. ImageFiltering must stay nested,
        // because FromXml looks for the four filter values only there.
        return new XElement("PlaybackSettings",
            new XElement("IsImageIntegrated", IsImageIntegrated),
            new XElement("IntegrationFrames", IntegrationFrames),

            new XElement("ImageFiltering",
                new XElement("IsFilterAbove", IsFilterAbove),
                new XElement("FilterAbove", FilterAbove),
                new XElement("IsFilterBelow", IsFilterBelow),
                new XElement("FilterBelow", FilterBelow)
            ),

            new XElement("LoadFileRoiSettings", LoadFileRoiSettings),
            new XElement("LoadFilePaletteSettings", LoadFilePaletteSettings),
            new XElement("AdjustFrameRate", AdjustFrameRate),
            new XElement("FrameRate", FrameRate),
            new XElement("AdjustEmissivity", AdjustEmissivity),
            new XElement("Emissivity", Emissivity),
            new XElement("AdjustBgTemp", AdjustBgTemp),
            new XElement("BackgroundTemp", BackgroundTemp),
            new XElement("DisplayTime", DisplayTime),
            new XElement("LoadSteelSlagResults", LoadSteelSlagResults)
        );
    }
}

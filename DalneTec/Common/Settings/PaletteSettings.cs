/*
 * Holds an image's palette settings and turns them to and from XML. AsXml writes the values named
 * in ElementPairs under a PaletteSettings element and then adds the five isotherms as child
 * elements Isotherm1 to Isotherm5. FromXml starts from a default-constructed object, reads the
 * same pairs back and then looks up each isotherm child. PaletteRangeMin and PaletteRangeMax are
 * second names for the same two stored values, so either name reads and writes one field.
 */
using System.Xml.Linq;
using DalneTec.Common.Enumerations;
using DalneTec.Processors.ProcessControl;

namespace DalneTec.Common.Settings;

/// <summary>
/// The palette an image is painted with: its range in degrees C (fixed or automatic), the
/// palette number, inversion, the split levels and five isotherm bands.
/// </summary>
public class PaletteSettings
{
    /// <summary>
    /// Each pair couples an XML element name with the name of the property it stands for. A value
    /// added to the XML must be listed here. The isotherms stay out of the list because they are
    /// written as nested elements of their own.
    /// </summary>
    private static readonly ElementPair[] ElementPairs =
    {
        new ElementPair("PaletteState", "PaletteState"),
        new ElementPair("Min", "PaletteRangeMinC"),
        new ElementPair("Max", "PaletteRangeMaxC"),
        new ElementPair("Palette", "SelectedPalette"),
        new ElementPair("Inverted", "IsPaletteInverted"),
        new ElementPair("SplitTop", "SplitTopLevel"),
        new ElementPair("SplitMid", "SplitMidLevel"),
        new ElementPair("RangeOffsetdK", "RangeOffsetdK"),
        new ElementPair("RangeRelativeValues", "RangeRelativeValues")
    };

    /// <summary>
    /// Defaults are manual state, a range of 0 to 1000, palette 0, not inverted, both split levels
    /// 0 and five new isotherms. RangeOffsetdK and RangeRelativeValues are left at 0 and false.
    /// </summary>
    public PaletteSettings()
        : this(PaletteState.Manual, 0, 1000, 0, false, 0, 0, new IsothermColorSettings(), new IsothermColorSettings(),
            new IsothermColorSettings(), new IsothermColorSettings(), new IsothermColorSettings())
    {
    }

    public PaletteSettings(PaletteState paletteState, int paletteRangeMinC, int paletteRangeMaxC, int selectedPalette,
        bool isPaletteInverted, int splitTopLevel, int splitMidLevel, IsothermColorSettings isothermColor1,
        IsothermColorSettings isothermColor2, IsothermColorSettings isothermColor3, IsothermColorSettings isothermColor4,
        IsothermColorSettings isothermColor5)
    {
        PaletteState = paletteState;
        PaletteRangeMinC = paletteRangeMinC;
        PaletteRangeMaxC = paletteRangeMaxC;
        SelectedPalette = selectedPalette;
        IsPaletteInverted = isPaletteInverted;
        SplitTopLevel = splitTopLevel;
        SplitMidLevel = splitMidLevel;
        IsothermColor1 = isothermColor1;
        IsothermColor2 = isothermColor2;
        IsothermColor3 = isothermColor3;
        IsothermColor4 = isothermColor4;
        IsothermColor5 = isothermColor5;
    }

    public PaletteState PaletteState { get; set; }
    public int PaletteRangeMinC { get; set; }
    public int PaletteRangeMaxC { get; set; }
    /// <summary>
    /// This is an alias: setting PaletteRangeMin to 20 leaves PaletteRangeMinC at 20 too, and the
    /// XML holds only the C value.
    /// </summary>
    public int PaletteRangeMin
    {
        get => PaletteRangeMinC;
        set => PaletteRangeMinC = value;
    }

    public int PaletteRangeMax
    {
        get => PaletteRangeMaxC;
        set => PaletteRangeMaxC = value;
    }

    public int SelectedPalette { get; set; }
    public bool IsPaletteInverted { get; set; }
    public int SplitTopLevel { get; set; }
    public int SplitMidLevel { get; set; }
    public ushort RangeOffsetdK { get; set; }
    public bool RangeRelativeValues { get; set; }
    public IsothermColorSettings IsothermColor1 { get; set; }
    public IsothermColorSettings IsothermColor2 { get; set; }
    public IsothermColorSettings IsothermColor3 { get; set; }
    public IsothermColorSettings IsothermColor4 { get; set; }
    public IsothermColorSettings IsothermColor5 { get; set; }

    public XElement AsXml()
    {
        var element = ElementPair.GetElementFromPairList(this, ElementPairs, "PaletteSettings");
        // FromXml looks each isotherm up by element name, so the order of these children does not
        // matter to it.
        element.Add(IsothermColor1.AsXml("Isotherm1"), IsothermColor2.AsXml("Isotherm2"), IsothermColor3.AsXml("Isotherm3"),
            IsothermColor4.AsXml("Isotherm4"), IsothermColor5.AsXml("Isotherm5"));
        return element;
    }

    /// <summary>
    /// Values missing from the XML keep their defaults.
    /// </summary>
    public static PaletteSettings FromXml(XElement element)
    {
        var settings = new PaletteSettings();
        // A null element skips all reading and returns the defaults unchanged.
        if (element != null)
        {
            ElementPair.SetPropertiesFromPairList(settings, ElementPairs, element);
            settings.IsothermColor1 = IsothermColorSettings.FromXml(element.Element("Isotherm1"));
            settings.IsothermColor2 = IsothermColorSettings.FromXml(element.Element("Isotherm2"));
            settings.IsothermColor3 = IsothermColorSettings.FromXml(element.Element("Isotherm3"));
            settings.IsothermColor4 = IsothermColorSettings.FromXml(element.Element("Isotherm4"));
            settings.IsothermColor5 = IsothermColorSettings.FromXml(element.Element("Isotherm5"));
        }
        return settings;
    }
}

/*
 * Stores which analysis values are shown (max, mean, min, alarms, emissivity, background and level
 * temperature percent) and saves them as a one-line AnalysisSettings XML element. A blank string
 * or a null element yields the property defaults, which are all true except the level temperature
 * percent.
 */
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class AnalysisSettings
{
    public bool ShowMax { get; set; } = true;
    public bool ShowMean { get; set; } = true;
    public bool ShowMin { get; set; } = true;
    public bool ShowAlarms { get; set; } = true;
    public bool ShowEmissivity { get; set; } = true;
    public bool ShowBackground { get; set; } = true;
    public bool ShowLevelTemperaturePercent { get; set; } = false;

    public static AnalysisSettings FromString(string settings)
    {
        if (string.IsNullOrWhiteSpace(settings))
        {
            return new AnalysisSettings();
        }
        return FromXml(XElement.Parse(settings));
    }

    public string AsString() => AsXml().ToString(SaveOptions.DisableFormatting);

    internal static AnalysisSettings FromXml(XElement tableRoot)
    {
        AnalysisSettings settings = new();
        if (tableRoot is not null)
        {
            // A child that is absent here reads as false, not as its property default, so an
            // element holding only ShowMax=true gives ShowMax true and every other flag false.
            settings.ShowMax = (bool?)tableRoot.Element("ShowMax") ?? false;
            settings.ShowMean = (bool?)tableRoot.Element("ShowMean") ?? false;
            settings.ShowMin = (bool?)tableRoot.Element("ShowMin") ?? false;
            settings.ShowAlarms = (bool?)tableRoot.Element("ShowAlarms") ?? false;
            settings.ShowEmissivity = (bool?)tableRoot.Element("ShowEmissivity") ?? false;
            settings.ShowBackground = (bool?)tableRoot.Element("ShowBackground") ?? false;
            settings.ShowLevelTemperaturePercent = (bool?)tableRoot.Element("ShowLevelTemperaturePercent") ?? false;   
        }
        return settings;
    }

    internal XElement AsXml()
    {
        // Each flag is written even when it equals its default, so FromXml never needs the
        // missing-child fallback when it reads this output.
        return new XElement("AnalysisSettings",
            new XElement("ShowMax", ShowMax),
            new XElement("ShowMean", ShowMean),
            new XElement("ShowMin", ShowMin),
            new XElement("ShowAlarms", ShowAlarms),
            new XElement("ShowEmissivity", ShowEmissivity),
            new XElement("ShowBackground", ShowBackground),
            new XElement("ShowLevelTemperaturePercent", ShowLevelTemperaturePercent)
        );
    }
}

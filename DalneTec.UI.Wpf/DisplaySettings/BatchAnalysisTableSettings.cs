/*
 * Keeps the batch analysis table's title and totals visibility and saves them as a single-line
 * BatchTableAnalysisSettings XML element. A blank string gives both flags true.
 */
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class BatchAnalysisTableSettings
{
    public bool ShowTableTitles { get; set; } = true;
    public bool ShowTableTotals { get; set; } = true;

    public BatchAnalysisTableSettings()
    {
    }
    public BatchAnalysisTableSettings(bool showTableTitles, bool showTableTotals)
    {
        ShowTableTitles = showTableTitles;
        ShowTableTotals = showTableTotals;
    }

    public static BatchAnalysisTableSettings FromString(string settings)
    {
        if (string.IsNullOrWhiteSpace(settings))
        {
            return new BatchAnalysisTableSettings();
        }
        return FromXml(XElement.Parse(settings));
    }

    public string AsString() => AsXml().ToString(SaveOptions.DisableFormatting);

    internal static BatchAnalysisTableSettings FromXml(XElement batchAnalysisRoot)
    {
        // Each flag starts true and is replaced only when its child exists, so a partial element
        // keeps true for any child it omits, matching the property initializers.
        bool showTableTitles = true;
        XElement? showTitlesElement = batchAnalysisRoot.Element("ShowTableTitles");
        if (showTitlesElement is not null)
        {
            showTableTitles = (bool)showTitlesElement;
        }

        bool showTableTotals = true;
        XElement? showTotalsElement = batchAnalysisRoot.Element("ShowTableTotals");
        if (showTotalsElement is not null)
        {
            showTableTotals = (bool)showTotalsElement;
        }

        return new BatchAnalysisTableSettings(showTableTitles, showTableTotals);
    }

    internal XElement AsXml()
    {
        // The root name differs from the class name, but FromXml reads only the children, so any
        // root name parses.
        return new XElement("BatchTableAnalysisSettings",
            new XElement("ShowTableTitles", ShowTableTitles),
            new XElement("ShowTableTotals", ShowTableTotals)
        );
    }
}

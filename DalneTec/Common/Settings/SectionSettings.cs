namespace DalneTec.Common.Settings;

/// <summary>
/// A named section of the report and the views it prints.
/// </summary>
public class SectionSettings
{
    public string Name { get; set; }
    public string Title { get; set; }
    public string Header { get; set; }
    public List<ReportItemSettings> ReportItemsSettings { get; set; } = new List<ReportItemSettings>();

    public void AddReportItem(ReportItemSettings reportItem) => ReportItemsSettings.Add(reportItem);

    public void RemoveReportItem(ReportItemSettings reportItem) => ReportItemsSettings.Remove(reportItem);
}

using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// The report: where it is written, the customer logo, its sections, and when it is made (daily
/// at Time, weekly on SelectedDayOfWeek, monthly on Day, or only when asked for, until a schedule is chosen).
/// </summary>
public class ReportConfiguration
{
    public string ReportPath { get; set; }
    public string CustomerLogoFilePath { get; set; }
    public ReportFrequency ReportFrequency { get; set; } = ReportFrequency.Manual;
    public TimeSpan Time { get; set; }
    public string SelectedDayOfWeek { get; set; }
    public int Day { get; set; } = 1;
    public List<SectionSettings> Sections { get; set; } = new List<SectionSettings>();

    public void AddSection(SectionSettings section)
    {
        Sections.Add(section);
    }

    public void RemoveSection(SectionSettings section)
    {
        Sections.Remove(section);
    }
}

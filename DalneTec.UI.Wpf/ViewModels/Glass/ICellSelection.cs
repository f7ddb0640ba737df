namespace DalneTec.UI.Wpf.ViewModels.Glass;

/// <summary>
/// Warning and alarm thresholds are whole percentages, held separately for batch and foam.
/// </summary>
public interface ICellSelection
{
    bool IsCellIgnored { get; set; }

    int BatchWarningPercent { get; set; }

    int BatchAlarmPercent { get; set; }

    int FoamWarningPercent { get; set; }

    int FoamAlarmPercent { get; set; }
}

/// <summary>
/// Displays possible sizes for text or content
/// </summary>
public enum IconSizes
{
    Small,
    Medium,
    Large
}

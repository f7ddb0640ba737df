namespace DalneTec.Common.Settings.Glass;

/// <summary>
/// One cell of the batch grid: whether it is ignored, and its batch and foam warning and alarm
/// levels in percent.
/// </summary>
public class BatchCell
{
    public bool IsCellIgnored { get; set; }
    public int BatchWarningPercent { get; set; }
    public int BatchAlarmPercent { get; set; }
    public int FoamWarningPercent { get; set; }
    public int FoamAlarmPercent { get; set; }
}

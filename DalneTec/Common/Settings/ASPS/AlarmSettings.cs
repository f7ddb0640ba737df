namespace DalneTec.Common.Settings.ASPS;

/// <summary>
/// The measurement zones and how they follow the product.
/// </summary>
public class AlarmSettings
{
    public ZoneTrackType TrackMethod { get; set; }
    public bool ShowPositions { get; set; }
    public List<ZoneSettings> Zones { get; set; } = new List<ZoneSettings>();
}

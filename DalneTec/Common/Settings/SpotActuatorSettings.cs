namespace DalneTec.Common.Settings;

/// <summary>
/// Spot scan settings, one per spot sensor address and actuator.
/// </summary>
public class SpotActuatorSettings
{
    public List<SpotScanConfiguration> SpotScans { get; set; } = new List<SpotScanConfiguration>();

    /// <summary>
    /// Replaces the entry for the same sensor address and actuator.
    /// </summary>
    public void AddSpotScan(SpotScanConfiguration spotScan)
    {
        SpotScans.RemoveAll(x => x.SpotIPAddress == spotScan.SpotIPAddress && x.ActuatorDeviceName == spotScan.ActuatorDeviceName);
        SpotScans.Add(spotScan);
    }
}

namespace DalneTec.Common.Settings;

/// <summary>
/// Whether an actuator holds while the spot sensor at SpotIPAddress scans.
/// </summary>
public class SpotScanConfiguration
{
    public SpotScanConfiguration()
    {
    }

    public SpotScanConfiguration(string spotIPAddress, string actuatorDeviceName, bool holdOnScan)
    {
        SpotIPAddress = spotIPAddress;
        ActuatorDeviceName = actuatorDeviceName;
        HoldOnScan = holdOnScan;
    }

    public string SpotIPAddress { get; set; }
    public string ActuatorDeviceName { get; set; }
    public bool HoldOnScan { get; set; }
}
